/*
 * Runs the in-game phase: entry starts play through the in-game manager with onPlayEnd as the
 * completion callback and logs the game mode. When play ends, onPlayEnd either jumps to a
 * mode-specific phase (forced end) or hands a result pair to the phase manager's RestorePhase,
 * sending end analytics first in most modes. Leaving clears touch blocking, arrows, in-game data
 * and assets. Tagged handlers forward server equipment, item and emoticon updates to the in-game
 * manager or UI, and a network close during Saga reports the saga end before the base disconnect
 * handling.
 */
using UnityEngine;
using NetworkCommon;

public class PhasePlay : BasePhase {
	private enum State{
		None,
		Play,
		End
	}

#region override methods	
	/// <summary>
	/// Each manager is checked for null before use, so a manager that does not exist yet is
	/// skipped; the arrow pool starts with 5 entries, and timers are cleared so none left over fire
	/// during play.
	/// </summary>
	protected override void OnInit() {
		if(VolatileMonoSingleton<ArrowManager>.Instance_noneCreate != null) {
			VolatileMonoSingleton<ArrowManager>.Instance_noneCreate.InitPool(5);
		}

		if(VolatileMonoSingleton<EffectManager>.Instance_noneCreate != null) {
			VolatileMonoSingleton<EffectManager>.Instance_noneCreate.Init();
		}

		MonoSingleton<Timer>.Instance.ClearAll();
	}

	/// <summary>
	/// Unlike the other lookups in this class, the in-game manager is not null-checked here, so it
	/// must already exist when this phase is entered.
	/// </summary>
	protected override void OnEnter(object arg){
        VolatileMonoSingleton<InGameManager>.Instance_noneCreate.PlayGame(onPlayEnd);

        GoogleAnalytics.SendEvent(
            AnalyticsDefine.Category.User.ToString(), 
            Singleton<GlobalData>.Instance.game_mode.ToString());
	}

	/// <summary>
	/// Cancels any pending IvkChangeState invoke on this component before the shared in-game state
	/// is cleared.
	/// </summary>
	protected override void OnLeave(CommonDefines.Phase next_phase) {
		CancelInvoke("IvkChangeState");

		Clear();
    }

	/// <summary>
	/// A Close state in Saga mode reports a saga end with no grade and the stored saga score; the
	/// base handler still runs afterwards, so a Disconnected state still resets the application.
	/// </summary>
	protected override void OnNetEvent(object sender, NetworkStateEventArgs arg) {
		switch(arg.NetState) {
			case NetworkState.Close:
				if(Singleton<GlobalData>.Instance.game_mode == CommonDefines.GameMode.Saga) {
					MCGoliathManager.Instance.EventSagaEnd(CommonDefines.ScoreGrade.None,
														   Singleton<GlobalData>.Instance.saga_score,
														   true,true);
				}
				break;
		}

		base.OnNetEvent(sender, arg);
	}
#endregion

    /// <summary>
    /// Clears per-game state for the next phase: touch blocking, in-game manager data, arrows, user
    /// game info and in-game assets, each manager only if it currently exists.
    /// </summary>
    private void Clear() {
		CancelInvoke("IvkShowNetLoading");

		if(Singleton<PopupUI>.Instance_noneCreate != null) {
			Singleton<PopupUI>.Instance_noneCreate.StopTouchDefence(PopupUI.TOUCH_DEFENCE_TYPE.MANUAL);
		}

		if(VolatileMonoSingleton<InGameManager>.Instance_noneCreate != null) {
			VolatileMonoSingleton<InGameManager>.Instance_noneCreate.Clear();
		}

		if(VolatileMonoSingleton<ArrowManager>.Instance_noneCreate != null) {
			VolatileMonoSingleton<ArrowManager>.Instance_noneCreate.ClearArrows();
		}

		Singleton<UserManager>.Instance.ClearGameInfos();
		if(ResourceManager.Instance_noneCreate != null) {
			MonoSingleton<ResourceManager>.Instance.ClearIngameAssets();
		}
    }

