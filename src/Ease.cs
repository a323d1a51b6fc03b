using UnityEngine;

/// <summary>
/// Easing curves.
/// </summary>
public static class Ease
{
    /// <summary>
    /// Cubic ease-out from start to end as time runs from 0 to duration; holds end after it.
    /// </summary>
    public static float CubicOut(float end, float time, float duration, float start)
    {
        float t = Mathf.Clamp01(time / duration) - 1f;
        return start + (end - start) * (t * t * t + 1f);
    }
};
