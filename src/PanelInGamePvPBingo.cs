/*
 * Drives the bingo mode's presentation on top of the turn-based panel. It wires the bingo score
 * board and the intro, score and result effects to the local and rival players, and reacts to the
 * match callbacks that the base panels raise. On each turn change it fills the timer and shows the
 * shots left. It also switches on a looping special cue when the next player has two or more bingo
 * colours, and for the local player it feeds open-line scores to the target indicator. A score
 * passes from OnUpdateScore through the board, whose bingo result picks the applause in
 * PlayScoreEff. Clear stops the loop and restores full volume, so the special cue does not carry
 * past a reset.
 */
using UnityEngine;


//--------------------------------------------------------------------------
//  빙고게임모드 연출 담당
//--------------------------------------------------------------------------
public class PanelInGamePvPBingo : PanelInGamePvPTurn
{
    [SerializeField] private UIObjectBingoScoreBoard scriptScoreBoard = null;
    [SerializeField] private UIObjectBingoGainScore scriptGainScore = null;
    [SerializeField] private UIObjectBingoScoreEff scriptScoreEff = null;
    [SerializeField] private UIObjectBingoIntroEff scriptIntroEff = null;
    [SerializeField] private UIObjectBingoGameResult scriptBingoResult = null;
    /// <summary>
    /// Filled from the turn rate only on calls with is_turn set, and reset to full at each turn
    /// change in ResetTeamData.
    /// </summary>
    [SerializeField] private UISprite sprTimer = null;
    /// <summary>
    /// Shows the shots left over the per-turn limit, as written in ResetTeamData.
    /// </summary>
    [SerializeField] private UILabel labelFireCount = null;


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

