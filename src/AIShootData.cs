using UnityEngine;

/// <summary>
/// Where an AI shot must land to give the result the server already decided: the target, the
/// world point on it, its score area (-1 off the target) and the shot's key.
/// </summary>
public class AIShootData
{
    public TargetObject target_obj;
    public Vector3 pos;
    public int score_index;
    public ushort shot_key;
}
