/*
 * Gates gameplay behind a consent screen. Start reads a stored number and treats only 1 as
 * accepted. From that flag, Update shows either the controller object or the consent canvas each
 * frame. OnAcceptPressed sets the flag and stores 1, so later runs skip the canvas.
 */
using UnityEngine;
using UnityEngine.UI;

public class GDPRController : MonoBehaviour
{
    public const string GDPR_FILENAME = "/gdpr.txt";

    public GameObject controller;

    public GameObject GDPRCanvas;

    private bool m_gdprState;    

    private void Start()
    {
        int result = GameController.ReadFileNumber(GDPR_FILENAME);
        if (result == 1)
        {
            m_gdprState = true;
        }
    }

    private void Update()
    {
        // With either reference unset, nothing is toggled and both objects keep their current
        // state.
        if (controller != null && GDPRCanvas != null)
        {
            if (m_gdprState)
            {
                controller.SetActive(true);
                GDPRCanvas.SetActive(false);
            }
            else
            {
                controller.SetActive(false);
                GDPRCanvas.SetActive(true);
            }
        }
    }

    public void OnAcceptPressed()
    {
        m_gdprState = true;
        GameController.WriteFileNumber(GDPR_FILENAME, 1);
    }

    public void PrivacyPolicyButtonPressed()
    {
        Application.OpenURL("https://games.example/RFWprivacy_policy.html");
    }
}
