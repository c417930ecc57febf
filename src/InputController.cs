/*
 * Polls input. Update sets isScreenTouched when any touch is still in progress and not over a UI
 * Button, so taps on buttons do not count as play input. IsFireworkKeyPressed reports whether any
 * of several keys is held, and GetBackButtonDown reports Escape pressed this frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InputController : MonoBehaviour
{
    public bool isScreenTouched;

    public bool IsFireworkKeyPressed()
    {
        bool isEditorInput = Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.Space) || Input.GetKey(KeyCode.Return)
                             || Input.GetKey(KeyCode.KeypadEnter) || Input.GetKey(KeyCode.Keypad8) || Input.GetKey(KeyCode.Plus) || Input.GetKey(KeyCode.KeypadPlus)
                             || Input.GetKey(KeyCode.PageUp);

        return isEditorInput;
    }

    public bool GetBackButtonDown()
    {
        return Input.GetKeyDown(KeyCode.Escape);
    }

    /// <summary>
    /// Raycasts through the current EventSystem, which must exist, and returns true if any hit
    /// object has a Button; other UI does not block.
    /// </summary>
    private bool IsPointerOverButtonUIObject(Vector2 position)
    {
        PointerEventData pointerEventData = new PointerEventData(EventSystem.current);
        pointerEventData.position = position;
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointerEventData, results);
        foreach (RaycastResult result in results)
        {
            if (result.gameObject.GetComponent<Button>())
            {
                return true;
            }
        }
        return false;
    }

    private void Update()
    {
        bool isDown = false;

        foreach (Touch touch in InputHelper.GetTouches())
        {
            TouchPhase currentPhase = touch.phase;

            if (currentPhase != TouchPhase.Canceled && currentPhase != TouchPhase.Ended && !IsPointerOverButtonUIObject(touch.position))
            {
                isDown = true;
            }
        }

        // Recomputed from scratch each frame, so it is false when there are no touches.
        isScreenTouched = isDown;
    }
}
