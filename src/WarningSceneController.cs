/*
 * Drives a timed fade of a transparency value from 0 to 1 over one second, holds it at 1 for two
 * seconds, and fades it back to 0 over one second before loading GameScene. WarningTextScript
 * reads the value through GetUIElementsTransparency each frame and uses it as its text alpha.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class WarningSceneController : MonoBehaviour
{
    private enum WarningStates {
        Appearing,
        Idle,
        Disappearing,
        Done
    };

    private const float APPEAR_TIME = 1f;
    private const float IDLE_TIME = 2f;
    private const float DISAPPEAR_TIME = 1f;
    
    private WarningStates m_warningState;
    private float m_stateTime;
    private float m_transparency;

    public float GetUIElementsTransparency ()
    {
        return m_transparency;
    }

	// Use this for initialization
	void Start ()
    {
    }


    void UpdateStates ()
    {
        m_stateTime += Time.deltaTime;
        switch (m_warningState) {
            case WarningStates.Appearing:
                // The last frame can overshoot past 1, e.g. 1.02 gives 1.02, until Idle sets it to
                // 1.
                m_transparency = m_stateTime / APPEAR_TIME;
                if (m_stateTime >= APPEAR_TIME) {
                    // Resetting to zero drops the frame's overshoot.
                    m_stateTime = 0;
                    m_warningState = WarningStates.Idle;
                }
                break;

            case WarningStates.Idle:
                m_transparency = 1f;
                if (m_stateTime >= IDLE_TIME) {
                    m_stateTime = 0;
                    m_warningState = WarningStates.Disappearing;
                }
                break;

            case WarningStates.Disappearing:
                // The final frame can go slightly negative, e.g. 1.03 gives -0.03, and that value
                // is kept once Done.
                m_transparency = 1f - m_stateTime / DISAPPEAR_TIME;
                if (m_stateTime >= DISAPPEAR_TIME) {
                    m_stateTime = 0;
                    m_warningState = WarningStates.Done;
                    // Done -- goto next scene
                    SceneManager.LoadScene ("GameScene");
                }
                break;

            // Done does nothing, so the scene is loaded only once.
            case WarningStates.Done:
            default:
                break;
        }
    }

    // Update is called once per frame
    void Update () {
        UpdateStates ();
    }
}
