/*
 * Drives PvP matchmaking as a state machine whose steps are scheduled by ChangeState as delayed
 * IvkChangeState invokes. Entering without an argument requests a match; MatchInfo stores the seed
 * and moves to GetRival, which waits out popup animations before assets and fields load and
 * readiness is sent. MatchStart, or MatchEnd during the ready wait, leads to ReadyToStart and the
 * switch to Play. Entering with a match-end pair shows the result popup instead. m_isMatchEntered
 * tracks server-confirmed match entry and gates ready and cancel messages.
 */
using UnityEngine;
using NetworkCommon;
using System.Collections.Generic;

using ErrCode = NetworkCommon.ErrCode;

public class PhasePvP : BasePhase {
    /// <summary>
    /// Order matters: IvkShowLoadingPopup compares with &gt;= ReadyToStart, so ReadyToStart and
    /// every state after it suppress the loading popup.
    /// </summary>
    private enum State {
        None,

        MatchEnter,
        GetRival,
        ReMatch,
        
        AssetLoad,
        MakeFields,

        SendReadyToStart,
        WaitForStart,
        ReadyToStart,
        StartPlay,

        ShowResult
    }

    /// <summary>
    /// The state the next IvkChangeState run acts on; it is overwritten on each ChangeState call,
    /// so only the latest requested state runs.
    /// </summary>
    private State m_targetState;
    private AssetSceneLoader m_loaderScene = new AssetSceneLoader();

    /// <summary>
    /// Random seed from MatchInfo, passed to the resource reservation in PreloadFields; reset to 0
    /// on leave.
    /// </summary>
    private int m_nSeed;
    private bool m_isMatchEntered;
    /// <summary>
    /// Absolute time at which the GetRival animation ends; SetReadyToStart delays until then.
    /// </summary>
    private float m_fOutroCSTime;

    #region result phase var
    /// <summary>
    /// True when entered with a result pair; GetRival then uses the result panel's retry delay,
    /// ReadyToStart skips the second outro, and start analytics report Rematch.
    /// </summary>
    private bool m_isResultState;
    private KeyValuePair<Pack_MatchEnd, bool> m_resultData = new KeyValuePair<Pack_MatchEnd, bool>();
    #endregion

    #region popups
    private PanelVSMatching _VSMatchingPopup = null;
    #endregion

    public PhasePvP() { }

    protected override void OnInit() {
    }

    /// <summary>
    /// A null argument starts matchmaking; any other argument must be a
    /// KeyValuePair&lt;Pack_MatchEnd, bool&gt;, since the unboxing cast throws for another type.
    /// </summary>
    protected override void OnEnter(object arg){
        m_isMatchEntered = false;

        if(arg == null) {
            // default state
            m_isResultState = false;
            ChangeState(State.MatchEnter, 0f);

        } else {
            // result state
            m_resultData = (KeyValuePair<Pack_MatchEnd, bool>)arg;

            m_isResultState = true;

            ChangeState(State.ShowResult, 0f);
        }
	}

	/// <summary>
	/// Resets all match state and cancels pending invokes; user data and the scene loader are
	/// cleared unless the next phase is Play.
	/// </summary>
	protected override void OnLeave(CommonDefines.Phase next_phase) {
        m_isMatchEntered = false;
        m_nSeed = 0;

        m_targetState = State.None;

        m_isResultState = false;
        m_resultData = default(KeyValuePair<Pack_MatchEnd, bool>);

        ClearDelayedFuncs();

        if(next_phase != CommonDefines.Phase.Play) {
            Singleton<UserManager>.Instance.Clear();
            m_loaderScene.Clear();
        }
    }

    /// <summary>
    /// Cancelling first makes a newer request replace a pending one; for example
    /// ChangeState(AssetLoad, 1.5f) followed by ChangeState(MakeFields) runs only MakeFields, after
    /// a zero delay.
    /// </summary>
    private void ChangeState(State target, float delay = 0f) {
        m_targetState = target;

        CancelInvoke("IvkChangeState");
        Invoke("IvkChangeState", delay);
    }
	
