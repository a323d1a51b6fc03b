using UnityEngine;

/// <summary>
/// The field's bounds for a flight: the ground (y 0) everywhere, and a wooden backstop across
/// the range at maxZ, endDist to each side and endDist high. Arrows that pass beside or over it
/// fly on until they come down.
/// </summary>
public class ColliderCtrl : MonoBehaviour
{
    /// <summary>
    /// The bounds of the field loaded last, which every shot is flown against.
    /// </summary>
    public static ColliderCtrl Activated { get; private set; }

    float m_maxZ = float.MaxValue;
    float m_endDist = 0.0f;

    public void SetEnvs(float max_z, float end_dist)
    {
        m_maxZ = max_z;
        m_endDist = end_dist;
        Activated = this;
    }

    void OnDestroy()
    {
        if (Activated == this)
        {
            Activated = null;
        }
    }

    /// <summary>
    /// The first bound the segment from -> to meets: where along it (0..1) and its surface.
    /// </summary>
    public static bool CheckHit(Vector3 from, Vector3 to, out float rate, out CommonDefines.EnvMaterials mat)
    {
        rate = 1.0f;
        mat = CommonDefines.EnvMaterials.None;
        ColliderCtrl field = Activated;
        if (field != null && from.z < field.m_maxZ && to.z >= field.m_maxZ)
        {
            float wall_rate = (field.m_maxZ - from.z) / (to.z - from.z);
            Vector3 pos = Vector3.Lerp(from, to, wall_rate);
            if (Mathf.Abs(pos.x) <= field.m_endDist && pos.y <= field.m_endDist && pos.y >= 0.0f)
            {
                rate = wall_rate;
                mat = CommonDefines.EnvMaterials.wood;
            }
        }
        if (from.y > 0.0f && to.y <= 0.0f)
        {
            float ground_rate = from.y / (from.y - to.y);
            if (ground_rate < rate || mat == CommonDefines.EnvMaterials.None)
            {
                rate = ground_rate;
                mat = CommonDefines.EnvMaterials.ground;
            }
        }
        return mat != CommonDefines.EnvMaterials.None;
    }
}