    /// <summary>
    /// force_end sends the player straight to a phase chosen by game mode and then clears the user
    /// manager; otherwise the result goes back through RestorePhase. Example: a forced end in
    /// PvP_Bingo goes to PvPSelect without end analytics, while PvP_Match and PvP_ShootingRace send
    /// analytics first and reach the same phase.
    /// </summary>
    private void onPlayEnd(bool force_end) {
		if(force_end) {
			if(Singleton<GlobalData>.Instance.game_mode == CommonDefines.GameMode.Stage) {
                SendEndEventAnalytics();
				VolatileMonoSingleton<PhaseManager>.Instance_noneCreate.ChangePhase(CommonDefines.Phase.StageSelect, null);

			} else if(Singleton<GlobalData>.Instance.game_mode == CommonDefines.GameMode.Saga) {
                SendEndEventAnalytics();
				VolatileMonoSingleton<PhaseManager>.Instance_noneCreate.ChangePhase(CommonDefines.Phase.Saga, null);

			} else if(Singleton<GlobalData>.Instance.game_mode == CommonDefines.GameMode.PvP_Bingo) {
				VolatileMonoSingleton<PhaseManager>.Instance_noneCreate.ChangePhase(CommonDefines.Phase.PvPSelect, null);
			
			} else if(Singleton<GlobalData>.Instance.game_mode == CommonDefines.GameMode.PvP_Match) {
                SendEndEventAnalytics();
                VolatileMonoSingleton<PhaseManager>.Instance_noneCreate.ChangePhase(CommonDefines.Phase.PvPSelect, null);
			
			} else if(Singleton<GlobalData>.Instance.game_mode == CommonDefines.GameMode.PvP_ShootingRace) {
                SendEndEventAnalytics();
                VolatileMonoSingleton<PhaseManager>.Instance_noneCreate.ChangePhase(CommonDefines.Phase.PvPSelect, null);
			
			} else {
				// Any game mode not listed above falls back to the main menu.
				VolatileMonoSingleton<PhaseManager>.Instance_noneCreate.ChangePhase(CommonDefines.Phase.MainMenu, null);
			}

			Singleton<UserManager>.Instance.Clear();

		} else if(VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsPvPMode()) {
            SendEndEventAnalytics();
            var result_data = new System.Collections.Generic.KeyValuePair<Pack_MatchEnd, bool>(
                                                VolatileMonoSingleton<InGameManager>.Instance_noneCreate.GetMatchEnd(),
                                                VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsPlayerExit);
			
			VolatileMonoSingleton<PhaseManager>.Instance_noneCreate.RestorePhase(result_data);

		} else {
            // Non-PvP results send end analytics only for network play; the pair holds the game
            // result first and the game point second.
            if (VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsNetPlay()) {
                SendEndEventAnalytics();
            }

			var result_data = new System.Collections.Generic.KeyValuePair<int, int>(
				                VolatileMonoSingleton<InGameManager>.Instance_noneCreate.GetGameResult(),
                                VolatileMonoSingleton<InGameManager>.Instance_noneCreate.GetGamePoint());

			VolatileMonoSingleton<PhaseManager>.Instance_noneCreate.RestorePhase(result_data);
		}
	}

