using System.Collections.Generic;
using System.Globalization;
using NetworkCommon;
using TableHeader;
using UnityEngine;

/// <summary>
/// The rules of one match, chosen by GetPlayRule. InGameManager asks it whose turn it is, which set
/// is played, what follows a shot and when the match ends. The base plays turns: the teams shoot
/// one arrow each in turn until every team has fired the set's arrows. What follows a shot comes
/// from SetNextInfo, which the server fills in PvP and the Calc methods fill offline.
/// </summary>
public abstract class PlayRule
{
    public enum PlayStep
    {
        NextShot,       // the same shooter shoots again
        ChangeTeam,     // the turn goes to the next team
        ChangeSet,      // the set is over
    }

    /// <summary>
    /// set_count is the zero-based set being played, next_set the set that follows it, and count
    /// the number of rounds started so far.
    /// </summary>
    public class RoundInfo
    {
        public byte set_count;
        public byte next_set;
        public int count;
    }

    public static PlayRule GetPlayRule(CommonDefines.PlayRules rule_type)
    {
        switch (rule_type)
        {
            case CommonDefines.PlayRules.Bingo: return new RulesBingo();
            case CommonDefines.PlayRules.Stage: return new RulesStage();
            case CommonDefines.PlayRules.Saga: return new RulesSaga();
            case CommonDefines.PlayRules.ShootingRace: return new RulesShootingRace();
            default: return new RulesMatchPoints();
        }
    }

    protected IngameData m_data;
    protected TableHeader_FieldData m_fieldData;
    /// <summary>
    /// Sorted by team, so the turn index is the index in this list.
    /// </summary>
    protected List<Player> m_players = new List<Player>();
    protected RandomGenerator m_random = new RandomGenerator();
    protected RoundInfo m_round = new RoundInfo();
    protected int m_turnIndex;
    protected Pack_HitSync m_next = new Pack_HitSync();
    /// <summary>
    /// Arrows fired in the match; the next shot key is one above it.
    /// </summary>
    protected int m_shotCount;
    private Dictionary<byte, ushort> m_dicSetLastShotKey = new Dictionary<byte, ushort>();
    private List<Player> m_listPlayable = new List<Player>();

    #region Environment
    public virtual void SetGameEnv(IngameData data, TableHeader_FieldData field_data, List<Player> players, int rand_seed, int rand_count)
    {
        m_data = data;
        m_fieldData = field_data;
        m_players.Clear();
        m_players.AddRange(players);
        m_random.Init(rand_seed, rand_count);
        m_round = new RoundInfo();
        m_next = new Pack_HitSync();
        m_turnIndex = 0;
        m_shotCount = 0;
        m_dicSetLastShotKey.Clear();
    }

    /// <summary>
    /// A continue after the last item: the set goes on with the new arrow count.
    /// </summary>
    public void UpdateEnvData(int fire_per_turn)
    {
        m_data.fire_per_turn = fire_per_turn;
        m_round.next_set = m_round.set_count;
        m_next.setCount = m_round.set_count;
    }

    /// <summary>
    /// Runs at each round start: the arrows of the new set are counted from zero.
    /// </summary>
    public virtual void ResetData()
    {
        for (int i = 0, max = m_players.Count; i < max; ++i)
        {
            m_players[i].ClearFireCount();
        }
    }

    public void Clear()
    {
        m_players.Clear();
        m_listPlayable.Clear();
        m_dicSetLastShotKey.Clear();
        m_data = null;
        m_fieldData = null;
    }
    #endregion

    #region Turn and set
    public Player GetTurnPlayer()
    {
        return (m_turnIndex >= 0 && m_turnIndex < m_players.Count) ? m_players[m_turnIndex] : null;
    }

    public virtual List<Player> GetPlayablePlayer()
    {
        m_listPlayable.Clear();
        m_listPlayable.Add(GetTurnPlayer());
        return m_listPlayable;
    }