	private void IvkChangeState() {
        switch (m_targetState) {
            case State.MatchEnter:
                {
                    // Asks the server to enter matchmaking for the selected PvP table and shows
                    // the matching popup, whose back button calls onClickBack.
                    var packet = new Pack_MatchRequest() {
                        pvpTableID = Singleton<GlobalData>.Instance.selected_pvp_id,
                    };

                    SessionManager.Instance.SendMessage(C2GSProtocol.MatchEnterRequest, packet);

					_VSMatchingPopup = Singleton<PopupUI>.Instance.GetPanel<PanelVSMatching>("PanelVSMatching");
                    UIPopupPanelManager.PlayPopup(_VSMatchingPopup);
					_VSMatchingPopup.SetIntro(Singleton<GlobalData>.Instance.selected_pvp_id, onClickBack);
                }
                break;

            case State.GetRival:
                {
                    // ------------------------------------
                    // 1. leave popup
                    // 2. n sec load
                    // 3. change state from assets
                    // ------------------------------------

					float delay = 0f;
					if(!m_isResultState) {
						delay = _VSMatchingPopup.PlayOutro1();

					} else {
						var panel = Singleton<PopupUI>.Instance.GetPanel<PanelVSResult>("PanelVSResult");
                        if(panel != null) {
                            delay = panel.GetRetryAniDelay();
                        }
					}

                    // Stored so SetReadyToStart can still wait for this animation if the server's
                    // start arrives before it ends.
                    m_fOutroCSTime = Time.time + delay;

                    ChangeState(State.AssetLoad, delay);
                }
                break;

            case State.AssetLoad:
                {
                    // ------------------------------------
                    // 1. load assets
                    // 2. load fields data
                    // 3. change state from assets
                    // ------------------------------------

                    Invoke("IvkShowLoadingPopup", 1f);

                    // A one-second delayed loading popup was just scheduled and is cancelled at
                    // ReadyToStart. When no new scene needs loading, fields are built at once;
                    // otherwise OnResCallbackScene moves to MakeFields after the scene loader
                    // finishes.
                    bool is_load = PreloadFields(m_nSeed);
                    if(!is_load) {
                        ChangeState(State.MakeFields, 0f);
                    }
                } 
                break;

            case State.MakeFields: 
                {
					// Records the local level from before play and clears the previous score.
					Singleton<GlobalData>.Instance.pre_level  = Singleton<UserManager>.Instance.LocalUser.playerData.Level;
					Singleton<GlobalData>.Instance.pre_score = null;

                    int pvp_id = VolatileMonoSingleton<InGameManager>.Instance_noneCreate.GetPvPTableID();

                    var data = TableManager.GetData<TableHeader.TableHeader_PvPStageInfo>(TableManager.TableType.PvPStageInfo, pvp_id);
                    // With no PvPStageInfo row for the table, no further state is scheduled and
                    // the machine stops here.
                    if(data == null) {
                        break;
                    }

                    var field_data = TableManager.GetData<TableHeader.TableHeader_FieldData>(TableManager.TableType.FieldData, data.FieldDataID);
                    var is_field_built = VolatileMonoSingleton<InGameManager>.Instance_noneCreate.Load(IngameData.GetData(data), field_data);
                    // If the field cannot be built, in-game state is cleared and the client sends
                    // ready and then leaves the match.
                    if(!is_field_built) {
						VolatileMonoSingleton<InGameManager>.Instance_noneCreate.Clear();
						SessionManager.Instance.SendMessage(C2GSProtocol.ReadyToMatch, null);
						SessionManager.Instance.SendMessage(C2GSProtocol.MatchLeave, null);
                    } else {
                        ChangeState(State.SendReadyToStart);
                    }
                }
                break;

            case State.SendReadyToStart:
                {
                    // ------------------------------------
                    // 1. send start
                    // 2. do nothing
                    // ------------------------------------
                    if(m_isMatchEntered) {
                        // Ready is sent only while still entered in a match; the phase then idles
                        // until MatchStart or MatchEnd calls SetReadyToStart.
                        SessionManager.Instance.SendMessage(C2GSProtocol.ReadyToMatch, null);
                    }
                }
                break;

            case State.ReadyToStart:
                {
                    // ------------------------------------
                    // 1. close popup
                    // 2. wait little
                    // ------------------------------------
                    CancelInvoke("IvkShowLoadingPopup");
                    // Ends the touch blocking that IvkShowLoadingPopup may have started.
                    Singleton<PopupUI>.Instance.StopTouchDefence(PopupUI.TOUCH_DEFENCE_TYPE.MANUAL);

					float delay = 0f;
					if(!m_isResultState) {
						// In the result state no matching popup is played, so the delay stays 0.
						delay = _VSMatchingPopup.PlayOutro2();
					}
					
					ChangeState(State.StartPlay, delay);
                }
                break;

            case State.StartPlay:
                {
                    // ------------------------------------
                    // 1. start in game
                    // ------------------------------------
					MonoSingleton<SoundManager>.Instance.SetEvnBGMVolume(1f);

                    // Switches to Play before showing the field camera and clearing saga data;
                    // OnLeave sees Play as the next phase and keeps user data and the scene
                    // loader.
                    VolatileMonoSingleton<PhaseManager>.Instance_noneCreate.ChangePhase(CommonDefines.Phase.Play);	
					
					VolatileMonoSingleton<FieldManager>.Instance_noneCreate.ShowMainCamera();

					MonoSingleton<MCGoliathManager>.Instance.ClearSagaData();

					Singleton<GlobalData>.Instance.SetUnlockItemList();
                    SendStartEventAnalytics();
                }
                break;

            case State.ShowResult:
                {
                    var panel = Singleton<PopupUI>.Instance.GetPanel<PanelVSResult>("PanelVSResult");
                    // Hands the packet and exit flag to the result popup, with onEndResult
                    // handling its buttons; the stored pair is reset once used.
                    panel.SetData(m_resultData.Key, m_resultData.Value, onEndResult);

                    UIPopupPanelManager.PlayPopup(panel);

                    m_resultData = default(KeyValuePair<Pack_MatchEnd, bool>);
                }
                break;
        }
	}


