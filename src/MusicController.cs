using UnityEngine;

public class MusicController : MonoBehaviour
{
    /// <summary>
    /// Moves value toward target by at most bias * max per call, never past it. With bias 0.025
    /// and max 40 a step is at most 1.
    /// </summary>
    public static float SmoothValue(float value, float target, float bias, float max)
    {
        float step = bias * max;
        if (value < target)
        {
            return Mathf.Min(value + step, target);
        }
        return Mathf.Max(value - step, target);
    }
}
