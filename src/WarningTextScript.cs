using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class WarningTextScript : MonoBehaviour
{
    public WarningSceneController warningSceneController;

    private Text m_textComponent;

    // Start is called before the first frame update
    void Start()
    {
        m_textComponent = GetComponent<Text>();
    }

    // Update is called once per frame
    void Update()
    {
        // Without an assigned controller the text keeps its own alpha.
        if (warningSceneController != null) {
            Color newColor = m_textComponent.color;
            // Only alpha is replaced, so the text's RGB colour is kept.
            newColor.a = warningSceneController.GetUIElementsTransparency ();
            m_textComponent.color = newColor;
        }
    }
}
