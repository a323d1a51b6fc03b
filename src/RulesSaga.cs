using TableHeader;

/// <summary>
/// The saga stage: played like a challenge stage to its last arrow or second, then graded by the
/// stage's three goals: Bronze, Silver and Gold, or ETC below Bronze, a fail.
/// </summary>
public class RulesSaga : RulesStage
{
    int m_silver;
    int m_gold;

    protected override int LoadGoal(int stage_index)
    {
        TableHeader_ChallengeSagaData table = TableManager.GetData<TableHeader_ChallengeSagaData>(TableManager.TableType.ChallengeSagaData, stage_index);
        if (table == null)
        {
            return 0;
        }
        m_silver = table.ClearConditionValue2;
        m_gold = table.ClearConditionValue3;
        return table.ClearConditionValue1;
    }

    protected override bool IsRoundOver()
    {
        return false;
    }

    public override CommonDefines.ScoreGrade GetResultScoreState()
    {
        int score = GetScore();
        if (!IsCleared()) return CommonDefines.ScoreGrade.ETC;
        if (score >= m_gold) return CommonDefines.ScoreGrade.Gold;
        return (score >= m_silver) ? CommonDefines.ScoreGrade.Silver : CommonDefines.ScoreGrade.Bronze;
    }
}
