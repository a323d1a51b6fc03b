using UnityEngine;

/// <summary>
/// One hit on the way of a shot: the target's ID, the score area hit, the hit point in the
/// target centre's local space and the flight time at which the arrow reaches it.
/// </summary>
public class ShootResult
{
    public int id;
    public int hitScoreIndex;
    public Vector3 hitLocalPos;
    public float hitTime;
}