    /// <summary>
    /// The delay is the remaining outro time, never negative; for example an outro ending at 12.0
    /// with the current time 10.5 waits 1.5 seconds, and a time already past it waits 0.
    /// </summary>
    private void SetReadyToStart() {
        float delay = Mathf.Max(0f, m_fOutroCSTime - Time.time);
        ChangeState(State.ReadyToStart, delay);
    }

    /// <summary>
    /// Reserves in-game objects for the table's field using the seed and returns true only when the
    /// reservation names a scene, which is then loaded with OnResCallbackScene as its callback; a
    /// missing table row returns false.
    /// </summary>
    private bool PreloadFields(int seed) {
        bool is_new_loading = false;

        int pvp_table_id = VolatileMonoSingleton<InGameManager>.Instance_noneCreate.GetPvPTableID();
        var data = TableManager.GetData<TableHeader.TableHeader_PvPStageInfo>(TableManager.TableType.PvPStageInfo, pvp_table_id);
        if(data != null) {
            var field_data = TableManager.GetData<TableHeader.TableHeader_FieldData>(TableManager.TableType.FieldData, data.FieldDataID);
            string load_scene = MonoSingleton<ResourceManager>.Instance.ReserveIngameObjects(seed, field_data, false);

            if(string.IsNullOrEmpty(load_scene) == false) {
                is_new_loading = true;
                m_loaderScene.Load(load_scene, OnResCallbackScene, true);
            }
        }
        return is_new_loading;
    }

