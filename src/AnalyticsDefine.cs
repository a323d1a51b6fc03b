/// <summary>
/// The analytics event names: categories, actions and labels, and the values built from a mode's
/// table id and a play's result.
/// </summary>
public class AnalyticsDefine
{
    public enum Category
    {
        User,
        Store,
        EquipShop,
        ClassicStart,
        ClassicEnd,
        RushStart,
        RushEnd,
        ChallengeStart,
        ChallengeEnd,
        TimeRaceStart,
        TimeRaceEnd,
    }

    public enum Action
    {
        StartGame,
        Open,
        PlayRoulette,
    }

    public enum LabelValue
    {
        Gold,
        Free,
    }

    public enum PlayTypeLabelValue
    {
        Player,
        AI,
        Rematch,
    }

    public enum WinLoseLabelValue
    {
        win,
        lose,
        draw,
        noplay,
        success,
        fail,
    }

    /// <summary>
    /// PvP modes name the PvP table id, the saga and stage modes the stage index, e.g. "PvP_3" or
    /// "Stage_12".
    /// </summary>
    public static string GetAcionValue(Category category, int id)
    {
        switch (category)
        {
            case Category.ClassicStart:
            case Category.ClassicEnd:
            case Category.RushStart:
            case Category.RushEnd:
                return "PvP_" + id;
            case Category.ChallengeStart:
            case Category.ChallengeEnd:
            case Category.TimeRaceStart:
            case Category.TimeRaceEnd:
                return "Stage_" + id;
        }
        return id.ToString();
    }

    /// <summary>
    /// A match gives "playtype_result_extended" with the play type as its number, like the start
    /// event's label, e.g. "1_win_0"; a stage, always played alone, gives "result_extended", e.g.
    /// "success_2".
    /// </summary>
    public static string GetLabelValue(Category category, PlayTypeLabelValue play_type, WinLoseLabelValue result, int extended_value)
    {
        if (category == Category.ChallengeEnd || category == Category.TimeRaceEnd)
            return string.Format("{0}_{1}", result, extended_value);
        return string.Format("{0}_{1}_{2}", (int)play_type, result, extended_value);
    }
};