    /// <summary>
    /// One shooter stands at the default position. In a match each team has its own position, and
    /// when the turn player changes position it steps to the default one.
    /// </summary>
    public Vector3 GetPlayerPos(Player player)
    {
        string pos = m_fieldData.DefaultPlayerPos;
        if (m_players.Count > 1 && !(IsChangePlayerPos() && player == GetTurnPlayer()))
        {
            pos = (m_players.IndexOf(player) == 0) ? m_fieldData.PlayerPos1 : m_fieldData.PlayerPos2;
        }
        string[] values = pos.Split(',');
        return new Vector3(float.Parse(values[0], CultureInfo.InvariantCulture), float.Parse(values[1], CultureInfo.InvariantCulture), float.Parse(values[2], CultureInfo.InvariantCulture));
    }

    public RoundInfo GetRoundData()
    {
        return m_round;
    }

    public void SetNextInfo(Pack_HitSync data)
    {
        m_next = data;
    }

    public virtual void UpdateTurnIndex()
    {
        m_turnIndex = Mathf.Clamp(m_next.turnIndex, 0, m_players.Count - 1);
    }

    public void UpdateSetIndex()
    {
        m_round.set_count = m_round.next_set;
        ++m_round.count;
    }

    /// <summary>
    /// Arrows each team fires in the current set; 0 means no limit.
    /// </summary>
    protected virtual int GetSetArrowCount()
    {
        return m_data.fire_per_turn;
    }

    protected bool IsLastSet()
    {
        return m_round.set_count + 1 >= Mathf.Max(m_data.max_round, 1);
    }

    /// <summary>
    /// The set and team that follow the turn player's coming arrow: the next team that still has
    /// arrows in the set, or the next set, which the teams open in turn.
    /// </summary>
    void CalcNext(out byte set, out int team)
    {
        set = m_round.set_count;
        team = m_turnIndex;
        int arrows = GetSetArrowCount();
        if (arrows <= 0)
        {
            return;
        }
        int teams = m_players.Count;
        for (int i = 1; i <= teams; ++i)
        {
            int t = (m_turnIndex + i) % teams;
            int fired = m_players[t].GetFireCount() + ((t == m_turnIndex) ? 1 : 0);
            if (fired < arrows)
            {
                team = t;
                return;
            }
        }
        set = (byte)(set + 1);
        team = set % teams;
    }

    public byte CalcNextSetIndex(bool is_timeout)
    {
        byte set; int team;
        CalcNext(out set, out team);
        return set;
    }

    public int CalcNextTeamIndex()
    {
        byte set; int team;
        CalcNext(out set, out team);
        return team;
    }

    public ushort CalcNextShotCount()
    {
        return (ushort)(m_shotCount + 1);
    }

    /// <summary>
    /// The set ends on the match end, the round timeout, a rule's own end, or when the next set is
    /// due; otherwise the turn goes on to the next team, or the same shooter shoots again.
    /// </summary>
    public virtual PlayStep ProcessShotEnd(Player turn_player, bool round_timeout, bool match_end)
    {
        if (match_end || round_timeout || IsRoundOver() || m_next.setCount > m_round.set_count)
        {
            m_round.next_set = (m_next.setCount > m_round.set_count) ? m_next.setCount : (byte)(m_round.set_count + 1);
            return PlayStep.ChangeSet;
        }
        return (m_next.turnIndex != m_turnIndex) ? PlayStep.ChangeTeam : PlayStep.NextShot;
    }

    protected virtual bool IsRoundOver()
    {
        return false;
    }

    public virtual bool IsGameEnd(bool match_end)
    {
        return match_end || m_round.next_set >= Mathf.Max(m_data.max_round, 1);
    }
    #endregion

    #region Shots and records
    public void NextArrow(Player shooter)
    {
        shooter.IncreaseFireCount();
        ++m_shotCount;
        m_dicSetLastShotKey[m_round.set_count] = (ushort)m_shotCount;
        if (Singleton<UserManager>.Instance.IsLocalPlayer(shooter))
        {
            EventManager.ExecuteEvent_NextArrow(shooter.GetFireCount());
        }
    }

    public ushort GetLastSetShotKey(byte set_index)
    {
        ushort key;
        return m_dicSetLastShotKey.TryGetValue(set_index, out key) ? key : (ushort)0;
    }