    private void ReserveObject(Player data) {
        if (data == null) {
            return;
        }
        var list = data.GetEquipResources();
        for (int i = 0, count = list.Count; i < count; ++i) {
            string resPath = list[i].Value;
            MonoSingleton<ResourceManager>.Instance.LoadGameObject(resPath, 2, null, true);
        }
    }

    /// <summary>
    /// Releases in-game assets and pending invokes before returning to PvPSelect.
    /// </summary>
    private void BackToMainMenu() {
        MonoSingleton<ResourceManager>.Instance.ClearIngameAssets();
        ClearDelayedFuncs();

        VolatileMonoSingleton<PhaseManager>.Instance_noneCreate.ChangePhase(CommonDefines.Phase.PvPSelect);
    }

    private void ClearDelayedFuncs() {
        CancelInvoke("IvkChangeState");
        CancelInvoke("IvkShowLoadingPopup");
    }

    #region resource callback
    private void OnResCallbackScene() {
        ChangeState(State.MakeFields);
    }
    #endregion

    /// <summary>
    /// RetryGame takes no action here; the other two commands choose the next phase.
    /// </summary>
    private void onEndResult(CommonDefines.PhasePlayEndType command) {
        switch (command) {
            case CommonDefines.PhasePlayEndType.RetryGame:
                break;
                
            case CommonDefines.PhasePlayEndType.ToPvPMatchingPhase:
                VolatileMonoSingleton<PhaseManager>.Instance_noneCreate.ChangePhase(CommonDefines.Phase.PvPMatcting);
                break;

            case CommonDefines.PhasePlayEndType.ToPvPSelectPhase:
                VolatileMonoSingleton<PhaseManager>.Instance_noneCreate.ChangePhase(CommonDefines.Phase.PvPSelect);
                break;
        }
    }

	/// <summary>
	/// Cancel is sent only after the server has confirmed entry; before that the back button sends
	/// nothing.
	/// </summary>
	private void onClickBack() {
		if(m_isMatchEntered) {
			SessionManager.Instance.SendMessage(C2GSProtocol.MatchEnterCancel, null);
		}
	}

    /// <summary>
    /// Skipped once the state machine has reached ReadyToStart or a later state, which depends on
    /// the enum order.
    /// </summary>
    private void IvkShowLoadingPopup() {
        if(m_targetState >= State.ReadyToStart) {
            return; 
        }

        Singleton<PopupUI>.Instance.PlayTouchDefence(PopupUI.TOUCH_DEFENCE_TYPE.MANUAL);
    }

	#region analytics method
	/// <summary>
	/// Category is RushStart for shooting race and ClassicStart otherwise; the label is the numeric
	/// play type, with Rematch taking precedence over AI.
	/// </summary>
	private void SendStartEventAnalytics() {
        AnalyticsDefine.Category category = AnalyticsDefine.Category.ClassicStart;
        if (Singleton<GlobalData>.Instance.game_mode == CommonDefines.GameMode.PvP_ShootingRace) {
            category = AnalyticsDefine.Category.RushStart;
        }

	    string action = AnalyticsDefine.GetAcionValue(category, VolatileMonoSingleton<InGameManager>.Instance_noneCreate.GetPvPTableID());
        var value = AnalyticsDefine.PlayTypeLabelValue.Player;
        if(m_isResultState) {
            value = AnalyticsDefine.PlayTypeLabelValue.Rematch;
        } else if(Singleton<UserManager>.Instance.RivalUser.playerData.AILevel > 0) {
            value = AnalyticsDefine.PlayTypeLabelValue.AI;
        }
        GoogleAnalytics.SendEvent(category.ToString(), action, ((int)value).ToString());
	}
    #endregion