    /// <summary>
    /// Builds one analytics event per game end: the mode picks category, table id, label and point,
    /// and the action string comes from category and table id. Returns without sending when no
    /// in-game manager exists; modes without a case send the User category with table id 0, an
    /// empty label and 0 points.
    /// </summary>
    private void SendEndEventAnalytics() {
        if (VolatileMonoSingleton<InGameManager>.Instance_noneCreate == null) {
            return;
        }

        int point = 0;

        AnalyticsDefine.Category category = AnalyticsDefine.Category.User;
        int table_id = 0;
        string label = string.Empty;

        // The play type becomes AI only when another player exists and has an AILevel above zero;
        // otherwise it stays Player.
        var value = AnalyticsDefine.PlayTypeLabelValue.Player;
        Player other = Singleton<UserManager>.Instance.GetOtherPlayer(Singleton<UserManager>.Instance.LocalUser.playerData);
        if(other != null && other.AILevel > 0) {
            value = AnalyticsDefine.PlayTypeLabelValue.AI;
        }

        switch (Singleton<GlobalData>.Instance.game_mode) {
            case CommonDefines.GameMode.PvP_Match:
                {
                    category = AnalyticsDefine.Category.ClassicEnd;
                    table_id = VolatileMonoSingleton<InGameManager>.Instance_noneCreate.GetPvPTableID();
                    label = GetMatchLabelValue(category, value);
                    // Point is the last set index, plus one when any count has been recorded; for
                    // example last index 2 with a nonzero total count reports 3.
                    point = Singleton<UserManager>.Instance.LocalUser.playerData.GetLastSetIndex();
                    if(Singleton<UserManager>.Instance.LocalUser.playerData.GetTotalCount() > 0) {
                        ++point;
                    }
                }
                break;

            case CommonDefines.GameMode.PvP_ShootingRace:
                {
                    category = AnalyticsDefine.Category.RushEnd;
                    table_id = VolatileMonoSingleton<InGameManager>.Instance_noneCreate.GetPvPTableID();
                    label = GetMatchLabelValue(category, value);
                    point = Singleton<UserManager>.Instance.LocalUser.playerData.GetTotalScore();
                }
                break;

            case CommonDefines.GameMode.Saga:
                {
                    category = AnalyticsDefine.Category.ChallengeEnd;
                    table_id = Singleton<GlobalData>.Instance.selected_stage_index;
                    label = GetStageLabelValue(category);
                    point = VolatileMonoSingleton<InGameManager>.Instance_noneCreate.GetGamePoint();
                }
                break;

            case CommonDefines.GameMode.Stage:
                {
                    category = AnalyticsDefine.Category.TimeRaceEnd;
                    table_id = Singleton<GlobalData>.Instance.selected_stage_index;
                    label = GetStageLabelValue(category);
                    point = VolatileMonoSingleton<InGameManager>.Instance_noneCreate.GetGamePoint();
                }
                break;
        }

        string action = AnalyticsDefine.GetAcionValue(category, table_id);
        GoogleAnalytics.SendEvent(category.ToString(), action, label, point);
    }

    /// <summary>
    /// The label combines play type, outcome and an extended value. A missing match-end packet
    /// counts as lose with extended 0; HasWinner gives win only if the winner session is the local
    /// player, Draw gives draw, and any other end type keeps noplay. Extended is 1 only in extended
    /// mode.
    /// </summary>
    private string GetMatchLabelValue(AnalyticsDefine.Category category, AnalyticsDefine.PlayTypeLabelValue value) {
        int extended_value = 0;
        var result = AnalyticsDefine.WinLoseLabelValue.noplay;

        var result_data = VolatileMonoSingleton<InGameManager>.Instance_noneCreate.GetMatchEnd();
        if(result_data == null) {
            result = AnalyticsDefine.WinLoseLabelValue.lose;
        } else {
            switch (result_data.endType) {
                case CommonDefines.MatchEndType.HasWinner:
                    if (Singleton<UserManager>.Instance.IsLocalPlayer(result_data.winnerSessionID)) {
                        result = AnalyticsDefine.WinLoseLabelValue.win;
                    } else {
                        result = AnalyticsDefine.WinLoseLabelValue.lose;
                    }
                    break;

                case CommonDefines.MatchEndType.Draw:
                    result = AnalyticsDefine.WinLoseLabelValue.draw;
                    break;
            }

            if(VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsExtendedMode()) {
                extended_value = 1;
            }
        }

        return AnalyticsDefine.GetLabelValue(category, value, result, extended_value);
    }

