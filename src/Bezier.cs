/*
 * Quadratic Bezier curve that passes through p0 and p2, with p1 as the control point.
 */
using UnityEngine;

/// <summary>
/// 二次ベジェ曲線
/// </summary>
public class Bezier
{
    private Vector3 p0 = Vector3.zero;
    private Vector3 p1 = Vector3.zero;
    private Vector3 p2 = Vector3.zero;

    public Bezier(Vector3 v0, Vector3 v1, Vector3 v2)
    {
        p0 = v0;
        p1 = v1;
        p2 = v2;
    }

    /// <summary>
    /// t is clamped to 0..1, and the weights are (1-t)², 2t(1-t) and t², e.g. t = 0.5 gives 0.25,
    /// 0.5 and 0.25.
    /// </summary>
    public Vector3 GetPointAtTime(float t)
    {
        float clampedT = Mathf.Max(t, 0.0f);
        clampedT = Mathf.Min(clampedT, 1.0f);

        float t2 = clampedT * clampedT;
        float d0 = 1 - (2 * clampedT) + t2;
        float d1 = 2 * clampedT - 2 * t2;
        float d2 = t2;

        return d0 * p0 + d1 * p1 + d2 * p2;
    }
}
