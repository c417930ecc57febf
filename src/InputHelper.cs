/*
 * Returns this frame's Input.touches copied into a new list.
 */
using System.Collections.Generic;
using UnityEngine;

public class InputHelper : MonoBehaviour
{
    static TouchCreator lastFakeTouch;

    public static List<Touch> GetTouches()
    {
        var touches = new List<Touch>();

        touches.AddRange(Input.touches);
        return touches;
    }
}
