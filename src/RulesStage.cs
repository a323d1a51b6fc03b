using System.Collections.Generic;
using TableHeader;

/// <summary>
/// The challenge (time attack) stage, also the tutorial's offline play: one shooter fires the
/// stage's arrows (a Count constraint) or shoots until the round time runs out (a Time
/// constraint), and the total score sums the hits. Reaching the stage's goal clears it and ends
/// the play at once; a failed play offers the last item to continue. The tutorial has no goal and
/// ends from its own panel.
/// </summary>
public class RulesStage : PlayRule
{
    protected int m_goal;

    public override void SetGameEnv(IngameData data, TableHeader_FieldData field_data, List<Player> players, int rand_seed, int rand_count)
    {
        base.SetGameEnv(data, field_data, players, rand_seed, rand_count);
        m_goal = (data.tuto_type == CommonDefines.TutorialType.None) ? LoadGoal(Singleton<GlobalData>.Instance.selected_stage_index) : 0;
    }

    protected virtual int LoadGoal(int stage_index)
    {
        TableHeader_ChallengeData table = TableManager.GetData<TableHeader_ChallengeData>(TableManager.TableType.ChallengeData, stage_index);
        return (table != null) ? table.ClearConditionValue1 : 0;
    }

    protected int GetScore()
    {
        return (m_players.Count > 0) ? m_players[0].GetTotalScore() : 0;
    }

    protected bool IsCleared()
    {
        return m_goal > 0 && GetScore() >= m_goal;
    }

    protected override bool IsRoundOver()
    {
        return IsCleared();
    }

    public override Player GetWinner(Player turn_player)
    {
        return IsCleared() ? turn_player : null;
    }

    public override CommonDefines.ScoreGrade GetResultScoreState()
    {
        return IsCleared() ? CommonDefines.ScoreGrade.Gold : CommonDefines.ScoreGrade.F;
    }

    public override bool IsLastItem()
    {
        return m_goal > 0 && !IsCleared();
    }

    public override bool IsChangePlayerPos() { return false; }
    public override float GetPlayEndDelay(CommonDefines.MatchEndType end_type) { return 3f; }
    public override float GetRoundStartDelay() { return 1f; }
    public override float GetChangePlayerDelay() { return 0.5f; }
}
