using System.Collections.Generic;
using NetworkCommon;
using TableHeader;

/// <summary>
/// The set match: each set the players take turns until both have fired the set's arrows. The
/// higher set score takes 2 set points and a tied set gives 1 each; the total score holds the set
/// points. The match ends when a player reaches EndScore or after the last set. A tie then goes to
/// a shoot-off (extension) of one arrow each, won by the higher score, then by the arrow nearer
/// the centre, for 1 point.
/// </summary>
public class RulesMatchPoints : PlayRule
{
    int m_endScore;
    bool m_isShootOff = true;
    bool m_isRoundScored;

    public override void SetGameEnv(IngameData data, TableHeader_FieldData field_data, List<Player> players, int rand_seed, int rand_count)
    {
        base.SetGameEnv(data, field_data, players, rand_seed, rand_count);
        InGameManager manager = VolatileMonoSingleton<InGameManager>.Instance_noneCreate;
        int pvp_id = (manager != null) ? manager.GetPvPTableID() : Singleton<GlobalData>.Instance.selected_pvp_id;
        TableHeader_PvPStageInfo info = TableManager.GetData<TableHeader_PvPStageInfo>(TableManager.TableType.PvPStageInfo, pvp_id);
        m_endScore = (info != null) ? info.EndScore : 0;
        m_isShootOff = (info == null || info.DrawType == Enum_DrawType.ShootOff);
    }

    public override void ResetData()
    {
        base.ResetData();
        m_isRoundScored = false;
    }

    protected override int GetSetArrowCount()
    {
        return IsExtended() ? 1 : m_data.fire_per_turn;
    }

    protected override void OnRecord(Player player, int score)
    {
    }

    protected override int CompareRound(Player left, Player right, byte set_index)
    {
        int diff = base.CompareRound(left, right, set_index);
        if (diff == 0 && IsExtended())
        {
            diff = right.LastShootoffDistance - left.LastShootoffDistance;
        }
        return diff;
    }

    public override void UpdateRoundScores(Player winner, Player other, bool is_draw)
    {
        if (m_isRoundScored)
        {
            return;
        }
        m_isRoundScored = true;
        if (IsExtended())
        {
            if (!is_draw) winner.AddToTotalRecord(1);
        }
        else if (is_draw)
        {
            winner.AddToTotalRecord(1);
            other.AddToTotalRecord(1);
        }
        else
        {
            winner.AddToTotalRecord(2);
        }
    }

    /// <summary>
    /// Set points with the current set's points, before they are given.
    /// </summary>
    int GetPoints(Player player)
    {
        int points = player.GetTotalScore();
        if (!m_isRoundScored)
        {
            Player winner = GetRoundWinner(m_round.set_count);
            points += (winner == null) ? 1 : ((winner == player) ? 2 : 0);
        }
        return points;
    }

    bool IsReachedEndScore()
    {
        return m_endScore > 0 && m_players.Exists(r => GetPoints(r) >= m_endScore);
    }

    /// <summary>
    /// The set just played is the last one and leaves the players tied: a shoot-off follows.
    /// </summary>
    public override bool IsExtend()
    {
        if (!m_isShootOff || IsExtended() || !IsLastSet() || m_players.Count < 2 || IsReachedEndScore())
        {
            return false;
        }
        return GetPoints(m_players[0]) == GetPoints(m_players[1]);
    }

    public override bool IsExtended()
    {
        return m_data.max_round > 0 && m_round.set_count >= m_data.max_round;
    }

    public override bool IsGameEnd(bool match_end)
    {
        return match_end || IsExtended() || IsReachedEndScore() || (IsLastSet() && !IsExtend());
    }

    public override bool IsUpdateRoundScore(Pack_MatchEnd end_data)
    {
        return end_data == null || !end_data.leftUser;
    }

    /// <summary>
    /// The last-set music plays in the last set, the shoot-off, or when a set can decide the match.
    /// </summary>
    public override bool IsPlayRapidBGM()
    {
        return IsLastSet() || (m_endScore > 0 && m_players.Exists(r => r.GetTotalScore() + 2 >= m_endScore));
    }
}