    #region network method
    [ProtocolMethod(GS2CProtocol.MatchEnterResult, eMethodSequence.Second)]
    private void OnMatchEnter(Pack_ErrCode packet) {
        if(packet.errCode == NetworkCommon.ErrCode.Success) {
            m_isMatchEntered = true;
            return;
        }

        switch(packet.errCode) {
            case ErrCode.MatchStateMismatch:
                SessionManager.Instance.SendMessage(C2GSProtocol.MatchLeave, null);

                var panel = Singleton<PopupUI>.Instance.GetPanel<PanelPopupMessage>("PanelPopupMessage");
                panel.SetData(CommonDefines.MessageType.OK,
					I2.Loc.LocalizationManager.GetTermTranslation("Network_Cutoff"),
					I2.Loc.LocalizationManager.GetTermTranslation("Match_Error"),
					delegate() {
						BackToMainMenu();
					});
                UIPopupPanelManager.PlayPopup(panel);
                break;

            default:
                {
					var panel2 = Singleton<PopupUI>.Instance.GetPanel<PanelPopupMessage>("PanelPopupMessage");
                    panel2.SetData(CommonDefines.MessageType.OK,
						I2.Loc.LocalizationManager.GetTermTranslation("Network_Cutoff"),
						packet.errCode.ToString(),
						delegate() { 
						BackToMainMenu();
						});

					UIPopupPanelManager.PlayPopup(panel2);
                }
                break;
        }
    }

    [ProtocolMethod(GS2CProtocol.MatchEnterCancel, eMethodSequence.Second)]
    private void OnMatchCancel(Pack_ErrCode packet) {
		if(_VSMatchingPopup != null) {
			_VSMatchingPopup.BackBtnActivate();
		}

		if(packet.errCode == NetworkCommon.ErrCode.Success) {
			m_isMatchEntered = false;
			
			if(_VSMatchingPopup != null) {
				_VSMatchingPopup.BackOut();
			}

			BackToMainMenu();

		} else if(packet.errCode == NetworkCommon.ErrCode.Stage_AI_Off_And_ExpireTime) {
			var panel = Singleton<PopupUI>.Instance.GetPanel<PanelPopupMessage>("PanelPopupMessage");
			panel.SetData(CommonDefines.MessageType.OK, 
				I2.Loc.LocalizationManager.GetTermTranslation("Network_Cutoff"),
				I2.Loc.LocalizationManager.GetTermTranslation("Match_Error"),
				delegate() {
					m_isMatchEntered = false;
					BackToMainMenu();
				});
			UIPopupPanelManager.PlayPopup(panel);
		}
    }

    [ProtocolMethod(GS2CProtocol.MatchInfo, eMethodSequence.Second)]
    private void OnMatchInfo(Pack_MatchInfo packet) {
        m_nSeed = packet.randomSeed;
        m_isMatchEntered = true;

        ChangeState(State.GetRival);
    }

    [ProtocolMethod(GS2CProtocol.MatchStart, eMethodSequence.Second)]
    private void OnMatchStart() {
        SetReadyToStart();
    }

	[ProtocolMethod(GS2CProtocol.MatchEnd, eMethodSequence.Second)]
	private void OnMatchEnd(Pack_MatchEnd data) {
		m_isMatchEntered = false;

        if(m_targetState == State.SendReadyToStart) {
            SetReadyToStart();
        }
	}

    [ProtocolMethod(GS2CProtocol.MatchPlayerLeave, eMethodSequence.Second)]
    private void OnPlayerLeave(Pack_Int64 data) {
        if(m_isMatchEntered) {
            if(data.bigInt == Singleton<UserManager>.Instance.LocalUser.ID) {
                BackToMainMenu();
            }
        }
    }

    [RelayMethod(CommonDefines.RelayProtocol.OnNextShot, eMethodSequence.Second)]
    private void OnEmoticon(long id, int emoticon_value) {
        if(Singleton<UserManager>.Instance.IsLocalPlayer(id)) {
            return;
        }

        var panel = Singleton<PopupUI>.Instance.GetPanel<PanelVSResult>("PanelVSResult");
        if(panel != null && panel.IsIn) {
            panel.PlayEmoticon(id, (TableHeader.Enum_Emoticon)emoticon_value);
        }
    }
    #endregion
}