    /// <summary>
    /// A game result of 0 counts as fail and any other value as success; the extended slot carries
    /// the continue count, and the play type is always Player.
    /// </summary>
    private string GetStageLabelValue(AnalyticsDefine.Category category) {
        var result = AnalyticsDefine.WinLoseLabelValue.noplay;

        if(VolatileMonoSingleton<InGameManager>.Instance_noneCreate.GetGameResult() == 0) {
            result = AnalyticsDefine.WinLoseLabelValue.fail;
        } else {
            result = AnalyticsDefine.WinLoseLabelValue.success;
        }

        int extended_value = MCGoliathManager.Instance.GetContinueCount();

        return AnalyticsDefine.GetLabelValue(category, 
                                             AnalyticsDefine.PlayTypeLabelValue.Player, 
                                             result, 
                                             extended_value);
    }

    #region network methods
    /// <summary>
    /// Equipment is refreshed only when the packet reports Success and the in-game manager exists.
    /// </summary>
    [ProtocolMethod(GS2CProtocol.EquipItemResult, eMethodSequence.Second)]
    protected void OnEquipResult(Pack_ErrCode packet) {
        if(packet.errCode != NetworkCommon.ErrCode.Success) {
            return;
        }

        if(VolatileMonoSingleton<InGameManager>.Instance_noneCreate == null) {
            return;
        }
		VolatileMonoSingleton<InGameManager>.Instance_noneCreate.UpdateEquipment(true);
    }

	[ProtocolMethod(GS2CProtocol.RecoverItemResult, eMethodSequence.Second)]
    protected void OnRecoverItemResult(Pack_ErroCodeInt32 packet) {
        if(VolatileMonoSingleton<InGameManager>.Instance_noneCreate == null) {
            return;
        }
		VolatileMonoSingleton<InGameManager>.Instance_noneCreate.UpdateEquipment(true);
    }

	[ProtocolMethod(GS2CProtocol.CompetitorEquipChanged, eMethodSequence.Second)]
    protected void OnCompetitorEquipChanged() {
        if(VolatileMonoSingleton<InGameManager>.Instance_noneCreate == null) {
            return;
        }
        VolatileMonoSingleton<InGameManager>.Instance_noneCreate.UpdateEquipment(false);
    }

	[ProtocolMethod(GS2CProtocol.UseItemResult, eMethodSequence.Second)]
	protected void OnUseItemResult(Pack_UseItem packet) {
		if(VolatileMonoSingleton<InGameManager>.Instance_noneCreate == null) {
            return;
        }

		if(packet.errCode == NetworkCommon.ErrCode.Success) {
			VolatileMonoSingleton<InGameManager>.Instance_noneCreate.UseGameItem(packet.tableID);
		}
	}

	/// <summary>
	/// Emoticons from the local player are ignored, so only other players' emoticons play, and only
	/// while the in-game UI exists.
	/// </summary>
	[RelayMethod(CommonDefines.RelayProtocol.OnNextShot, eMethodSequence.Second)]
	private void OnEmoticon(long id, int emoticon_value) {
        if(Singleton<UserManager>.Instance.IsLocalPlayer(id)) {
			return;
		}

        if(VolatileMonoSingleton<InGameUI>.Instance_noneCreate != null) {
			VolatileMonoSingleton<InGameUI>.Instance_noneCreate.PlayEmoticon(id, emoticon_value);
		}
	}

	[ProtocolMethod(GS2CProtocol.MatchPlayerLeave, eMethodSequence.Fourth)]
	private void OnPlayerLeave(Pack_Int64 data) {
		if(data.bigInt == Singleton<UserManager>.Instance.LocalUser.ID) {
			var pause = Singleton<PopupUI>.Instance_noneCreate.GetPanel<PanelPopupPause>("PanelPopupPause");
			if(pause.IsIn) {
				VolatileMonoSingleton<InGameManager>.Instance_noneCreate.ExitInGame(true);
			} else if(VolatileMonoSingleton<InGameManager>.Instance_noneCreate.GetMatchEnd() == null) {
				ResetApplication();
			}
		}
	}
    #endregion
}
