using System.Runtime.CompilerServices;
using NetworkCommon;

/// <summary>
/// Marks hit infos whose points were already counted, so a shot's points count once whether the
/// flight or the score catch-up reaches them first. The mark lives as long as the info does.
/// </summary>
public static class HitInfoCustom
{
    static readonly ConditionalWeakTable<HitInfo, object> s_usedData = new ConditionalWeakTable<HitInfo, object>();
    static readonly object s_mark = new object();

    public static bool IsDataUsed(HitInfo info)
    {
        object mark;
        return info != null && s_usedData.TryGetValue(info, out mark);
    }

    public static void ClearUsedData(HitInfo info)
    {
        if (info != null)
        {
            s_usedData.AddOrUpdate(info, s_mark);
        }
    }
}