    /// <summary>
    /// A shot key not yet played; the shots before it are already flown.
    /// </summary>
    public virtual bool IsValidShot(ushort shot_key)
    {
        return shot_key > m_shotCount;
    }

    /// <summary>
    /// The last arrow of a set is a SetEnd shot, or a GameEnd shot in the last set.
    /// </summary>
    public CommonDefines.FireType GetCurrFireType(Player shooter)
    {
        int arrows = GetSetArrowCount();
        if (arrows <= 0 || shooter.GetFireCount() < arrows)
        {
            return CommonDefines.FireType.Normal;
        }
        return IsLastSet() ? CommonDefines.FireType.GameEnd : CommonDefines.FireType.SetEnd;
    }

    /// <summary>
    /// The score goes to the shooter's set record; a timeout penalty credits the other player.
    /// </summary>
    public void AddRecord(Player player, int score, Player penalty_player = null, byte penalty_score = 0)
    {
        player.AddRecord(m_round.set_count, score);
        OnRecord(player, score);
        if (penalty_player != null && penalty_score > 0)
        {
            penalty_player.AddRecord(m_round.set_count, penalty_score);
            OnRecord(penalty_player, penalty_score);
        }
    }

    /// <summary>
    /// The total score sums the records unless a rule keeps something else in it.
    /// </summary>
    protected virtual void OnRecord(Player player, int score)
    {
        player.AddToTotalRecord(score);
    }

    public virtual void UpdateRoundScores(Player winner, Player other, bool is_draw)
    {
    }
    #endregion

    #region Winner
    /// <summary>
    /// The higher set score wins the set; null on a tie.
    /// </summary>
    public Player GetRoundWinner(byte set_index)
    {
        if (m_players.Count < 2)
        {
            return null;
        }
        int diff = CompareRound(m_players[0], m_players[1], set_index);
        return (diff > 0) ? m_players[0] : ((diff < 0) ? m_players[1] : null);
    }

    protected virtual int CompareRound(Player left, Player right, byte set_index)
    {
        return left.GetScore(set_index) - right.GetScore(set_index);
    }

    /// <summary>
    /// The higher result wins the match; null on a draw.
    /// </summary>
    public virtual Player GetWinner(Player turn_player)
    {
        if (m_players.Count < 2)
        {
            return null;
        }
        int diff = GetResult(m_players[0]) - GetResult(m_players[1]);
        return (diff > 0) ? m_players[0] : ((diff < 0) ? m_players[1] : null);
    }

    protected virtual int GetResult(Player player)
    {
        return player.GetTotalScore();
    }

    public virtual CommonDefines.ScoreGrade GetResultScoreState()
    {
        return CommonDefines.ScoreGrade.None;
    }
    #endregion

    #region Flow options
    public virtual bool IsExtend() { return false; }
    public virtual bool IsExtended() { return false; }
    public virtual bool IsLastItem() { return false; }
    public virtual bool IsShowResult() { return true; }
    /// <summary>
    /// true when the panel shows the round result and raises RoundEndCSEnd after it.
    /// </summary>
    public virtual bool IsUpdateRoundScore(Pack_MatchEnd end_data) { return false; }
    public virtual bool IsChangePlayerPos() { return true; }
    public virtual bool IsApplyFollowingCamera() { return true; }
    public virtual bool IsApplySlowingCamera() { return true; }
    public virtual bool IsPlayRapidBGM() { return false; }
    #endregion

    #region Delays
    public virtual float GetPlayEndDelay(CommonDefines.MatchEndType end_type)
    {
        return (end_type == CommonDefines.MatchEndType.NoPlay) ? 2f : 5f;
    }
    public virtual float GetRoundStartDelay() { return 2f; }
    public virtual float GetChangePlayerDelay() { return 1.5f; }
    public virtual float GetHitScoreStartDelay() { return 0.5f; }
    public virtual float GetTargetFocusCSDelay(bool attached) { return attached ? 1.5f : 1f; }
    #endregion
}
