/*
 * Blinks the attached Image each frame, showing it white for three seconds and then gray for one
 * and a half, repeating without end.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class VCRButtonUpdate : MonoBehaviour
{
    public enum VisibleStates {
        Full,
        Half
    };

    public const float FULL_TIME = 3f;
    public const float HALF_TIME = 1.5f;
    
    /// <summary>
    /// Starts as Full, the enum's default value.
    /// </summary>
    private VisibleStates m_state;
    private Image m_imageComponent;
    private float m_stateTime;

    private void Start ()
    {
        m_imageComponent = GetComponent<Image> ();
    }

    void UpdateStates ()
    {
        m_stateTime += Time.deltaTime;

        switch (m_state) {
            case VisibleStates.Full:
                m_imageComponent.color = Color.white;
                if (m_stateTime >= FULL_TIME) {
                    // Subtracting the period keeps the overshoot, so the cycle length doesn't
                    // drift: 3.02 seconds leaves 0.02 counted toward Half.
                    m_stateTime -= FULL_TIME;
                    m_state = VisibleStates.Half;
                }
                break;
            case VisibleStates.Half:
                m_imageComponent.color = Color.gray;
                if (m_stateTime >= HALF_TIME) {
                    m_stateTime -= HALF_TIME;
                    m_state = VisibleStates.Full;
                }
                break;
        }
    }

    // Update is called once per frame
    void Update () 
    {
        UpdateStates ();
    }
}
