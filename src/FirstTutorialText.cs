/*
 * Shows a tutorial prompt that changes once a firework is in the game, depending on whether the
 * player touches the sun. A change first deletes the shown text one leading character at a time,
 * then types the new text character by character. Each step takes TIME_TO_APPEAR_LETTER, and a
 * single frame may run several steps.
 */
using UnityEngine;

[RequireComponent(typeof(TextMesh))]
public class FirstTutorialText : GameElement {
    /// <summary>
    /// 200 characters per second, about three per frame at 60 fps.
    /// </summary>
    private const float TIME_TO_APPEAR_LETTER = 0.005f;

    private enum TextChangingState {
        Deleting,
        Adding
    }

    private TextMesh m_textMesh;

    private string m_actualText;
    private string m_targetText;

    private bool m_changeTextTask = false;
    private TextChangingState m_textChangingState;

    private float m_accumultatedTime;

    protected override void CustomElementStart() {
        m_textMesh = GetComponent<TextMesh>();
        // Target equals the shown text at start, so nothing animates until the target changes.
        m_targetText = m_textMesh.text;
        m_actualText = m_targetText;
    }

    protected override void CustomElementSceneLoaded() {
    }

    private void UpdateTargetText() {
        string oldText = m_targetText;
        if(GameElement.gotFireworkInGame) {
            if(!gameController.PlayerContactWithSun()) {
                m_targetText = "HOLD to go up";
            } else {
                m_targetText = "KEEP touching the sun until\nYOU EXPLODE";
            }
        }
        // A new target during an animation restarts deletion from the text shown so far.
        if(oldText != m_targetText) {
            m_changeTextTask = true;
            m_textChangingState = TextChangingState.Deleting;
        }
    }

    private void UpdateTextChangingState() {
        if(m_changeTextTask) {
            m_accumultatedTime += Time.deltaTime;
            while(m_accumultatedTime >= TIME_TO_APPEAR_LETTER) {
                m_accumultatedTime -= TIME_TO_APPEAR_LETTER;
                switch(m_textChangingState) {
                    case TextChangingState.Deleting:
                    if(m_actualText.Length > 0) {
                        m_actualText = m_actualText.Remove(0, 1);
                    } else {
                        // Switching to Adding uses up a step without adding a character.
                        m_textChangingState = TextChangingState.Adding;
                    }
                    break;
                    case TextChangingState.Adding:
                    if(m_targetText != m_actualText) {
                        // The shown text is always a prefix of the target here, so its length
                        // indexes the next character to add.
                        m_actualText = m_actualText.Insert(m_actualText.Length, m_targetText[m_actualText.Length].ToString());
                    } else {
                        m_changeTextTask = false;
                        // Clearing leftover time stops it from running ahead into the next change.
                        m_accumultatedTime = 0;
                    }
                    break;
                }
            }
        }
    }

    private void UpdateActualText() {
        m_textMesh.text = m_actualText;
    }

    protected override void CustomElementUpdate() {
        UpdateTargetText();
        UpdateTextChangingState();
        UpdateActualText();
    }
}
