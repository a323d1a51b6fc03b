/*
 * Drives the set mode's presentation on the turn-based panel: a per-set score board, crowd effects
 * at set end, a shoot-off sequence and the match result. Round start announces sets one to three
 * by voice and updates the board. Each turn refreshes the board's turn marker and the item bar,
 * and turn activation shows the current shot number and keeps a last-set BGM at full volume. At
 * set end the crowd cue and the set-end effect play. The effect's completion callback may start
 * the shoot-off effect; after that effect's duration, IvkEndEff raises the round-end cutscene
 * event. m_bShootOffDescEnable carries the shoot-off tip from that callback to the next turns
 * until input hides it.
 */
using UnityEngine;

//--------------------------------------------------------------------------
//  세트게임모드 연출 담당
//--------------------------------------------------------------------------
public class PanelInGamePvPSet : PanelInGamePvPTurn
{
    [SerializeField] private GameObject objShootOffDesc = null;
    [SerializeField] private UIObjectMatchRoundScoreBoard scriptRoundScoreBoard = null;
    [SerializeField] private UIObjectSetEndEff scriptSetEndEff = null;
    [SerializeField] private UIObjectShootOffEff scriptShootOffEff = null;
    [SerializeField] private UIObjectMatchGameResult scriptResult = null;

    /// <summary>
    /// Set when a shoot-off starts and cleared by input or by Clear; while it is set, each turn
    /// change shows the tip.
    /// </summary>
    private bool m_bShootOffDescEnable = false;
    /// <summary>
    /// Indexed by set_count: sets 0, 1 and 2 get a voice line, and later sets get none.
    /// </summary>
    private AttachedSoundData[] SoundSetNoti = new AttachedSoundData[] { AttachedSoundData.VO_SET1, AttachedSoundData.VO_SET2, AttachedSoundData.VO_SET3 };


    //////////////////////////////////////////////////////////////////////////
    // 패널 시스템 함수

    protected override void OnAwake()
    {
        base.OnAwake();
    }

    protected override void OnOut()
    {
        base.OnOut();
    }

    protected override void Init(int max_round)
    {
        base.Init(max_round);

        scriptRoundScoreBoard.SetData(Singleton<UserManager>.Instance.LocalUser.playerData, Singleton<UserManager>.Instance.RivalUser.playerData);
        scriptResult.Clear();
        scriptShootOffEff.Clear();
    }

    protected override void Clear()
    {
        base.Clear();

        scriptRoundScoreBoard.Clear();
        scriptSetEndEff.Clear();
        scriptResult.Clear();
        scriptShootOffEff.Clear();
        CancelInvoke("IvkEndEff");

        m_bShootOffDescEnable = false;
        objShootOffDesc.SetActive(false);
    }

    public override void SetInputed(bool pressed)
    {
        // 입력이 끝났으니 슛오프 팁 숨김 처리
        m_bShootOffDescEnable = false;
        // base.SetInputed is not called here; any input hides the tip for the rest of the
        // shoot-off.
        objShootOffDesc.SetActive(false);
    }

    public override void UpdateTime(float time, float rate, bool is_turn)
    {
        base.UpdateTime(time, rate, is_turn);

        if (is_turn == true)
        {
            scriptRoundScoreBoard.UpdateTimer(rate);
        }
    }

    protected override void OnTimeoutWarning(CommonDefines.TimeoutWarningLevel level)
    {
        base.OnTimeoutWarning(level);

        if (level == CommonDefines.TimeoutWarningLevel.CANCEL)
        {
            scriptRoundScoreBoard.UpdateTimer(0f);
        }
    }

    protected override void OnRoundStart(PlayRule.RoundInfo info)
    {
        base.OnRoundStart(info);

        if (info.set_count < SoundSetNoti.Length)
        {
            MonoSingleton<SoundManager>.Instance.PlaySE(SoundSetNoti[info.set_count]);
            // m_bRoundStarted is raised only when a set voice plays, so sets past the third leave
            // it unchanged.
            m_bRoundStarted = true;
        }

        // The board also learns whether the match is in extended mode, so it can show the extra
        // round.
        scriptRoundScoreBoard.UpdateRound(info.set_count, VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsExtendedMode());
    }

