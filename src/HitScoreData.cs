using NetworkCommon;
using UnityEngine;

/// <summary>
/// A hit whose points are known: the shooter, the hit info the points come from (null when the
/// shot hit nothing), the score area and where the arrow sits. isDelayed marks the last hit of a
/// flight, whose score is shown after the rule's hit-score delay.
/// </summary>
public class HitScoreData
{
    public Player shooter;
    public HitInfo info;
    public int scoreIndex;
    public Vector3 hitWorldPos;
    public ArrowObject arrow;
    public bool isDelayed;

    public static HitScoreData GetData(Player shooter, HitInfo info, int score_index, Vector3 hit_pos, ArrowObject arrow, bool is_last)
    {
        return new HitScoreData()
        {
            shooter = shooter,
            info = info,
            scoreIndex = score_index,
            hitWorldPos = hit_pos,
            arrow = arrow,
            isDelayed = is_last
        };
    }
}
