/*
 * Routes the tutorial phase: depending on what OnEnter receives, it plays a tutorial game in the
 * tutorial field, starts the PvP tutorial match, or returns to the main menu. ChangeState stores
 * the target and IvkChangeState carries it out later, so the last target set wins. Entering with
 * null first loads the tutorial field scene through PreloadEnv, and play starts only once that
 * load's callback has unloaded the Splash scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;
using NetworkCommon;
using TableHeader;


/// <summary>
/// チュートリアル phase
/// </summary>
public class PhaseTutorial : BasePhase
{
    //state 
    enum State
    {
        None,
        //タイムレースモードに入る
        StageEnter,
        //ゲーム開始
        StartPlay,
        //対人戦チュートリアル開始
        StartPvPPlay,
        //メインメニュー(対人戦チュートリアルのために)
        BacktoMainMenu,
    };

    //ターゲットのステート
    State m_targetState = State.None;

    CommonDefines.TutorialType m_tutoType = CommonDefines.TutorialType.None;

    AssetSceneLoader m_loaderScene = new AssetSceneLoader();

    /// <summary>
    /// constructor
    /// </summary>
    public PhaseTutorial()
    {
    }

    protected override void OnInit()
    {
    }

    protected override void OnEnter(object arg)
    {
        //AI対決戦（本当に一番最初のチュートリアル）
        if (arg is KeyValuePair<int, int> || arg is KeyValuePair<Pack_MatchEnd, int>)
        {
            var isTutorialInit = Singleton<TutorialManager>.Instance.IsInTutorial(TutorialManager.Type.Init);
            if (isTutorialInit == true)
            {
                Singleton<TutorialManager>.Instance.IsSkipNetWarning = false;
                ChangeState(State.StartPvPPlay);
            }
            else
            {
                ChangeState(State.BacktoMainMenu);
            }
        }
        //チュートリアルからチュートリアルに戻る時
        else if (arg == null)
        {
            // null means the normal tutorial: network warnings are skipped and the field is loaded
            // before play.
            m_tutoType = CommonDefines.TutorialType.Normal;
            Singleton<TutorialManager>.Instance.IsSkipNetWarning = true;
            ChangeState(State.StageEnter);
        }
        //通常チュートリアル
        else
        {
            // Any other argument must be a boxed TutorialType, and play starts at once without the
            // preload.
            m_tutoType = (CommonDefines.TutorialType)arg;
            ChangeState(State.StartPlay);
        }
    }

    protected override void OnLeave(CommonDefines.Phase next_phase)
    {
        m_tutoType = CommonDefines.TutorialType.None;

    }

    //ステート変更
    void ChangeState(State target, float delay = 0f)
    {
        // CancelInvoke drops any pending call, so only the latest target is handled.
        m_targetState = target;
        //delayが０ならすぐ処理が行われるかもしれないが
        //ここではdelay処理を必ず通す。（意図した挙動）
        CancelInvoke("IvkChangeState");
        Invoke("IvkChangeState", delay);
    }

    public static void PreloadEnv(AssetSceneLoader loader, delegateSceneLoading callback)
    {
        // Static, so a caller can start the field load with its own loader and callback; the field
        // row comes from the tutorial field ID.
        int tutoFieldID = Singleton<TutorialManager>.Instance.GetTutorialFieldID();
        TableHeader_FieldData fieldData = TableManager.GetData<TableHeader_FieldData>(TableManager.TableType.FieldData, tutoFieldID);
        string path = MonoSingleton<ResourceManager>.Instance.ReserveIngameObjects(Environment.TickCount, fieldData, false);
        loader.Load(path, callback);
    }

    void IvkChangeState()
    {
        switch (m_targetState)
        {
            case State.StageEnter:
                PreloadEnv(m_loaderScene, OnResCallbackScene);                               
                break;
            case State.StartPlay:
                Singleton<GlobalData>.Instance.game_mode = CommonDefines.GameMode.Tutorial;
                int tutoFieldID = Singleton<TutorialManager>.Instance.GetTutorialFieldID();
                TableHeader_FieldData fieldData = TableManager.GetData<TableHeader_FieldData>(TableManager.TableType.FieldData, tutoFieldID);

                var ingameData = new IngameData();
                // A single-team game with zero rounds, turns and times under Stage rules, carrying
                // the tutorial type chosen in OnEnter.
                ingameData.max_round = 0;
                ingameData.max_team = 1;
                ingameData.fire_per_turn = 0;
                ingameData.turn_time = 0;
                ingameData.round_time = 0;
                ingameData.rule_type = CommonDefines.PlayRules.Stage;
                ingameData.tuto_type = m_tutoType;

                bool ret = VolatileMonoSingleton<InGameManager>.Instance_noneCreate.Load(ingameData, fieldData);

                //play開始
                MonoSingleton<SoundManager>.Instance.SetEvnBGMVolume(1f);
                VolatileMonoSingleton<PhaseManager>.Instance_noneCreate.ChangePhase(CommonDefines.Phase.Play);
                MonoSingleton<MCGoliathManager>.Instance.ClearSagaData();

                break;
            case State.StartPvPPlay:
                Singleton<GlobalData>.Instance.game_mode = CommonDefines.GameMode.PvP_Match;
                Singleton<RankingManager>.Instance.SetRankProperty(true);

                int tutoPvPID = Singleton<TutorialManager>.Instance.GetTutorialPvPID();
                TableHeader_PvPStageInfo tutoStageInfo = TableManager.GetData<TableHeader_PvPStageInfo>(TableManager.TableType.PvPStageInfo, tutoPvPID);

                // The reward is twice the combined fees: entry 100 and rent 50 give 300.
                Singleton<GlobalData>.Instance.reward_chip = (tutoStageInfo.EntryFee + tutoStageInfo.RentFee) * 2;
                Singleton<GlobalData>.Instance.rent_fee = tutoStageInfo.RentFee;
                Singleton<GlobalData>.Instance.entry_fee = tutoStageInfo.EntryFee;
                Singleton<GlobalData>.Instance.selected_pvp_id = tutoStageInfo.ID;

                Singleton<GlobalData>.Instance.SetUnlockItemList();
                //pvp進行
                VolatileMonoSingleton<PhaseManager>.Instance_noneCreate.ChangePhase(CommonDefines.Phase.PvPMatcting);
                break;
            case State.BacktoMainMenu:
                // Clears game_mode before returning to the main menu.
                Singleton<GlobalData>.Instance.game_mode = CommonDefines.GameMode.None;
                VolatileMonoSingleton<PhaseManager>.Instance_noneCreate.ChangePhase(CommonDefines.Phase.MainMenu);
                break;
        }
    }

    void OnResCallbackScene()
    {
        // Splash is unloaded only on this preload path; the other entries go to play or matching
        // without it.
        SceneManager.UnloadScene("Splash");
        ChangeState(State.StartPlay);
    }
}