    protected override void OnUpdateScore(PlayRule.RoundInfo info, Player player, ScoreUpdateData data)
    {
        base.OnUpdateScore(info, player, data);

        // Unlike rush, the score sound plays for both players' scores.
        PlayScoreSound(data, Random.Range(0, 10000));

        scriptRoundScoreBoard.UpdateScore(info.set_count, player, data);
    }

    protected override void Shoot(bool is_mine)
    {
        base.Shoot(is_mine);
    }

    protected override void ResetTeamData(PlayRule.RoundInfo roundInfo, Player next_player, int argument)
    {
        base.ResetTeamData(roundInfo, next_player, argument);

        scriptRoundScoreBoard.UpdateTurn(next_player);
        scriptIngameItem.UpdateData(next_player);

        // This only shows the tip; hiding it is left to SetInputed and Clear.
        if(m_bShootOffDescEnable == true) objShootOffDesc.SetActive(m_bShootOffDescEnable);
    }

    public override void ActivateTurnEff(PlayRule.RoundInfo roundInfo, Player next_player, int argument)
    {
        // Shows the shot being taken, not the shots left: with 2 fired and a limit of 3 this is 3,
        // and with 3 fired the 4 is capped to 3.
        var cur_arrow_count = next_player.GetFireCount() + 1;
        CheckCorrectArrowCount(ref cur_arrow_count, ref argument);

        if (Singleton<UserManager>.Instance.IsLocalPlayer(next_player) == true)
        {
            scriptMine.Activate(cur_arrow_count, argument, next_player, m_bRoundStarted);
        }
        else
        {
            scriptOther.Activate(cur_arrow_count, argument, next_player, m_bRoundStarted);
        }


        AudioSource source = MonoSingleton<SoundManager>.Instance.GetSourceBGM;
        if (source != null)
        {
            var curr_clip = MonoSingleton<SoundManager>.Instance.GetCurrentBGMClip();
            // Matched by clip name. When the last-set BGM is current, every turn activation forces
            // it to full volume and resumes it if it has stopped.
            if (curr_clip != null && curr_clip.name.Contains("BGM_LASTSET") == true)
            {
                source.volume = 1.0f;

                if (!source.isPlaying)
                {
                    source.Play();
                }
            }
        }
    }

    protected override void ShowRoundEndEff(int type, byte set_index, bool ready_to_extend)
    {
        // type 0 plays the win crowd, 1 the lose crowd, and any other value the draw crowd.
        if (type == 0)
        {
            MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_SET_CROWD_WIN);
        }
        else if (type == 1)
        {
            MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_SET_CROWD_LOSE);
        }
        else
        {
            MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_SET_CROWD_DRAW);
        }

        // OnSetEndEffCompleted is passed to the effect as its completion callback, together with
        // ready_to_extend.
        scriptSetEndEff.Show(type, set_index, OnSetEndEffCompleted, ready_to_extend);
    }

    protected override void ShowPlayResult(CommonDefines.MatchEndType end_type, Player winner, Player loser)
    {
        // Item popups are closed before the result starts.
        scriptIngameItem.CloseAllPopup();
        scriptResult.Play(end_type, winner, loser, VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsExtendedMode());
    }

    private void OnSetEndEffCompleted(bool ready_to_extend)
    {
        float time = 0f;

        if(ready_to_extend == true)
        {
            // The shoot-off effect returns its duration, which becomes the delay before the
            // round-end event; without an extension the delay stays 0.
            time = scriptShootOffEff.Show();
            scriptRoundScoreBoard.PlayShootoffStartEff();
            m_bShootOffDescEnable = true;
        }
        
        Invoke("IvkEndEff", time);
    }

    private void IvkEndEff()
    {
        // Clears the shoot-off effect, then raises the round-end cutscene event.
        scriptShootOffEff.Clear();
        EventManager.ExecuteEvent_RoundEndCSEnd();
    }
}
