using System.Collections.Generic;
using NetworkCommon;
using TableHeader;
using UnityEngine;

/// <summary>
/// The rush: both players shoot at once, as fast as they can, until the round time runs out (the
/// server's match end in PvP). The local player holds the turn throughout; the total score sums
/// the hits, the higher total wins and equal totals draw.
/// </summary>
public class RulesShootingRace : PlayRule
{
    public override void SetGameEnv(IngameData data, TableHeader_FieldData field_data, List<Player> players, int rand_seed, int rand_count)
    {
        base.SetGameEnv(data, field_data, players, rand_seed, rand_count);
        UpdateTurnIndex();
    }

    public override void UpdateTurnIndex()
    {
        m_turnIndex = Mathf.Max(0, m_players.FindIndex(r => Singleton<UserManager>.Instance.IsLocalPlayer(r)));
    }

    public override List<Player> GetPlayablePlayer()
    {
        return m_players;
    }

    public override PlayStep ProcessShotEnd(Player turn_player, bool round_timeout, bool match_end)
    {
        PlayStep step = base.ProcessShotEnd(turn_player, round_timeout, match_end);
        return (step == PlayStep.ChangeTeam) ? PlayStep.NextShot : step;
    }

    public override bool IsValidShot(ushort shot_key) { return true; }
    public override bool IsUpdateRoundScore(Pack_MatchEnd end_data) { return end_data == null || !end_data.leftUser; }
    public override bool IsChangePlayerPos() { return false; }
    public override bool IsApplyFollowingCamera() { return false; }
    public override bool IsApplySlowingCamera() { return false; }
    public override bool IsPlayRapidBGM() { return true; }
    public override float GetChangePlayerDelay() { return 3f; }
    public override float GetTargetFocusCSDelay(bool attached) { return attached ? 0.3f : 0f; }
}