        // The board always gets the local player first and the rival second, whatever their team
        // index.
        scriptScoreBoard.SetData(Singleton<UserManager>.Instance.LocalUser.playerData, Singleton<UserManager>.Instance.RivalUser.playerData);
        scriptBingoResult.Clear();
    }

    protected override void Clear()
    {
        base.Clear();

        scriptScoreBoard.Clear();
        scriptBingoResult.Clear();
        // Undoes anything PlaySpecial(true) left running: the heart loop and the halved master
        // volume.
        MonoSingleton<SoundManager>.Instance.StopLoopClip(AttachedSoundData.SE_HEARTBINGO);
        MonoSingleton<SoundManager>.Instance.SetTotalVolume(1f);
    }

    public override void UpdateTime(float time, float rate, bool is_turn)
    {
        base.UpdateTime(time, rate, is_turn);

        if (is_turn == true)
        {
            // The rate is used directly as the fill fraction, so a rate of 0.25 shows a quarter of
            // the timer.
            sprTimer.fillAmount = rate;
        }
    }

    protected override void OnUpdateScore(PlayRule.RoundInfo info, Player player, ScoreUpdateData data)
    {
        base.OnUpdateScore(info, player, data);

        // The board's return value tells whether this score completed a bingo; here it only
        // selects the louder applause in PlayScoreEff.
        var is_bingo = scriptScoreBoard.UpdateScore();

        PlayScoreEff(data, is_bingo);

        var bingo_indi = scriptTarget as UIObjectBingoTargetIndicator;
        // Passes 0 once a score lands, after the turn's recommendations were sent in
        // ResetTeamData.
        if (bingo_indi != null) bingo_indi.SetRecommandScore(0);
    }


    //-------------------------------------------------------------------
    // 승인원 관련
    //-------------------------------------------------------------------

    // 감정표현
    public override void PlayEmoticon(long srl, TableHeader.Enum_Emoticon type)
    {
        TableHeader.TableHeader_EmoticonData data = Singleton<TableManager>.Instance.GetEmoticonData(type);
        if (data == null) return;

        CommonDefines.EmoticonStateType state = Singleton<UserManager>.Instance.GetEmotionState(srl);

        // Slot 0 is the local player's bubble and slot 1 is the rival's; any srl that is not the
        // local ID goes to slot 1.
        if (Singleton<UserManager>.Instance.LocalUser.ID == srl)
        {
            scriptEmoticon[0].Activate(state, data);
        }
        else
        {
            scriptEmoticon[1].Activate(state, data);
        }
    }

    protected override void OnRoundStart(PlayRule.RoundInfo info)
    {
        base.OnRoundStart(info);

        scriptScoreBoard.Activate();

        // The intro effect is fed from the local player's data only, whichever player starts.
        var data_list = Singleton<UserManager>.Instance.LocalUser.playerData.GetRandomData();
        scriptIntroEff.Show(data_list);
    }

    protected override void ResetTeamData(PlayRule.RoundInfo roundInfo, Player next_player, int argument)
    {
        // The turn base calls ActivateTurnEff inside this call, so the turn widget is updated
        // before the item bar, timer and counter below.
        base.ResetTeamData(roundInfo, next_player, argument);

        scriptIngameItem.UpdateData(next_player);

        sprTimer.fillAmount = 1f;
        // argument is the shot limit for the turn; with a limit of 3 and 1 shot fired, this reads
        // "2 / 3".
        labelFireCount.text = string.Format("{0} / {1}", argument - next_player.GetFireCount(), argument);

        // 승인원 타겟 표시
        var bingo_indi = scriptTarget as UIObjectBingoTargetIndicator;
        if (bingo_indi != null)
        {
            // The special cue is switched off first, then on again only when the next player has
            // two or more bingo colours, so it follows whoever takes the turn.
            PlaySpecial(false);

            var color_count = RulesBingo.GetBingoCount(next_player);
            if (color_count >= 2) PlaySpecial(true);

            if (Singleton<UserManager>.Instance.IsLocalPlayer(next_player) == true)
            {
                // The target indicator is shown only on the local player's turn; Shoot hides it
                // again.
                scriptTarget.gameObject.SetActive(true);

                // The ten lines are checked in order (four columns, four rows, two diagonals), and
                // every line whose empty score is above zero is passed to the indicator.
                var score = RulesBingo.GetEmptyScore(RulesBingo.BingoCompleteType.Column1, next_player);
                if (score > 0) bingo_indi.SetRecommandScore(score);

                score = RulesBingo.GetEmptyScore(RulesBingo.BingoCompleteType.Column2, next_player);
                if (score > 0) bingo_indi.SetRecommandScore(score);

                score = RulesBingo.GetEmptyScore(RulesBingo.BingoCompleteType.Column3, next_player);
                if (score > 0) bingo_indi.SetRecommandScore(score);

                score = RulesBingo.GetEmptyScore(RulesBingo.BingoCompleteType.Column4, next_player);
                if (score > 0) bingo_indi.SetRecommandScore(score);

                score = RulesBingo.GetEmptyScore(RulesBingo.BingoCompleteType.Row1, next_player);
                if (score > 0) bingo_indi.SetRecommandScore(score);

                score = RulesBingo.GetEmptyScore(RulesBingo.BingoCompleteType.Row2, next_player);
                if (score > 0) bingo_indi.SetRecommandScore(score);

                score = RulesBingo.GetEmptyScore(RulesBingo.BingoCompleteType.Row3, next_player);
                if (score > 0) bingo_indi.SetRecommandScore(score);

                score = RulesBingo.GetEmptyScore(RulesBingo.BingoCompleteType.Row4, next_player);
                if (score > 0) bingo_indi.SetRecommandScore(score);

                score = RulesBingo.GetEmptyScore(RulesBingo.BingoCompleteType.Diagonal_1, next_player);
                if (score > 0) bingo_indi.SetRecommandScore(score);

                score = RulesBingo.GetEmptyScore(RulesBingo.BingoCompleteType.Diagonal_2, next_player);
                if (score > 0) bingo_indi.SetRecommandScore(score);
            }
        }
    }

    public override void ActivateTurnEff(PlayRule.RoundInfo roundInfo, Player next_player, int argument)
    {
        // Replaces the turn base version with the shot-based Activate overload. It counts shots
        // left rather than the current shot: a limit of 3 with 1 fired gives 2, capped at the
        // limit if it goes above.
        var cur_arrow_count = argument - next_player.GetFireCount();
        CheckCorrectArrowCount(ref cur_arrow_count, ref argument);

        if (Singleton<UserManager>.Instance.IsLocalPlayer(next_player) == true)
        {
            scriptMine.Activate(cur_arrow_count, argument, next_player, m_bRoundStarted);
        }
        else
        {
            scriptOther.Activate(cur_arrow_count, argument, next_player, m_bRoundStarted);
        }
    }

    protected override void Shoot(bool is_mine)
    {
        // 타겟 숨김
        scriptTarget.gameObject.SetActive(false);

        // base.Shoot is not called here; besides hiding the target, this only ends the special cue
        // when the shooter's bingo colour count has reached two.
        var player = is_mine == true ? Singleton<UserManager>.Instance.LocalUser.playerData : Singleton<UserManager>.Instance.RivalUser.playerData;
        var color_count = RulesBingo.GetBingoCount(player);
        if (color_count >= 2) PlaySpecial(false);
    }

    // 점수 이펙트 처리
    private void PlayScoreEff(ScoreUpdateData data, bool bingo)
    {
        // The score indexes the sound table, so only scores inside its length play; null data
        // ends the method after this block.
        if (data != null && data.score < CommonDefines.SOUND_SCORE_SE.Length)
        {
            // A positive score stops the clips of the score sound set before a new one plays; a
            // score of 0 skips the stop.
            if (data.score > 0)
            {
                MonoSingleton<SoundManager>.Instance.StopClip(CommonDefines.SOUND_SCORE_SE);
            }

            // Gained scores play no indexed clip here.
            if (data.is_gained == false)
            {
                MonoSingleton<SoundManager>.Instance.PlayClip(CommonDefines.SOUND_SCORE_SE[data.score]);
            }
        }

        if (data == null) return;

        // 좌표에 UI이펙트 출력
        scriptScoreEff.UpdateScore(data);

        // 배너 갱신
        if (data.is_gained == true || data.score == 0)
        {
            MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_BingoNoscore);
            MonoSingleton<SoundManager>.Instance.PlayClip(AttachedSoundData.SE_ClapSmall);
        }
        else
        {
            MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_BINGOBOARD);

            if (bingo == true)
            {
                MonoSingleton<SoundManager>.Instance.PlayClip(AttachedSoundData.SE_ClapMiddle);
            }
            else
            {
                MonoSingleton<SoundManager>.Instance.PlayClip(AttachedSoundData.SE_ClapNormal);
            }
        }
    }

    // 게임 결과 출력
    protected override void ShowPlayResult(CommonDefines.MatchEndType end_type, Player winner, Player loser)
    {
        scriptBingoResult.Play(end_type, winner, loser);
    }


    // 스페셜 연출 on/off
    private void PlaySpecial(bool enable)
    {
        // The halved master volume set while the heart loop plays is undone only by the off branch
        // or by Clear.
        if (enable == true)
        {
            MonoSingleton<SoundManager>.Instance.SetTotalVolume(0.5f);
            MonoSingleton<SoundManager>.Instance.PlayLoopClip(AttachedSoundData.SE_HEARTBINGO, 1f);
        }
        else
        {
            MonoSingleton<SoundManager>.Instance.StopLoopClip(AttachedSoundData.SE_HEARTBINGO);
            MonoSingleton<SoundManager>.Instance.SetTotalVolume(1f);
        }
    }


    // 유저 이름 갱신
    protected override void UpdateProfileData(UserData data)
    {
        // Profile slot 0 holds the local player and slot 1 holds the rival.
        if (Singleton<UserManager>.Instance.IsLocalPlayer(data.playerData) == true)
        {
            scriptProfile[0].SetData(data);
        }
        else
        {
            scriptProfile[1].SetData(data);
        }
    }
}
