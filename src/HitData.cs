using UnityEngine;

/// <summary>
/// An arrow reaching a target (or nothing, for a miss), built only through GetData so every field
/// is set together.
/// </summary>
public class HitData
{
    public ArrowObject arrow;
    public TargetObject target;
    public int scoreIndex;
    public Vector3 hitWorldPos;
    /// <summary>
    /// CommonDefines.EnvMaterials of the surface hit.
    /// </summary>
    public byte material;

    public static HitData GetData(ArrowObject arrow, TargetObject target, int score_index, Vector3 hit_pos, byte material)
    {
        return new HitData()
        {
            arrow = arrow,
            target = target,
            scoreIndex = score_index,
            hitWorldPos = hit_pos,
            material = material
        };
    }
}
