/*
 * Drives the saga challenge flow as a small deferred state machine. Every step goes through
 * ChangeState, which records the target and schedules IvkChangeState, and that dispatcher shows
 * the stage-select panel, loads the field scene, starts play or shows the result. Entering with no
 * argument opens stage select, while entering with a result pair jumps straight to the result
 * step. The result step reports the end in net play, saves an updated saga record locally and to
 * the server, and hands the player's choice of retry, next stage or exit to onEndResult. The
 * selected stage index in GlobalData is shared by every step, and m_resultData holds the finished
 * game's result until the result step consumes it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;
using TableHeader;

/// <summary>
/// サーガ phase
/// </summary>
public class PhaseSaga : BasePhase
{
    //state 
    public enum State
    {
        /// <summary>
        /// Declaration order matters: IvkShowLoadingPopup compares with &gt;= ReadyToStart, so
        /// ReadyToStart and every later state count as past loading.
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

    };

    //ターゲットのステート
    private State m_targetState = State.None;

    /// <summary>
    /// Result handed in by OnEnter. Key is read as the score grade and, in net play, as the reward
    /// type; Value goes with it to the result panel and the end event. It is reset to the default
    /// pair once the result step has used it.
    /// </summary>
    KeyValuePair<int, int> m_resultData = new KeyValuePair<int, int>();

    /// <summary>
    /// Reused for every scene load in this phase; its completion callback OnResCallbackScene is
    /// what advances AssetLoad to ReadyToStart.
    /// </summary>
    AssetSceneLoader m_loaderScene = new AssetSceneLoader();

    /// <summary>
    /// constructor
    /// </summary>
    public PhaseSaga()
    {

    }

    protected override void OnInit()
    {
    }

    protected override void OnEnter(object arg)
    {
        // A null argument means a fresh entry; any non-null argument must be a boxed
        // KeyValuePair<int, int>, otherwise the unboxing cast throws.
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
        // The target is read only when IvkChangeState runs, and CancelInvoke drops any call still
        // pending, so when several changes land before it fires only the last one is handled.
        m_targetState = target;
        CancelInvoke("IvkChangeState");
        Invoke("IvkChangeState", delay);
    }

    void IvkChangeState()
    {
        // Handles whatever target is current when the Invoke fires; None has no case and does
        // nothing.
        switch (m_targetState)
        {
            case State.StageEnter:
                {
                    PanelSagaSelect panel = Singleton<PopupUI>.Instance.GetPanel<PanelSagaSelect>("PanelSagaSelect");
                    // The final false marks a plain stage-select entry, and NextStageEnter passes
                    // true instead; OnSagaStart is what the panel calls to move on to AssetLoad.
                    panel.SetData(ClickBack, OnSagaStart, false);
                    UIPopupPanelManager.PlayPopup(panel);
                }
                break;
            case State.NextStageEnter:
                {
                    PanelSagaSelect panel = Singleton<PopupUI>.Instance.GetPanel<PanelSagaSelect>("PanelSagaSelect");
                    panel.SetData(ClickBack, OnSagaStart, true);
                    UIPopupPanelManager.PlayPopup(panel);
                }
                break;
            case State.AssetLoad:
                {
                    // Raises the manual touch guard only if loading is still under way one second
                    // from now; ReadyToStart cancels this call.
                    Invoke("IvkShowLoadingPopup", 1f);
                    // The row is keyed by selected_stage_index; with no row the load is not
                    // started and the state stays at AssetLoad.
                    TableHeader_ChallengeSagaData challengeSagaData = TableManager.GetData<TableHeader_ChallengeSagaData>(TableManager.TableType.ChallengeSagaData, Singleton<GlobalData>.Instance.selected_stage_index);
                    if (challengeSagaData == null)
                    {
                        break;
                    }
                    TableHeader_FieldData fieldData = TableManager.GetData<TableHeader_FieldData>(TableManager.TableType.FieldData, challengeSagaData.FieldID);

                    // Only a non-empty reserved path starts the scene load, and only that load's
                    // callback moves on to ReadyToStart.
                    string path = MonoSingleton<ResourceManager>.Instance.ReserveIngameObjects(Environment.TickCount, fieldData, false);
                    if (!string.IsNullOrEmpty(path))
                    {
                        m_loaderScene.Load(path, OnResCallbackScene);
                    }
                }
                break;
            case State.ReadyToStart:
                {
                    CancelInvoke("IvkShowLoadingPopup");
                    // Lifts the touch guard that IvkShowLoadingPopup may have raised, whether or
                    // not the game loads below.
                    Singleton<PopupUI>.Instance_noneCreate.StopTouchDefence(PopupUI.TOUCH_DEFENCE_TYPE.MANUAL);

                    // The same rows are looked up again here, because AssetLoad keeps nothing but
                    // the loader.
                    TableHeader_ChallengeSagaData challengeSagaData = TableManager.GetData<TableHeader_ChallengeSagaData>(TableManager.TableType.ChallengeSagaData, Singleton<GlobalData>.Instance.selected_stage_index);
                    if (challengeSagaData == null)
                    {
                        break;
                    }
                    TableHeader_FieldData fieldData = TableManager.GetData<TableHeader_FieldData>(TableManager.TableType.FieldData, challengeSagaData.FieldID);
                    // A failed load clears the in-game manager and leaves the state at
                    // ReadyToStart; only success moves on to StartPlay.
                    bool ret = VolatileMonoSingleton<InGameManager>.Instance_noneCreate.Load(IngameData.GetData(challengeSagaData), fieldData);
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
                    MonoSingleton<SoundManager>.Instance.SetEvnBGMVolume(1f);
                    VolatileMonoSingleton<PhaseManager>.Instance_noneCreate.ChangePhase(CommonDefines.Phase.Play);
                    VolatileMonoSingleton<FieldManager>.Instance_noneCreate.ShowIntroCamera(CommonDefines.GameMode.Saga);

                    // Start time is stored globally in UTC ticks.
                    Singleton<GlobalData>.Instance.saga_start_tick = DateTime.UtcNow.Ticks;
                    MonoSingleton<MCGoliathManager>.Instance.ClearSagaData();

                    AnalyticsDefine.Category cat = AnalyticsDefine.Category.ChallengeStart;
                    // The analytics event is the category name plus an action string built for the
                    // current stage index.
                    string action = AnalyticsDefine.GetAcionValue(cat, Singleton<GlobalData>.Instance.selected_stage_index);
                    GoogleAnalytics.SendEvent(new string[] { cat.ToString(), action });

                }
                break;
            case State.ShowResult:
                {
                    MonoSingleton<SoundManager>.Instance.StopAll();

                    //networkPlay
                    if (VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsNetPlay())
                    {
                        // In net play the grade in Key is sent by casting the same int to the
                        // reward-type enum.
                        Singleton<GameObjectNetworkFrame>.Instance.SendSagaEndVer2((Enum_SingleRewardType)m_resultData.Key);
                    }

                    //ポップアップ表示
                    PanelPopupSagaResult panel = Singleton<PopupUI>.Instance.GetPanel<PanelPopupSagaResult>("PanelPopupChallengeResult");
                    // onEndResult receives the player's choice from this panel.
                    panel.SetData(Singleton<GlobalData>.Instance.selected_stage_index, (CommonDefines.ScoreGrade)m_resultData.Key, m_resultData.Value, onEndResult);
                    UIPopupPanelManager.PlayPopup(panel);

                    //サーガの記録を通信で要求
                    JSONSaga saga = SagaData();
                    //local
                    Singleton<GlobalData>.Instance.SaveSagaDataInLocal(saga);
                    //request update
                    MonoSingleton<WWWManager>.Instance.RequestUpdateSaga(Singleton<UserManager>.Instance.LocalUser.playerData.SessionID, saga);

                    MonoSingleton<MCGoliathManager>.Instance.EventSagaEnd((CommonDefines.ScoreGrade)m_resultData.Key, m_resultData.Value, false, false);
                    // Reset only after SagaData and EventSagaEnd have read the pair; moving it
                    // earlier would save and report a zero grade.
                    m_resultData = new KeyValuePair<int, int>();
                }
                break;
        }
    }

    private void OnResCallbackScene()
    {
        ChangeState(State.ReadyToStart);
    }

    private void OnSagaStart()
    {
        // Goes straight to loading with the current selected_stage_index.
        ChangeState(State.AssetLoad);
    }

    /// <summary>
    /// 戻るクリック
    /// </summary>
    bool ClickBack(UIObjectMenu.ActType type)
    {
        // Only the MainMenu action leaves the phase; true is returned for every action type.
        if (type == UIObjectMenu.ActType.MainMenu)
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
            //リトライ
            case CommonDefines.PhasePlayEndType.RetryGame:

                // Retry skips stage select: in net play the start is announced first, then the
                // same stage is reloaded.
                if (VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsNetPlay())
                {
                    Singleton<GameObjectNetworkFrame>.Instance.SendSagaStartVer2();
                }
                ChangeState(State.AssetLoad);
                break;

            //次ステージ
            case CommonDefines.PhasePlayEndType.NextStage:
                // The row count is found by walking the whole enumerator; a null table leaves the
                // index unchanged but still reopens the select panel.
                var enumerableTable = Singleton<TableDataManager>.Instance.GetEnumerable<int, TableHeader_ChallengeSagaData>();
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
                    // Stops at num, so on the last stage the index stays put and the same
                    // stage is offered again.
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

            default:
                // Any other choice returns to the plain stage-select panel.
                ChangeState(State.StageEnter);
                break;
        }
    }

    /// <summary>
    /// サーガ記録作成
    /// </summary>
    JSONSaga SagaData()
    {
        // Builds the record from the locally saved one when it exists, otherwise from scratch;
        // m_resultData must still hold the finished game's result when this runs.
        JSONSaga saga = new JSONSaga();

        //fill pid
        saga.pid = Singleton<UserManager>.Instance.LocalUser.playerData.SessionID;

        //check running
        TableHeader_CommonConfig data = TableManager.GetData<TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "ChallengeSaga_Stamina_Max");
        JSONSaga localdata = Singleton<GlobalData>.Instance.GetSagaDataInLocal();
        if (localdata != null)
        {
            // sagadata holds one comma-separated grade per stage, and stage n uses slot n - 1; the
            // split array is edited in place and joined back.
            var sagadata = localdata.sagadata.Split(',');
            // Stamina rises by one only when IsChallengeABTest is 0 and the grade is positive;
            // otherwise the saved value is copied.
            if (Singleton<GlobalData>.Instance.IsChallengeABTest == 0 && m_resultData.Key > 0)
            {
                saga.stamina = localdata.stamina + 1;
            }
            else
            {
                saga.stamina = localdata.stamina;
            }

            // Keeps the best grade, since a slot is overwritten only by a higher one. Example:
            // stored "2,0,0", stage 2 and grade 3 give "2,3,0"; grade 1 on stage 1 leaves it
            // unchanged.
            if (int.Parse(sagadata[Singleton<GlobalData>.Instance.selected_stage_index - 1]) < m_resultData.Key)
            {
                sagadata[Singleton<GlobalData>.Instance.selected_stage_index - 1] = m_resultData.Key.ToString();
            }

            // Rejoins with commas, so the slot count stays what was loaded.
            string Data = sagadata[0];
            for (int i = 1, max = sagadata.Length; i < max; ++i)
            {
                Data += "," + sagadata[i];
            }

            saga.sagadata = Data;
            // Value1 of the ChallengeSaga_Stamina_Max row is parsed and compared with the new
            // stamina. Reaching it exactly clears recovertime, for example 4 plus 1 with a Value1
            // of 5 gives 0; otherwise the saved recovertime carries over.
            saga.recovertime = (saga.stamina == int.Parse(data.Value1)) ? 0 : localdata.recovertime;
        }
        else
        {
            //local dataがなかったらcreate
            string Data = m_resultData.Key.ToString();
            // With no saved record, the current grade fills the first slot and each further table
            // row adds ",0". The first MoveNext skips one row so the slot count matches the table,
            // so three rows and grade 2 give "2,0,0".
            var enumerableTable = Singleton<TableDataManager>.Instance.GetEnumerable<int, TableHeader_ChallengeSagaData>();
            if (enumerableTable != null)
            {
                using (var enumerator = enumerableTable.GetEnumerator())
                {
                    enumerator.MoveNext();
                    while (enumerator.MoveNext())
                    {
                        Data += ",0";
                    }
                }
            }

            saga.sagadata = Data;
            // A new record starts with stamina equal to the parsed Value1.
            saga.stamina = int.Parse(data.Value1);
        }

        // Record time in UTC ticks.
        saga.time = DateTime.UtcNow.Ticks;

        return saga;
    }

    void IvkShowLoadingPopup()
    {
        // From ReadyToStart onward the load is over, so the guard is not raised.
        if (m_targetState >= State.ReadyToStart)
        {
            return;
        }

        Singleton<PopupUI>.Instance.PlayTouchDefence(PopupUI.TOUCH_DEFENCE_TYPE.MANUAL);
    }
}
