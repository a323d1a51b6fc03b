/*
 * Catmull-Rom segment running from p1 at t = 0 to p2 at t = 1, with p0 and p3 only shaping the
 * tangents.
 */
using UnityEngine;

/// <summary>
/// カットマル・ロム曲線
/// </summary>
public class Catmull
{
	private Vector3 p0 = Vector3.zero;
	private Vector3 p1 = Vector3.zero;
	private Vector3 p2 = Vector3.zero;
	private Vector3 p3 = Vector3.zero;

	public Catmull (Vector3 v0, Vector3 v1, Vector3 v2, Vector3 v3)
	{
		p0 = v0;
		p1 = v1;
		p2 = v2;
		p3 = v3;
	}

	public Vector3 GetPointAtTime (float t)
	{
		float clampedT = Mathf.Max(t, 0.0f);
		clampedT = Mathf.Min(clampedT,1.0f);

		Vector3 d0 = (2.0f * p1);
		Vector3 d1 = (-p0 + p2);
		Vector3 d2 = (2.0f * p0 - 5.0f * p1 + 4.0f * p2 - p3);
		Vector3 d3 = (-p0 + 3.0f * p1 - 3.0f * p2 + p3);
		float t2 = clampedT * clampedT;

		return ((d0) + (d1) * clampedT + (d2) * t2 + (d3) * clampedT * t2) * 0.5f;
	}

	/// <summary>
	/// Stores target_pos as p2 for good, so later calls without it also use the new end point.
	/// </summary>
	public Vector3 GetPointAtTime (Vector3 target_pos, float t)
	{
		p2 = target_pos;
		return GetPointAtTime(t);
	}
}
