/*
 * Drives the single-player stage and saga HUD: it shows the score, a progress gauge toward the
 * clear target, the timer or arrow widgets, score and combo effects, the last-item bonus popup and
 * the finish screen. Behaviour branches on m_rule, which SetRule stores; Init, PlayStart,
 * PlayScoreEff, ProcessUpdateScore and OnPlayEnd each look up the row for selected_stage_index in
 * either ChallengeData (Stage) or ChallengeSagaData (Saga). Score updates flow from OnUpdateScore
 * through PlayScoreEff and ProcessUpdateScore, which also writes the total into
 * GlobalData.saga_score. OnIn and OnOut register and remove the pause handler that stops and
 * restarts the game timer.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using static PlayRule;
using TableHeader;
using I2.Loc;

public class PanelInGameStage : PanelInGame
{
    [SerializeField] UIObjectTimer scriptTimer;
    [SerializeField] UILabel labelScore;
    [SerializeField] UILabel labelStage;
    [SerializeField] UILabel labelBasicMission;
    [SerializeField] Animation aniCtrl;
    [SerializeField] UISprite gauge;
    [SerializeField] GameObject bronzeIcon;
    [SerializeField] GameObject silverIcon;
    [SerializeField] GameObject goldIcon;
    [SerializeField] UILabel labelGoal;
    [SerializeField] GameObject objTimer;
    [SerializeField] GameObject objScore;
    [SerializeField] GameObject objArrow;
    [SerializeField] GameObject objStageIntro;
    [SerializeField] UIObjectStageIntro scriptStageIntro;
    [SerializeField] Animation animStageIntro;
    [SerializeField] GameObject btnStageInfo;
    [SerializeField] GameObject btnStageInfoClose;
    [SerializeField] Animation aniClearBronze;
    [SerializeField] Animation aniClearSilver;
    [SerializeField] Animation aniClearGold;
    [SerializeField] UIObjectOnOffEff scriptEffResult;
    [SerializeField] GameObject objFinishGame;
    [SerializeField] UIObjectOnOffEff scriptEffMiss;
    [SerializeField] UIObjectScoreEff scriptEffScore;
    [SerializeField] UIObjectScoreEff scriptEffCombo;

    [SerializeField] GameObject btnIntroCamera;

    [SerializeField] GameObject objLastItem;
    [SerializeField] GameObject objLastItemTime;
    [SerializeField] GameObject objLastItemArrow;
    [SerializeField] GameObject objLastItemTimeLabel;
    [SerializeField] GameObject objLastItemArrowLabel;
    [SerializeField] UILabel labelLastItemTime;
    [SerializeField] UILabel labelLastItemArrow;

    /// <summary>
    /// Index 0 is played by PlayFinishAnimation on success and index 1 on failure.
    /// </summary>
    static string[] ANI_NAME = new string[] { "StageEndClear", "StageEndFail" };
    /// <summary>
    /// Picked by combo count in PlayScoreEff: a count of 2 uses index 1, 3 uses index 2, 4 uses
    /// index 3 and 5 or more uses index 4; index 0 is used only for a 10-point X10 hit with no
    /// combo of 2 or more.
    /// </summary>
    string[] SOUND_NAME = new string[] { "CountNumGreat", "CountNumPerfect", "CountNumAwesome", "CountNumFantastic", "CountNumunbelievable" };

    /// <summary>
    /// The three medal flags make each saga medal animation and sound fire at most once per play;
    /// SetData clears them.
    /// </summary>
    bool show_bronze_clear = false;
    bool show_silver_clear = false;
    bool show_gold_clear = false;

    /// <summary>
    /// Adds up the scores of updates that take the target path in OnUpdateScore; Shoot and Clear
    /// set it back to zero.
    /// </summary>
    int m_total_score = 0;

    CommonDefines.PlayRules m_rule;

    /// <summary>
    /// Wires the stage-info, close and intro-camera buttons to the one OnClickBtn handler, which
    /// tells them apart by the GameObject it receives.
    /// </summary>
    protected override void OnAwake()
    {
        base.OnAwake();
        m_UICamera = NGUITools.FindCameraForLayer(this.gameObject.layer);

        UIEventListener.Get(btnStageInfo).onClick = new UIEventListener.VoidDelegate(OnClickBtn);
        UIEventListener.Get(btnStageInfoClose).onClick = new UIEventListener.VoidDelegate(OnClickBtn);
        UIEventListener.Get(btnIntroCamera).onClick = new UIEventListener.VoidDelegate(OnClickBtn);
    }

    protected override void OnIn(bool isFirstCall)
    {
        base.OnIn(isFirstCall);

        // Registered here and removed in OnOut with the same method, so the pause handler lives
        // only while the panel is in.
        EventManager.SetPauseEvent(OnPause, true);
        objLastItem.SetActive(false);
    }

    protected override void OnOut()
    {
        base.OnOut();

        EventManager.SetPauseEvent(OnPause, false);
    }
    /// <summary>
    /// Pausing stops the game timer and resuming starts it again, since the timer flag is the
    /// inverse of isPause.
    /// </summary>
    private void OnPause(bool isPause)
    {
        InGameManager.Instance_noneCreate.SetGameTimer(!isPause);
    }

    /// <summary>
    /// Init reads m_rule, so SetRule has to be called before this for the rule-specific labels,
    /// gauge and icons to be set up.
    /// </summary>
    public override void SetData(int max_round, int max_fire, float check_round_time, bool apply_extra_score_voice)
    {
        base.SetData(max_round, max_fire, check_round_time, apply_extra_score_voice);

        // Cleared before Init so a replay can show the medal animations again.
        show_bronze_clear = false;
        show_silver_clear = false;
        show_gold_clear = false;
        UIEffectManager.Instance.ShowScope(null);
        UIEffectManager.Instance.SetUICamera(GetUICam());
        SetCheckRoundTime(check_round_time);

        Init(max_round);
    }

    public override void SetRule(CommonDefines.PlayRules rule)
    {
        m_rule = rule;
    }

    /// <summary>
    /// For either rule, when a table row exists and target_obj.GetRandomTarget() returns true, the
    /// score is only added to m_total_score, with no effect and no label or gauge update; otherwise
    /// the score effect plays and the HUD is refreshed from the player's total.
    /// </summary>
    protected override void OnUpdateScore(RoundInfo info, Player player, ScoreUpdateData data)
    {
        base.OnUpdateScore(info, player, data);
        if (m_rule == CommonDefines.PlayRules.Stage)
        {
            var table = TableManager.GetData<TableHeader_ChallengeData>(TableManager.TableType.ChallengeData, Singleton<GlobalData>.Instance.selected_stage_index);

            if (table != null)
            {
                bool is_target = false;
                if (data.target_obj != null)
                {
                    is_target = data.target_obj.GetRandomTarget();
                }

                if (is_target == true)
                {
                    m_total_score += data.score;
                }
                else {
                    PlayScoreEff(data);
                    ProcessUpdateScore(player);
                }
            }
            else
            {
                PlayScoreEff(data);
                ProcessUpdateScore(player);
            }
        }
        else if (m_rule == CommonDefines.PlayRules.Saga)
        {
            var table = TableManager.GetData<TableHeader_ChallengeSagaData>(TableManager.TableType.ChallengeSagaData, Singleton<GlobalData>.Instance.selected_stage_index);
            if (table != null)
            {
                bool is_target = false;
                if (data.target_obj != null)
                {
                    is_target = data.target_obj.GetRandomTarget();
                }

                if (is_target == true)
                {
                    m_total_score += data.score;
                }
                else
                {
                    PlayScoreEff(data);
                    ProcessUpdateScore(player);
                }
            }
            else
            {
                PlayScoreEff(data);
                ProcessUpdateScore(player);
            }
        }
        
    }

    /// <summary>
    /// Each shot starts m_total_score again from zero.
    /// </summary>
    protected override void Shoot(bool is_mine)
    {
        base.Shoot(is_mine);
        m_total_score = 0;
    }

    /// <summary>
    /// Shows the player's running total, stores it in saga_score and scales the gauge's x by score
    /// over the goal, capped at 1; for example a score of 150 against a goal of 300 gives 0.5.
    /// </summary>
    private void ProcessUpdateScore(Player target_player)
    {
        if (m_rule == CommonDefines.PlayRules.Stage)
        {
            var table = TableManager.GetData<TableHeader_ChallengeData>(TableManager.TableType.ChallengeData, Singleton<GlobalData>.Instance.selected_stage_index);
            if (table != null)
            {
                int score = target_player.GetTotalScore();
                labelScore.text = score.ToString();
                Singleton<GlobalData>.Instance.saga_score = score;
                // The Stage rule measures against ClearConditionValue1, while the Saga branch
                // below measures against ClearConditionValue3.
                float rate = Mathf.Min((float)score / table.ClearConditionValue1, 1.0f);
                gauge.transform.localScale = new Vector3(rate, 1, 1);

                if (!show_gold_clear && score >= table.ClearConditionValue1)
                {
                    show_gold_clear = false;
                }
            }
        }
        else if (m_rule == CommonDefines.PlayRules.Saga)
        {
            var table = TableManager.GetData<TableHeader_ChallengeSagaData>(TableManager.TableType.ChallengeSagaData, Singleton<GlobalData>.Instance.selected_stage_index);
            if (table != null)
            {
                int score = target_player.GetTotalScore();
                labelScore.text = score.ToString();
                Singleton<GlobalData>.Instance.saga_score = score;
                float rate = Mathf.Min((float)score / table.ClearConditionValue3, 1.0f);
                gauge.transform.localScale = new Vector3(rate, 1, 1);

                // The checks go from highest to lowest so one big jump awards every medal it
                // passes. With thresholds 100/200/400, going from 0 to 450 takes the gold branch,
                // plays the gold, silver and bronze animations, and plays only the gold sound.
                if (!show_gold_clear && score >= table.ClearConditionValue3)
                {
                    show_gold_clear = true;
                    AniUtility.ResetPlay(aniClearGold);
                    if (!show_silver_clear)
                    {
                        show_silver_clear = true;
                        AniUtility.ResetPlay(aniClearSilver);
                    }

                    if (!show_bronze_clear)
                    {
                        show_bronze_clear = true;
                        AniUtility.ResetPlay(aniClearBronze);
                    }
                    SoundManager.Instance.PlaySE(AttachedSoundData.SE_MISSION_GOLD);
                }
                else if (!show_silver_clear && score >= table.ClearConditionValue2)
                {
                    show_silver_clear = true;
                    AniUtility.ResetPlay(aniClearSilver);

                    if (!show_bronze_clear)
                    {
                        show_bronze_clear = true;
                        AniUtility.ResetPlay(aniClearBronze);
                    }
                    SoundManager.Instance.PlaySE(AttachedSoundData.SE_MISSION_SILVER);
                }
                else if (!show_bronze_clear && score >= table.ClearConditionValue1)
                {
                    show_bronze_clear = true;
                    AniUtility.ResetPlay(aniClearBronze);    
                    SoundManager.Instance.PlaySE(AttachedSoundData.SE_MISSION_BRONZE);
                }
            }
        }
    }


    /// <summary>
    /// Under both rules, reaching ClearConditionValue1 turns the winner into the local user's
    /// player data and anything less sets it to null; this class's ShowPlayResult does not use the
    /// players.
    /// </summary>
    protected override void OnPlayEnd(bool show_result, CommonDefines.MatchEndType end_type, Player winner, Player loser)
    {
        if (m_rule == CommonDefines.PlayRules.Stage)
        {
            var table = TableManager.GetData<TableHeader_ChallengeData>(TableManager.TableType.ChallengeData, Singleton<GlobalData>.Instance.selected_stage_index);
            if (table != null)
            {
                if (winner.GetTotalScore() >= table.ClearConditionValue1)
                {
                    winner = Singleton<UserManager>.Instance.LocalUser.playerData;
                }
                else
                {
                    winner = null;
                }
            }
        }
        else if(m_rule == CommonDefines.PlayRules.Saga)
        {
            var table = TableManager.GetData<TableHeader_ChallengeSagaData>(TableManager.TableType.ChallengeSagaData, Singleton<GlobalData>.Instance.selected_stage_index);
            if (table != null)
            {
                if (winner.GetTotalScore() >= table.ClearConditionValue1)
                {
                    winner = Singleton<UserManager>.Instance.LocalUser.playerData;
                }
                else
                {
                    winner = null;
                }
            }
        }

        ShowPlayResult(end_type, winner, loser);
    }

    /// <summary>
    /// Resets the score label, saga_score and gauge, and stops the game timer until PlayStageIntro
    /// starts it again.
    /// </summary>
    protected override void Init(int max_round)
    {
        base.Init(max_round);

        InGameManager.Instance_noneCreate.SetGameTimer(false);

        labelScore.text = "0";
        Singleton<GlobalData>.Instance.saga_score = 0;
        if (m_rule == CommonDefines.PlayRules.Stage)
        {
            var table = TableManager.GetData<TableHeader_ChallengeData>(TableManager.TableType.ChallengeData, Singleton<GlobalData>.Instance.selected_stage_index);
            gauge.transform.localScale = new Vector3(0, 1, 1);

            // The Stage rule has a single goal, so the medal icons are hidden.
            bronzeIcon.SetActive(false);
            silverIcon.SetActive(false);
            goldIcon.SetActive(false);
            labelGoal.text = table.ClearConditionValue1.ToString();
            // Time-limited stages show the timer and count-limited stages show the arrow counter;
            // any other constraint type leaves both as they were.
            if (table.ConstraintType == Enum_ConstraintType.Time)
            {
                objScore.SetActive(true);
                objTimer.SetActive(true);
                objArrow.SetActive(false);
            }
            else if (table.ConstraintType == Enum_ConstraintType.Count)
            {
                objScore.SetActive(true);
                objTimer.SetActive(false);
                objArrow.SetActive(true);
            }
            labelStage.text = table.ID.ToString();
            // The localized mission term is formatted with the goal value and then placed inside
            // the StageMissionDesc0 template.
            labelBasicMission.text = string.Format(LocalizationManager.GetTermTranslation("StageMissionDesc0"), string.Format(LocalizationManager.GetTermTranslation(table.Mission_Desc), table.ClearConditionValue1));
        }
        else if (m_rule == CommonDefines.PlayRules.Saga)
        {
            bronzeIcon.SetActive(true);
            silverIcon.SetActive(true);
            goldIcon.SetActive(true);
            var table = TableManager.GetData<TableHeader_ChallengeSagaData>(TableManager.TableType.ChallengeSagaData, Singleton<GlobalData>.Instance.selected_stage_index);
            gauge.transform.localScale = new Vector3(0, 1, 1);
            // The medal icons sit along the gauge at each threshold's share of the gold value. For
            // example, values 100/200/400 on a gauge 500 wide put bronze at 125, silver at 250 and
            // gold at 500.
            float rateBronze = (float)table.ClearConditionValue1 / (float)table.ClearConditionValue3;
            bronzeIcon.transform.localPosition = new Vector3(rateBronze * gauge.width, 0, 0);
            float rateSilver = (float)table.ClearConditionValue2 / (float)table.ClearConditionValue3;
            silverIcon.transform.localPosition = new Vector3(rateSilver * gauge.width, 0, 0);
            float rateGold = (float)table.ClearConditionValue3 / (float)table.ClearConditionValue3;
            goldIcon.transform.localPosition = new Vector3(rateGold * gauge.width, 0, 0);
            labelGoal.text = table.ClearConditionValue3.ToString();
            if (table.ConstraintType == Enum_ConstraintType.Time)
            {
                objScore.SetActive(true);
                objTimer.SetActive(true);
                objArrow.SetActive(false);
            }
            else if (table.ConstraintType == Enum_ConstraintType.Count)
            {
                objScore.SetActive(true);
                objTimer.SetActive(false);
                objArrow.SetActive(true);
            }
            labelStage.text = table.ID.ToString();
            labelBasicMission.text = string.Format(LocalizationManager.GetTermTranslation("StageMissionDesc0"), string.Format(LocalizationManager.GetTermTranslation(table.Mission_Desc), table.ClearConditionValue1));
        }
    }
    /// <summary>
    /// Fills the stage intro with the selected stage row and the field row named by its FieldID,
    /// but keeps it hidden; the stage-info button opens it later.
    /// </summary>
    protected override void PlayStart()
    {
        if (m_rule == CommonDefines.PlayRules.Stage)
        {
            var table = TableManager.GetData<TableHeader_ChallengeData>(TableManager.TableType.ChallengeData, Singleton<GlobalData>.Instance.selected_stage_index);
            var table_field = TableManager.GetData<TableHeader_FieldData>(TableManager.TableType.FieldData, table.FieldID);

        
            objStageIntro.SetActive(false);
            scriptStageIntro.SetData(table, table_field);
        }

        else if(m_rule == CommonDefines.PlayRules.Saga)
        {
            var table = TableManager.GetData<TableHeader_ChallengeSagaData>(TableManager.TableType.ChallengeSagaData, Singleton<GlobalData>.Instance.selected_stage_index);
            var table_field = TableManager.GetData<TableHeader_FieldData>(TableManager.TableType.FieldData, table.FieldID);

            objStageIntro.SetActive(false);
            scriptStageIntro.SetData(table, table_field);
        }
    }

    public override void PlayStageIntro()
    {
        // Started by name, so Clear's StopAllCoroutines can cancel it before it runs.
        StartCoroutine("delayTimer");
    }
    
    /// <summary>
    /// After a 0.1 second wait it starts the game timer and sets action_pullbow in GlobalData.
    /// </summary>
    IEnumerator delayTimer()
    {
        yield return new WaitForSeconds(0.1f);
        InGameManager.Instance_noneCreate.SetGameTimer(true);
        Singleton<GlobalData>.Instance.action_pullbow = true;
    }

    protected override void Clear()
    {
        base.Clear();
        scriptTimer.Clear();
        m_total_score = 0;

        // Also stops delayTimer and any WaitForAnimation still running.
        StopAllCoroutines();
    }

    public override void UpdateTime(float time, float rate, bool is_turn)
    {
        // The panel's own timer widget is updated only when is_turn is false; the base class gets
        // every call.
        if (!is_turn)
        {
            scriptTimer.SetTime(time, rate);
        }
        base.UpdateTime(time, rate, is_turn);
    }

    /// <summary>
    /// A null update does nothing. Otherwise the update is stored as pre_score and PlayScoreSound
    /// is called; after that one of three effects plays: the combo effect, the score effect or, for
    /// a score of zero or less, the miss effect.
    /// </summary>
    void PlayScoreEff(ScoreUpdateData data)
    {
        if (data == null) return;

        Singleton<GlobalData>.Instance.pre_score = data;

        if (m_rule == CommonDefines.PlayRules.Stage)
        {
            var table = TableManager.GetData<TableHeader_ChallengeData>(TableManager.TableType.ChallengeData, Singleton<GlobalData>.Instance.selected_stage_index);
            // A ConstraintValue of 1 always passes 0 to PlayScoreSound; any other value passes a
            // random int from 0 to 9999, since Random.Range with int arguments excludes the upper
            // bound.
            if (table.ConstraintValue == 1)
                PlayScoreSound(data, 0);
            else
                PlayScoreSound(data, UnityEngine.Random.Range(0, 10000));
        }
        else if (m_rule == CommonDefines.PlayRules.Saga)
        {
            var table = TableManager.GetData<TableHeader_ChallengeSagaData>(TableManager.TableType.ChallengeSagaData, Singleton<GlobalData>.Instance.selected_stage_index);
            if (table.ConstraintValue == 1)
                PlayScoreSound(data, 0);
            else
                PlayScoreSound(data, UnityEngine.Random.Range(0, 10000));
        }
        

        if (data.score > 0)
        {
            // The combo count comes from the local user's player data, not from the data argument,
            // and the largest counts are checked first.
            if (Singleton<UserManager>.Instance.LocalUser.playerData.GetComboCount() >= 5)
            {
                scriptEffCombo.Activate(SOUND_NAME[4], data.score);
            }
            else if (Singleton<UserManager>.Instance.LocalUser.playerData.GetComboCount() == 4)
            {
                scriptEffCombo.Activate(SOUND_NAME[3], data.score);
            }
            else if (Singleton<UserManager>.Instance.LocalUser.playerData.GetComboCount() == 3)
            {
                scriptEffCombo.Activate(SOUND_NAME[2], data.score);
            }
            else if (Singleton<UserManager>.Instance.LocalUser.playerData.GetComboCount() == 2)
            {
                scriptEffCombo.Activate(SOUND_NAME[1], data.score);
            }
            else if (data.score == 10 && data.arg == CommonDefines.ScoreUpdateArgument.X10)
            {
                scriptEffCombo.Activate(SOUND_NAME[0]);
            }
            else
            {
                scriptEffScore.Activate(data.score);
            }
        }
        else
        {
            scriptEffMiss.Activate(0);
        }
    }
    /// <summary>
    /// The WaitForAnimation coroutine only yields each frame until the animation stops playing.
    /// </summary>
    protected override void PlayFinishAnimation(bool isSuccess)
    {
        if (isSuccess)
        {
            aniCtrl.Play(ANI_NAME[0]);
            StartCoroutine(WaitForAnimation(aniCtrl));
        }
        else
        {
            aniCtrl.Play(ANI_NAME[1]);
            StartCoroutine(WaitForAnimation(aniCtrl));
        }
    }

    IEnumerator WaitForAnimation(Animation animation)
    {
        do
        {
            yield return null;
        } while (animation.isPlaying);
    }

    /// <summary>
    /// Shows the finish object, plays the finish sound and starts the result effect, whatever end
    /// type or players are passed in.
    /// </summary>
    protected override void ShowPlayResult(CommonDefines.MatchEndType end_type, Player winner, Player loser)
    {
        objFinishGame.SetActive(true);
        SoundManager.Instance.PlaySE(AttachedSoundData.SE_FINISH);
        scriptEffResult.Activate(0);
    }



    protected override void AddHit(bool my_team, float rate_x, float rate_y)
    {
    }

    protected override void ResetTeamData(RoundInfo roundInfo, Player next_player, int argument)
    {
        base.ResetTeamData(roundInfo, next_player, argument);
        // Refreshes the in-game item display for the player who takes the next turn.
        scriptIngameItem.UpdateData(next_player);
    }

    public override void ReadyToShot()
    {
        // The item display is refreshed for the local user before the base class readies the shot.
        scriptIngameItem.UpdateData(Singleton<UserManager>.Instance.LocalUser.playerData);
        base.ReadyToShot();
    }

    public override void ShowLastItem(Enum_ItemType type)
    {
        base.ShowLastItem(type);

        // Deactivating and then activating runs Unity's OnDisable and OnEnable again on the object
        // and its children, so anything started on enable plays again even if the popup was
        // already showing.
        objLastItem.SetActive(false);
        objLastItem.SetActive(true);
// All four arrow and time parts start hidden so that only the part for the requested type is shown
// below.
objLastItemArrow.SetActive(false);
        objLastItemArrowLabel.SetActive(false);
        objLastItemTime.SetActive(false);
        objLastItemTimeLabel.SetActive(false);

        // Gathers every store entry whose item base row is an arrow-count-add or time-add item;
        // entries with no item base row are skipped.
        List<TableHeader_Store> itemDatas = new List<TableHeader_Store>();
        var enumerable = Singleton<TableDataManager>.Instance.GetEnumerable<int, TableHeader_Store>();
        if (enumerable != null)
        {
            foreach (var item in enumerable)
            {
                var table_store = item.Value;
                var t = TableManager.GetData<TableHeader_ItemBase>(TableManager.TableType.ItemBase, table_store.ItemTableID);
                if (t == null)
                    continue;
                else
                {
                    if (t.ItemType == Enum_ItemType.SinglePlayArrowCountAdd)
                        itemDatas.Add(item.Value);
                    else if (t.ItemType == Enum_ItemType.SinglePlayTimeCountAdd)
                        itemDatas.Add(item.Value);
                }
            }
        }

        // Every matching entry writes its Amount into the label as "+N", so when several store
        // entries have the requested type the one enumerated last sets the text. If none matches,
        // the popup stays active with all four parts hidden.
        for (int i = 0, max = itemDatas.Count; i < max; ++i)
        {
            var t = Singleton<TableManager>.Instance.GetItemDetailData<TableHeader.TableHeader_ItemBase>(itemDatas[i].ItemTableID);
            if (t.ItemType == type)
            {
                if (type == Enum_ItemType.SinglePlayArrowCountAdd)
                {
                    objLastItemArrow.SetActive(true);
                    objLastItemArrowLabel.SetActive(true);
                    labelLastItemArrow.text = string.Format("+{0}", itemDatas[i].Amount);
                }
                else if (type == Enum_ItemType.SinglePlayTimeCountAdd)
                {
                    objLastItemTime.SetActive(true);
                    objLastItemTimeLabel.SetActive(true);
                    labelLastItemTime.text = string.Format("+{0}", itemDatas[i].Amount);
                }
            }
        }
    }

    /// <summary>
    /// Opening the stage info shows both the intro and its close button with a button sound;
    /// closing hides both again, with no sound.
    /// </summary>
    void OnClickBtn(GameObject btn)
    {
        if (btn == btnStageInfo)
        {
            SoundManager.Instance.PlayBtnSE(null);
            btnStageInfoClose.SetActive(true);
            objStageIntro.SetActive(true);
        }
        else if (btn == btnStageInfoClose)
        {
            objStageIntro.SetActive(false);
            btnStageInfoClose.SetActive(false);
        }
        else if(btn == btnIntroCamera)
        {
        }
    }

    [NetworkCommon.ProtocolMethod((Nettention.Proud.RmiID)1301, NetworkCommon.eMethodSequence.Third)]
    void OnLocalPlayerData()
    {

    }


}
