/*
 * Runs the time-race challenge as a deferred state machine: ChangeState records the target and
 * schedules IvkChangeState, which shows the stage panel, loads the field scene, starts play, shows
 * the result or opens the all-clear view. Retry does not load directly. It sends a single-start
 * request and waits, and OnSingleStartResult, called through its protocol attribute, moves on to
 * AssetLoad only on success. The result step sends the single end and raises a touch guard, which
 * OnSingleEndResult lifts while it records ranking start and end times. A period-change error in
 * either reply sends the player back to stage select through a message popup.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;
using NetworkCommon;
using Nettention.Proud;
using I2.Loc;
using TableHeader;

/// <summary>
/// タイムレースphase
/// </summary>
public class PhaseStage : BasePhase
{
    //state 
    enum State
    {
        /// <summary>
        /// Order matters for IvkShowLoadingPopup, which treats ReadyToStart and every later state,
        /// Finish included, as past loading.
        /// </summary>
        None,
        //ステージ選択に入る
        StageEnter,
        //次のステージに進む。
        NextStageEnter,
        //データの読み込み
        AssetLoad,
        //開始までの待ち
        ReadyToStart,
        //ゲーム開始
        StartPlay,
        //リザルト
        ShowResult,
        //全クリ記録を見る。
        Finish,
    };

    //ターゲットのステート
    State m_targetState = State.None;

    //ゲーム終了時に情報を保つため、アクション情報
    KeyValuePair<int, int> m_resultData = new KeyValuePair<int, int>();

    /// <summary>
    /// Reused for every scene load here; OnResCallbackScene, its completion callback, advances to
    /// ReadyToStart.
    /// </summary>
    AssetSceneLoader m_loaderScene = new AssetSceneLoader();


    /// <summary>
    /// constructor
    /// </summary>
    public PhaseStage()
    {

    }

    protected override void OnInit()
    {
    }

    protected override void OnEnter(object arg)
    {
        // A null argument opens stage select; any non-null argument must be a boxed
        // KeyValuePair<int, int>, or the cast throws.
        if (arg == null)
        {
            ChangeState(State.StageEnter);
        }
        else
        {
            m_resultData = (KeyValuePair<int, int>)arg;
            ChangeState(State.ShowResult);
        }
    }

    protected override void OnLeave(CommonDefines.Phase next_phase)
    {
        m_targetState = State.None;

    }

    //ステート変更
    void ChangeState(State target, float delay = 0f)
    {
        // Only the last target set before the Invoke fires is handled, because CancelInvoke drops
        // the earlier pending call.
        m_targetState = target;
        //delayが０ならすぐ処理が行われるかもしれないが
        //ここではdelay処理を必ず通す。（意図した挙動）
        CancelInvoke("IvkChangeState");
        Invoke("IvkChangeState", delay);
    }

    void IvkChangeState()
    {
        switch (m_targetState)
        {

            case State.StageEnter:
                {
                    PanelChallengeTimeAttack panel = Singleton<PopupUI>.Instance.GetPanel<PanelChallengeTimeAttack>("PanelChallengeTimeAttack");
                    // The false marks a plain entry; NextStageEnter passes true, and Finish reuses
                    // this plain setup before opening its view.
                    panel.SetData(ClickBack, false);
                    UIPopupPanelManager.PlayPopup(panel);
                }
                break;
            case State.Finish:
                {
                    PanelChallengeTimeAttack panel = Singleton<PopupUI>.Instance.GetPanel<PanelChallengeTimeAttack>("PanelChallengeTimeAttack");
                    panel.SetData(ClickBack, false);
                    UIPopupPanelManager.PlayPopup(panel);
                    // Finish is the plain panel followed by ShowPopupFinish, reached when the
                    // result panel reports Finish.
                    panel.ShowPopupFinish();
                }
                break;
            //次のステージへ進む
            case State.NextStageEnter:
                {
                    PanelChallengeTimeAttack panel = Singleton<PopupUI>.Instance.GetPanel<PanelChallengeTimeAttack>("PanelChallengeTimeAttack");
                    panel.SetData(ClickBack, true);
                    UIPopupPanelManager.PlayPopup(panel);
                }
                break;
            //ゲーム開始に必要なデータを待つ
            case State.AssetLoad:
                {
                    // Raises the manual touch guard only if loading is still running one second
                    // later; ReadyToStart cancels this call.
                    Invoke("IvkShowLoadingPopup", 1f);
                    // With no row for selected_stage_index, no load starts and the state stays at
                    // AssetLoad.
                    TableHeader_ChallengeData challengeData = TableManager.GetData<TableHeader_ChallengeData>(TableManager.TableType.ChallengeData, Singleton<GlobalData>.Instance.selected_stage_index);
                    if (challengeData == null)
                    {
                        break;
                    }

                    TableHeader_FieldData fieldData = TableManager.GetData<TableHeader_FieldData>(TableManager.TableType.FieldData, challengeData.FieldID);

                    string path = MonoSingleton<ResourceManager>.Instance.ReserveIngameObjects(Environment.TickCount, fieldData, false);
                    if (!string.IsNullOrEmpty(path))
                    {
                        // Only a non-empty path is loaded, and its callback is the only way on to
                        // ReadyToStart.
                        m_loaderScene.Load(path, OnResCallbackScene);
                    }
                }
                break;
            case State.ReadyToStart:
                {
                    CancelInvoke("IvkShowLoadingPopup");
                    // Lifts the touch guard raised during the loading wait.
                    Singleton<PopupUI>.Instance.StopTouchDefence(PopupUI.TOUCH_DEFENCE_TYPE.MANUAL);

                    TableHeader_ChallengeData challengeData = TableManager.GetData<TableHeader_ChallengeData>(TableManager.TableType.ChallengeData, Singleton<GlobalData>.Instance.selected_stage_index);
                    if (challengeData == null)
                    {
                        break;
                    }
                    TableHeader_FieldData fieldData = TableManager.GetData<TableHeader_FieldData>(TableManager.TableType.FieldData, challengeData.FieldID);
                    // A failed load clears the in-game manager and stays at ReadyToStart; success
                    // moves on to StartPlay.
                    bool ret = VolatileMonoSingleton<InGameManager>.Instance_noneCreate.Load(IngameData.GetData(challengeData), fieldData);
                    if (!ret)
                    {
                        VolatileMonoSingleton<InGameManager>.Instance_noneCreate.Clear();
                    }
                    else
                    {
                        ChangeState(State.StartPlay);
                    }

                }
                break;
            case State.StartPlay:
                {
                    //play開始
                    MonoSingleton<SoundManager>.Instance.SetEvnBGMVolume(1f);
                    VolatileMonoSingleton<PhaseManager>.Instance_noneCreate.ChangePhase(CommonDefines.Phase.Play);
                    // The intro camera runs in Stage mode, and saga data is cleared here as well.
                    VolatileMonoSingleton<FieldManager>.Instance_noneCreate.ShowIntroCamera(CommonDefines.GameMode.Stage);
                    MonoSingleton<MCGoliathManager>.Instance.ClearSagaData();

                    AnalyticsDefine.Category cat = AnalyticsDefine.Category.TimeRaceStart;
                    string action = AnalyticsDefine.GetAcionValue(cat, Singleton<GlobalData>.Instance.selected_stage_index);
                    // Analytics event made of the category name and an action built for the
                    // current stage index.
                    GoogleAnalytics.SendEvent(new string[] { cat.ToString(), action });

                }
                break;
            case State.ShowResult:
                {
                    MonoSingleton<SoundManager>.Instance.StopAll();

                    var isFirstStage = false;
                    // isFirstStage is true only when a ranking entry exists for the current
                    // challenge period and its end time is still 0; with no entry it stays false.
                    var rankUserItem = Singleton<RankingManager>.Instance.GetMyItem(Enum_RankingType.Challenge, Singleton<RankingManager>.Instance.GetPeriodKeyFromProperty(Enum_RankingType.Challenge));
                    if (rankUserItem != null)
                    {
                        if (rankUserItem.GetEndTimeTicks() == 0)
                        {
                            isFirstStage = true;
                        }
                    }

                    //ポップアップ表示
                    PanelPopupTimeRaceResult panel = Singleton<PopupUI>.Instance.GetPanel<PanelPopupTimeRaceResult>("PanelPopupTimeRaceResult");
                    UIPopupPanelManager.PlayPopup(panel);
                    // Besides grade and value, the panel gets the period key and isFirstStage;
                    // onEndResult receives the player's choice.
                    panel.SetData(Singleton<GlobalData>.Instance.selected_stage_index, (CommonDefines.ScoreGrade)m_resultData.Key, m_resultData.Value, onEndResult, Singleton<RankingManager>.Instance.GetPeriodKeyFromProperty(Enum_RankingType.Challenge), isFirstStage);

                    // Any non-zero grade is reported as true; the reply arrives in
                    // OnSingleEndResult.
                    Singleton<GameObjectNetworkFrame>.Instance.SendSingleEnd(m_resultData.Key == 0 ? false : true);

                    // Cleared only after the panel and the end request have read it.
                    m_resultData = new KeyValuePair<int, int>();

                    // This manual touch guard stays up until OnSingleEndResult stops it.
                    Singleton<PopupUI>.Instance.PlayTouchDefence(PopupUI.TOUCH_DEFENCE_TYPE.MANUAL);
                }
                break;
        }
    }

    /// <summary>
    /// 読み込みコールバック
    /// </summary>
    void OnResCallbackScene()
    {
        // Completion callback of m_loaderScene.
        ChangeState(State.ReadyToStart);
    }

    /// <summary>
    /// 戻るクリック
    /// </summary>
    bool ClickBack(UIObjectMenu.ActType actType)
    {
        // Only the MainMenu action leaves the phase; every action type returns true.
        if (actType == UIObjectMenu.ActType.MainMenu)
            VolatileMonoSingleton<PhaseManager>.Instance_noneCreate.ChangePhase(CommonDefines.Phase.MainMenu);
        return true;
    }

    //----------------------------------------------------------
    /// <summary>
    /// リザルトポップアップから、戻ってきたときのアクション
    /// </summary>
    void onEndResult(CommonDefines.PhasePlayEndType command)
    {
        //次を押したときの処理
        switch (command)
        {
            case CommonDefines.PhasePlayEndType.RetryGame:
                // Retry does not load directly. It sends a start request with the preset at slot
                // index - 1, so stage 1 uses challenge_preset[0] parsed as an int. Touches stay
                // blocked until OnSingleStartResult continues.
                Singleton<GameObjectNetworkFrame>.Instance.SendSingleStart(Enum_SinglePlayType.Challenge, int.Parse(Singleton<GameObjectNetworkFrame>.Instance.challenge_preset[Singleton<GlobalData>.Instance.selected_stage_index - 1]), Singleton<GlobalData>.Instance.selected_stage_index - 1);
                Singleton<PopupUI>.Instance.PlayTouchDefence(PopupUI.TOUCH_DEFENCE_TYPE.MANUAL);
                break;

            //次ステージ
            case CommonDefines.PhasePlayEndType.NextStage:
                // The stage count comes from walking the whole table; with a null table the index
                // stays as it is and the next-stage panel still opens.
                var enumerableTable = Singleton<TableDataManager>.Instance.GetEnumerable<int, TableHeader_ChallengeData>();
                if (null != enumerableTable)
                {
                    int num = 0;
                    using (var enumerator = enumerableTable.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            ++num;
                        }
                    }
                    // Stops at num, so on the last stage the index stays put.
                    if (Singleton<GlobalData>.Instance.selected_stage_index < num)
                    {
                        Singleton<GlobalData>.Instance.selected_stage_index++;
                    }
                }

                ChangeState(State.NextStageEnter);
                break;

            //ステージ選択へ
            case CommonDefines.PhasePlayEndType.ToSelectModePhase:
                VolatileMonoSingleton<PhaseManager>.Instance_noneCreate.ChangePhase(CommonDefines.Phase.MainMenu);
                break;

            case CommonDefines.PhasePlayEndType.Finish:
                // Finish opens the all-clear view instead of a stage.
                ChangeState(State.Finish);
                break;

            default:
                // Any other choice returns to the plain stage panel.
                ChangeState(State.StageEnter);
                break;
        }
    }

    void IvkShowLoadingPopup()
    {
        // From ReadyToStart onward loading is over, so the guard is not raised.
        if (m_targetState >= State.ReadyToStart)
        {
            return;
        }

        Singleton<PopupUI>.Instance.PlayTouchDefence(PopupUI.TOUCH_DEFENCE_TYPE.MANUAL);
    }

#region Media Function
    /// <summary>
    /// Handler for RMI 1900 replies to the start request. Every reply first lifts the touch guard,
    /// and only Success continues to AssetLoad; codes not listed here do nothing further.
    /// </summary>
    [ProtocolMethod((RmiID)1900, NetworkCommon.eMethodSequence.Second)]
    void OnSingleStartResult(NetworkCommon.Pack_ErrCode packet)
    {
        Singleton<PopupUI>.Instance.StopTouchDefence(PopupUI.TOUCH_DEFENCE_TYPE.MANUAL);

        if (packet.errCode == ErrCode.Success)
        {
            ChangeState(State.AssetLoad);
        }
        else if (packet.errCode == ErrCode.Insufficient_Stamina_Count)
        {
            // Not enough stamina opens the ticket popup and leaves the state unchanged.
            PanelPopupTicket panel= Singleton<PopupUI>.Instance.GetPanel<PanelPopupTicket>("PanelPopupTicket");
            UIPopupPanelManager.PlayPopup(panel);
        }
        // property_periodが違うとき
        else if (packet.errCode == ErrCode.RankProperty_period_Changed)
        {
            // On stage 1 the same start request is resent with the guard raised again. On other
            // stages the ranking-reset message is shown, and its OK returns to stage select
            // through CallbackResetStage.
            if (Singleton<GlobalData>.Instance.selected_stage_index == 1)
            {
                //eroorがステージ１のときのみ再トライ
                Singleton<GameObjectNetworkFrame>.Instance.SendSingleStart(Enum_SinglePlayType.Challenge, int.Parse(Singleton<GameObjectNetworkFrame>.Instance.challenge_preset[Singleton<GlobalData>.Instance.selected_stage_index - 1]), Singleton<GlobalData>.Instance.selected_stage_index - 1);
                Singleton<PopupUI>.Instance.PlayTouchDefence(PopupUI.TOUCH_DEFENCE_TYPE.MANUAL);
            }
            else
            {
                //初ステージの時だけ、返ってきた”period_changed”の
                //period_timestampはloginの時送られてきたものではない。
                //返ってきた値はpeiord_periodの切り替わる基準時間であって、
                //それに応じてperiod_changeのResultが帰ってきている。
                PanelPopupMessage panel = Singleton<PopupUI>.Instance.GetPanel<PanelPopupMessage>("PanelPopupMessage");
                panel.SetData(CommonDefines.MessageType.OK, LocalizationManager.GetTermTranslation("MessageBox_TimeRaceRankingResetTitle"), LocalizationManager.GetTermTranslation("MessageBox_TimeRaceRankingReset"), CallbackResetStage);
                UIPopupPanelManager.PlayPopup(panel);
            }
        }
    }

    /// <summary>
    /// Handler for RMI 1902 replies to SendSingleEnd; it flags the reply as received and lifts the
    /// result-step touch guard before checking the code.
    /// </summary>
    [ProtocolMethod((RmiID)1902, NetworkCommon.eMethodSequence.Second)]
    void OnSingleEndResult(NetworkCommon.Pack_SingleResult packet)
    {
        Singleton<GlobalData>.Instance.receive_singleResult_packet = true;

        Singleton<PopupUI>.Instance.StopTouchDefence(PopupUI.TOUCH_DEFENCE_TYPE.MANUAL);

        // Success always stores the start ticks; the end ticks are stored only when the challenge
        // history reports every stage cleared.
        if (packet.errCode == ErrCode.Success)
        {
            //時間を記録
            Singleton<RankingManager>.Instance.SetMyItemChallengeStart(packet.startTicks);

            var challenge = Singleton<UserManager>.Instance.LocalUser.SingleHistories.Find(r => r.Type == Enum_SinglePlayType.Challenge);
            if (challenge != null)
            {
                if (challenge.GetChallengeAllClear())
                {
                    Singleton<RankingManager>.Instance.SetMyItemChallengeEnd(packet.endTicks);
                }
            }
        }
        // property_periodが違うとき
        else if (packet.errCode == ErrCode.RankProperty_period_Changed)
        {
            //時間を記録
            Singleton<RankingManager>.Instance.SetMyItemChallengeStart(packet.startTicks);

            // A period change records the times the same way, then asks for fresh rank properties
            // and shows the reset message that leads back to stage select.
            var challenge = Singleton<UserManager>.Instance.LocalUser.SingleHistories.Find(r => r.Type == Enum_SinglePlayType.Challenge);
            if (challenge != null)
            {
                if (challenge.GetChallengeAllClear())
                {
                    Singleton<RankingManager>.Instance.SetMyItemChallengeEnd(packet.endTicks);
                }
            }

            //リプロ
            Singleton<GameObjectNetworkFrame>.Instance.RequestRankProperties();

            //ポップ
            PanelPopupMessage panel = Singleton<PopupUI>.Instance.GetPanel<PanelPopupMessage>("PanelPopupMessage");
            panel.SetData(CommonDefines.MessageType.OK, LocalizationManager.GetTermTranslation("MessageBox_TimeRaceRankingResetTitle"), LocalizationManager.GetTermTranslation("MessageBox_TimeRaceRankingReset"), CallbackResetStage);
            UIPopupPanelManager.PlayPopup(panel);
        }
        else if (packet.errCode == ErrCode.SingleStage_End_StateMismatch)
        { }
    }

    void CallbackResetStage()
    {
        // OK callback of the ranking-reset message; drops the player back to stage select.
        ChangeState(State.StageEnter);
    }

   #endregion
}
