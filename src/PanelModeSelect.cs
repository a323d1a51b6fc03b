/*
 * Runs the main mode-selection screen. On awake it wires the mode buttons and menu buttons to two
 * click handlers, then requests the rank record and, when needed, stamina. Each entry refreshes
 * the profile bar, switches between online and offline buttons, and updates the ranking countdown
 * and saga progress. It may also open the free roulette or the Facebook gift popup. While the
 * panel is shown, the EndinTimer coroutine runs every frame to tick the countdown, poll stamina
 * and refresh the free-chip badge, and OnOut stops it. The timer reads m_date and tsCollectIn,
 * which SetMDate and SetFreeChipBtn write. Network handlers refresh the same widgets.
 */
using UnityEngine;
using System;
using System.Collections;
using NetworkCommon;
using TableHeader;
using static CommonDefines;
using I2.Loc;
using MIMEDOR.Client.Lobby.UI;

public class PanelModeSelect : UIPopupPanelAttach
{
	[SerializeField]
	GameObject btnRanking = null;
	[SerializeField]
	UILabel labelRankingResetTime = null;
	[SerializeField]
	GameObject btnFreeChip = null;
	[SerializeField]
	GameObject objFreeChip = null;
	[SerializeField]
	GameObject btnMiniGame = null;
	[SerializeField]
	GameObject btnFaceBook = null;
	[SerializeField]
	GameObject btnFaceBookOff = null;
	[SerializeField]
	GameObject btnNews = null;
	[SerializeField]
	UILabel labelChallengeProgress = null;
	[SerializeField]
	UISprite sprChallengeProgress = null;
	[SerializeField]
	GameObject objRushOn = null;
	[SerializeField]
	GameObject objRushOff = null;
	[SerializeField]
	GameObject objTimeraceOn = null;
	[SerializeField]
	GameObject objTimeraceOff = null;
	[SerializeField]
	UIObjectConstraintCtrler scriptConstraintLevel = null;
	[SerializeField]
	UIObjectConstraintCtrler scriptConstraintOffline = null;
	[SerializeField]
	UIObjectHotdealShopItem scriptHotdeal = null;

	[SerializeField]
	GameObject objUnlockRush = null;
	[SerializeField]
	GameObject objUnlockTimerace = null;

	/// <summary>
	/// Collection time, compared against server ticks; it starts at zero, so the timer's first
	/// frame sees a negative interval and calls SetFreeChipBtn to load the real value.
	/// </summary>
	TimeSpan tsCollectIn = TimeSpan.Zero;
	/// <summary>
	/// End of the ranking period. While it is still default, EndinTimer skips the countdown
	/// entirely.
	/// </summary>
	DateTime m_date = default(DateTime);

	[SerializeField]
	GameObject btnOffline = null;

	/// <summary>
	/// Static, so the flag outlives this panel instance; PlayMCUtilNewsfeed sets it once and never
	/// clears it.
	/// </summary>
	static bool _isNewfeed = false;

	/// <summary>
	/// Pairs a play rule with its button so OnClickMode can find the rule by comparing the clicked
	/// object.
	/// </summary>
	[System.Serializable]
	class ModeData
	{
		public CommonDefines.PlayRules type;
		public GameObject objBtn;
	};
	[SerializeField]
	ModeData[] modeData;

	protected override void OnAwake()
	{
		base.OnAwake();

		// Every mode button shares OnClickMode, which tells them apart by reference rather than by
		// listener.
		for (int i = 0, size = modeData.Length; i < size; ++i)
		{
			UIEventListener.Get(modeData[i].objBtn).onClick = OnClickMode;
		}

		UIEventListener.Get(btnRanking).onClick = OnClickBtn;
		UIEventListener.Get(btnFreeChip).onClick = OnClickBtn;
		UIEventListener.Get(btnMiniGame).onClick = OnClickBtn;
		UIEventListener.Get(btnFaceBook).onClick = OnClickBtn;
		UIEventListener.Get(btnNews).onClick = OnClickBtn;
		UIEventListener.Get(btnOffline).onClick = OnClickBtn;

		Singleton<RankingManager>.Instance.SetRankProperty(false);

		GetAttachedScript<UIObjectProfile>("ItemBarMain").SetVisualSet(UIObjectProfile.VisualSet.DefaultSet);
		GetAttachedScript<UIObjectMenu>("ItemBarBottom").SetActType(UIObjectMenu.ActType.MainMenu);

		Singleton<GameObjectNetworkFrame>.Instance.RequestMyRankRecord();
		if (Singleton<UserManager>.Instance.LocalUser.playerData.NeedStaminaUpdate() == true)
			Singleton<GameObjectNetworkFrame>.Instance.RequestStamina();

		// The level constraint is only armed online; offline, OnIn never runs ExecuteConstraint
		// either.
		if (VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsNetPlay() == true)
		{
			scriptConstraintLevel.Activate(Singleton<TutorialManager>.Instance.IsInitTutorialLevel);
		}

		// 소셜 소켓 끊어두기.
		MCGoliathManager.Instance.DelaySagaDisConnected();
	}

	/// <summary>
	/// Escape does not close the panel; it asks to quit the application with an OK/Cancel prompt.
	/// </summary>
	protected override void OnEventEscape()
	{
		BasePhase.PopupQuit (CommonDefines.MessageType.OKCANCEL, LocalizationManager.GetTermTranslation("MessageBox_ExitTitle"), LocalizationManager.GetTermTranslation("MessageBox_Exit"));
	}

	protected override void OnIn(bool isFirstCall)
	{
		base.OnIn(isFirstCall);

		GetAttachedScript<UIObjectProfile>("ItemBarMain").SetData(Singleton<UserManager>.Instance.LocalUser);	
		GetAttachedScript<UIObjectMenu>("ItemBarBottom").SetGiftboxBadge();	

		if (VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsNetPlay() == true)
		{
			SetButtonEnabled(true);

			btnOffline.SetActive(false);

			scriptConstraintLevel.ExecuteConstraint(Singleton<UserManager>.Instance.LocalUser.playerData.Level);
		}
		else
		{
			SetButtonEnabled(false);

			btnOffline.SetActive(true);
		}
	
		// Fills the ranking label immediately from the rank property, before the timer's first
		// frame runs.
		UpdateChallengeRecord();

		//Hot Deal Shop
		scriptHotdeal.Activate();

		// 무료 미니게임 : 로그인 후 첫 진입에만
		bool is_show_roulette = ShowFreeRoulette();

		// 페이스북 : 외부 강제 연동 유도
		CheckFacebookLogin(is_show_roulette);

		// SetMDate must run before the coroutine starts, or the timer would treat m_date as unset
		// and skip the countdown until a rank packet arrives.
		SetSagaProgress();
		SetMDate();
		// Started by name so that StopCoroutine("EndinTimer") in OnOut can stop it; the two
		// strings must match.
		StartCoroutine("EndinTimer");
		// Deferred one second; PlayMCUtilNewsfeed does nothing if the panel has gone inactive by
		// then.
		Invoke("PlayMCUtilNewsfeed", 1.0f);
	}

	/// <summary>
	/// The flag only reaches the profile bar; the on/off mode art follows GlobalData.EnableMode in
	/// both online and offline use.
	/// </summary>
	void SetButtonEnabled(bool enabled)
	{
		GetAttachedScript<UIObjectProfile>("ItemBarMain").SetNetMode(enabled);

		objRushOn.SetActive(Singleton<GlobalData>.Instance.EnableMode(CommonDefines.PlayRules.ShootingRace));
		objRushOff.SetActive(!Singleton<GlobalData>.Instance.EnableMode(CommonDefines.PlayRules.ShootingRace));
		objUnlockRush.SetActive(false);
		// The unlock badge shows for an enabled mode until its PlayerPrefs key holds a value; a
		// missing key reads as an empty string.
		if(Singleton<GlobalData>.Instance.EnableMode(CommonDefines.PlayRules.ShootingRace))
		{
			if(string.IsNullOrEmpty(PlayerPrefs.GetString("unlock_rush")))
				objUnlockRush.SetActive(true);
		}

		objTimeraceOn.SetActive(Singleton<GlobalData>.Instance.EnableMode(CommonDefines.PlayRules.Stage));
		objTimeraceOff.SetActive(!Singleton<GlobalData>.Instance.EnableMode(CommonDefines.PlayRules.Stage));
		objUnlockTimerace.SetActive(false);
		if(Singleton<GlobalData>.Instance.EnableMode(CommonDefines.PlayRules.Stage))
		{
			if(string.IsNullOrEmpty(PlayerPrefs.GetString("unlock_timerace")))
				objUnlockTimerace.SetActive(true);
		}
	}

	void SetFreeChipBtn()
	{
		// Server DateTime ticks are wrapped in a TimeSpan so they compare directly with the
		// collection TimeSpan. For example, with a collection at tick 1000 and a server time at
		// tick 1200, the badge turns on.
		TimeSpan serverTime = new TimeSpan(Singleton<GlobalData>.Instance.GetServerTime().Ticks);
		tsCollectIn = Singleton<GameObjectNetworkFrame>.Instance_noneCreate.GetCollectionIn();

		if (serverTime >= tsCollectIn)
		{
			objFreeChip.SetActive(true);
		}
		else
		{
			objFreeChip.SetActive(false);
		}
	}

	/// <summary>
	/// Online, it refreshes the profile and gift badge; in both modes it refreshes saga progress
	/// and the ranking label.
	/// </summary>
	protected override void OnFocus()
	{
		base.OnFocus();

		if (VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsNetPlay() == true)
		{
			GetAttachedScript<UIObjectProfile>("ItemBarMain").SetData(Singleton<UserManager>.Instance.LocalUser);	
			GetAttachedScript<UIObjectMenu>("ItemBarBottom").SetGiftboxBadge();	
		}
	
		SetSagaProgress();
		UpdateChallengeRecord();
	}

	protected override void OnOut()
	{
		base.OnOut();

		// Clears the profile only online, mirroring the online-only SetData calls.
		if (VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsNetPlay() == true)
		{
			GetAttachedScript<UIObjectProfile>("ItemBarMain").Clear();
		}
			
		StopCoroutine("EndinTimer");
	}

	void PlayMCUtilNewsfeed()
	{
		if (_activeSelf == false ) return;
		
		if (_isNewfeed == false) {
			_isNewfeed = true;
		}
	}

	void SetMDate()
	{
		// Falls back to a fresh RankProperty so endDateTicks can be read without a null check.
		RankProperty prop = Singleton<RankingManager>.Instance.GetRankProperty(TableHeader.Enum_RankingType.WinningChipsMyLeague);
		if (prop == null)
			prop = new RankProperty();

		m_date = new DateTime(prop.endDateTicks);
	}

	/// <summary>
	/// Yields null, so one pass runs per frame for as long as the coroutine is alive.
	/// </summary>
	IEnumerator EndinTimer()
	{
		while(true)
		{
			if(m_date != default(DateTime))
			{
				// Once the end date has passed, this call repeats every frame until SetMDate loads
				// a newer date, for example from OnRankProperties.
				if(m_date.Ticks - Singleton<GlobalData>.Instance.GetServerTime().Ticks < 0)
				{
					Singleton<RankingManager>.Instance.SetRankProperty(false);
				}
				labelRankingResetTime.text = Singleton<GlobalData>.Instance.GetEndinTime(new TimeSpan(m_date.Ticks - Singleton<GlobalData>.Instance.GetServerTime().Ticks));
			}

			if (Singleton<UserManager>.Instance_noneCreate.LocalUser.playerData.NeedStaminaUpdate() == true)
				Singleton<GameObjectNetworkFrame>.Instance.RequestStamina();

			// A negative value means the collection time is reached; SetFreeChipBtn then reloads
			// tsCollectIn and the badge state.
			TimeSpan interval = new TimeSpan(tsCollectIn.Ticks - Singleton<GlobalData>.Instance.GetServerTime().Ticks);
			if (interval.TotalSeconds < 0)
				SetFreeChipBtn();

			yield return null;
		}
	}

	void UpdateRatePopup()
	{
		// The key acts as a run-once marker: after the first call writes it, later calls return
		// early.
		if(PlayerPrefs.HasKey("UpdateRatePopup") == true)
			return;

		PlayerPrefs.SetInt("UpdateRatePopup", 1);
	}

	void UpdateChallengeRecord()
	{
		RankProperty prop = Singleton<RankingManager>.Instance.GetRankProperty(TableHeader.Enum_RankingType.WinningChipsMyLeague);
		if (prop == null)
			prop = new RankProperty();
		
		// Computes the remaining time straight from the rank property instead of from m_date, so
		// it works even before SetMDate has run.
		System.TimeSpan ts = new TimeSpan (prop.endDateTicks - Singleton<GlobalData>.Instance.GetServerTime().Ticks);
		labelRankingResetTime.text = Singleton<GlobalData>.Instance.GetEndinTime (ts);
	}

	/// <summary>
	/// Static, so it needs no panel instance. It clears the stage and PvP selections before
	/// switching phase.
	/// </summary>
	public static void SetModeSelect(CommonDefines.PlayRules type)
	{
		Singleton<GlobalData>.Instance.selected_stage_index = 0;
		Singleton<GlobalData>.Instance.selected_pvp_id = 0;

		switch (type)
		{
		// All three PvP rules enter PvPSelect and differ only in the game_mode they store.
		case CommonDefines.PlayRules.MatchPoints:
			Singleton<GlobalData>.Instance.game_mode = GameMode.PvP_Match;
			VolatileMonoSingleton<PhaseManager>.Instance_noneCreate.ChangePhase(Phase.PvPSelect);
			break;
		case CommonDefines.PlayRules.Bingo:
			Singleton<GlobalData>.Instance.game_mode = GameMode.PvP_Bingo;
			VolatileMonoSingleton<PhaseManager>.Instance_noneCreate.ChangePhase(Phase.PvPSelect);
			break;
		case CommonDefines.PlayRules.ShootingRace:
			Singleton<GlobalData>.Instance.game_mode = GameMode.PvP_ShootingRace;
			VolatileMonoSingleton<PhaseManager>.Instance_noneCreate.ChangePhase(Phase.PvPSelect);
			break;
		case CommonDefines.PlayRules.Stage:
			Singleton<GlobalData>.Instance.game_mode = GameMode.Stage;
			VolatileMonoSingleton<PhaseManager>.Instance_noneCreate.ChangePhase(Phase.StageSelect);
			break;
		// Saga changes phase without writing game_mode, so the previous value stays in place.
		case CommonDefines.PlayRules.Saga:
			VolatileMonoSingleton<PhaseManager>.Instance_noneCreate.ChangePhase(Phase.Saga);
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// The loop breaks only after entering a mode. For a locked mode it keeps scanning, so two
	/// entries sharing one button would each act.
	/// </summary>
	void OnClickMode(GameObject obj)
	{
		for (int i = 0, size = modeData.Length; i < size; ++i)
		{
			if (modeData[i].objBtn == obj)
			{
				MonoSingleton<SoundManager>.Instance.PlayBtnSE(obj);
				if(Singleton<GlobalData>.Instance.EnableMode(modeData[i].type) == true)
				{
					SetModeSelect(modeData[i].type);
					break;
				}
				else
				{
					PanelPopupSagaLock scriptPopup = Singleton<PopupUI>.Instance.GetPanel<PanelPopupSagaLock>("PanelPopupSagaLock");
					// The lock popup is given the level that unlocks this mode.
					scriptPopup.SetData(Singleton<GlobalData>.Instance.ModeUnlockLevel(modeData[i].type));
					UIPopupPanelManager.PlayPopup( scriptPopup );
				}
			}
		}
	}

	void OnClickBtn(GameObject obj)
	{
		// Defaults to the button sound; only the free-chip branch swaps it. It is played after the
		// branch for every click, matched or not.
		AttachedSoundData soundData = AttachedSoundData.UI_BUTTON;
		
		if (obj == btnRanking)
		{
			// Opens the ranking popup only when this version supports ranking; otherwise it shows
			// the new-version popup for the league ranking.
			if(Singleton<GlobalData>.Instance.IsAvailableRankInThisVersion)
			{
				PanelPopupRankingChip scriptPopup = Singleton<PopupUI>.Instance.GetPanel<PanelPopupRankingChip>("PanelPopupRankingChip");
				UIPopupPanelManager.PlayPopup( scriptPopup );
			}
			else
			{
				PanelPopupNewVersion scriptPopup = Singleton<PopupUI>.Instance.GetPanel<PanelPopupNewVersion>("PanelPopupNewVersion");
				scriptPopup.SetData(Enum_RankingType.WinningChipsMyLeague); 
				UIPopupPanelManager.PlayPopup( scriptPopup );
			}
		}
		else if (obj == btnFreeChip)
		{
			soundData = AttachedSoundData.UI_POPUP;

			PanelPopupRewardCenter scriptPopup = Singleton<PopupUI>.Instance.GetPanel<PanelPopupRewardCenter>("PanelPopupRewardCenter");
			UIPopupPanelManager.PlayPopup( scriptPopup );
		}
		else if (obj == btnMiniGame)
		{
			ShowMinigameRoulette();
		}
		else if (obj == btnFaceBook)
		{
			Singleton<FacebookInterface>.Instance.Login(null);
		}
		else if (obj == btnNews)
		{
		}
		else if (obj == btnOffline)
		{
			BasePhase.ResetApplication();
		}

		MonoSingleton<SoundManager>.Instance.PlaySE(soundData);
	}

	void CheckFacebookLogin(bool is_show_roulette)
	{
		// 로그아웃 체크
		if (VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsNetPlay() == false) return;

		if (string.IsNullOrEmpty(Singleton<UserManager>.Instance.LocalUser.playerData.FBUserID))
		{
			btnFaceBook.SetActive(true);
			btnFaceBookOff.SetActive(false);

			// 페이스북 요청(로그인 후 첫 진입)
			if (!is_show_roulette)
			{
				string timestamp = PlayerPrefs.GetString("faceboook_login_popup");
				// With no stored timestamp, 0 is used, so the elapsed span equals the whole server
				// time and exceeds any configured gap.
				if (string.IsNullOrEmpty(timestamp)) timestamp = "0";
				long now = long.Parse(timestamp);							
				System.TimeSpan ts = new System.TimeSpan(Singleton<GlobalData>.Instance.GetServerTime().Ticks - now);

				TableHeader.TableHeader_CommonConfig cc = TableManager.GetData<TableHeader.TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "FaceBookGiftTime");
				
				if (Singleton<TutorialManager>.Instance.IsInTutorial(TutorialManager.Type.Init) == false)
				{
					// The minimum gap comes from the "FaceBookGiftTime" CommonConfig row's Value1,
					// parsed by StringToTimeSpan.
					if (ts.Ticks > StaticUtil.StringToTimeSpan(cc.Value1).Ticks)
					{
						PanelPopupFacebookGift gift	= Singleton<PopupUI>.Instance.GetPanel<PanelPopupFacebookGift>("PanelPopupFacebookGift");
						UIPopupPanelManager.PlayPopup( gift );
					}
				}
			}
		}
		else
		{
			btnFaceBook.SetActive(false);
			btnFaceBookOff.SetActive(true);
		}
	}

	/// <summary>
	/// Returns true only when it opened the roulette. It bails out offline, during the init
	/// tutorial, or once show_free_roulette is set.
	/// </summary>
	bool ShowFreeRoulette()
	{
		if (VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsNetPlay() == false) return false;
		if (Singleton<TutorialManager>.Instance.IsInTutorial(TutorialManager.Type.Init)) return false;
		if (Singleton<GlobalData>.Instance.show_free_roulette == true) return false;

		var enumerable = Singleton<TableDataManager>.Instance.GetEnumerable<int, TableHeader.TableHeader_RewardCenter>();
		if (enumerable != null)
		{
			foreach (var iter in enumerable)
			{
				TableHeader.TableHeader_RewardCenter rc = (TableHeader.TableHeader_RewardCenter)iter.Value;
				if (rc.CenterType == Enum_Periodic_RewardType.FreeRouletteItem)
				{
					foreach(PeriodRewardItem iter2 in Singleton<GameObjectNetworkFrame>.Instance.GetPeriodRewards)
					{
							if (iter2.TableID == rc.ID)
							{
								// A roulette reward is ready at LastUpdatedTime plus the row's
								// PeriodTime. For example, last updated at T with a one-day period
								// means it is ready from T+1 day.
								long target_ticks = iter2.LastUpdatedTime.Ticks + StaticUtil.StringToTimeSpan(rc.PeriodTime).Ticks;

								if (Singleton<GlobalData>.Instance.GetServerTime().Ticks >= target_ticks)
								{
									ShowMinigameRoulette();
									return true;
								}
							}
					}
				}
			}
		}
		
		return false;
	}

	#region Network

	/// <summary>
	/// Player-data packet: refreshes the profile bar and re-runs the level constraint with the new
	/// level.
	/// </summary>
	[NetworkCommon.ProtocolMethod((Nettention.Proud.RmiID)1301, NetworkCommon.eMethodSequence.Third)]
	void OnLocalPlayerData()
	{
		GetAttachedScript<UIObjectProfile>("ItemBarMain").SetData(Singleton<UserManager>.Instance.LocalUser);	
		
		scriptConstraintLevel.ExecuteConstraint(Singleton<UserManager>.Instance.LocalUser.playerData.Level);
	}

	[NetworkCommon.ProtocolMethod((Nettention.Proud.RmiID)2500, NetworkCommon.eMethodSequence.Third)]
	void OnRankProperties(Pack_RankProperty packet)
	{
		// The touch defence is lifted before the error check, so input unblocks even when the
		// request failed.
		Singleton<PopupUI>.Instance.StopTouchDefence(PopupUI.TOUCH_DEFENCE_TYPE.PACKET);
		
		if (packet.errCode == ErrCode.Success)
		{
			// On success, both the label and m_date are reloaded, so the running timer counts
			// toward the new end date.
			UpdateChallengeRecord();
			SetMDate();
		}
	}

	void ShowMinigameRoulette()
	{
		PanelMinigameRoulette roulette = Singleton<PopupUI>.Instance.GetPanel<PanelMinigameRoulette>("PanelMinigameRoulette");
		UIPopupPanelManager.PlayPopup(roulette);
		// Setting the flag makes ShowFreeRoulette return false on later entries; opening it via
		// btnMiniGame sets it too.
		Singleton<GlobalData>.Instance.show_free_roulette = true;
	}


	/// <summary>
	/// With local saga data, counts positive entries in its comma list. For example, "3,0,1" gives
	/// "2/3" and a fill of about 0.67. Without local data, it shows 0 out of the ChallengeSagaData
	/// row count. If that table is null, both widgets are left unchanged.
	/// </summary>
	void SetSagaProgress()
	{
		JSONSaga jsonSaga = Singleton<GlobalData>.Instance.GetSagaDataInLocal();
		if (jsonSaga != null)
		{
			string[] split = jsonSaga.sagadata.Split(new char[]{','});
			int count = 0;
			for (int i = 0, size = split.Length; i < size; ++i)
			{
				int reward = int.Parse(split[i]);
				if (reward > 0) count++;
			}
			
			labelChallengeProgress.text = string.Format("{0}/{1}", count, split.Length);
			sprChallengeProgress.fillAmount = (float)count / split.Length;
		}
		else
		{
			var enumerable = Singleton<TableDataManager>.Instance.GetEnumerable<int, TableHeader.TableHeader_ChallengeSagaData>();
			if (enumerable != null)
			{
				var enumerator = enumerable.GetEnumerator();
				int count = 0;
				while (enumerator.MoveNext())
				{
					count++;
				}
				
				labelChallengeProgress.text = string.Format("0/{0}", count);
				sprChallengeProgress.fillAmount = 0;
			}
		}
	}

	/// <summary>
	/// Gift packet: only the gift-box badge is refreshed.
	/// </summary>
	[NetworkCommon.ProtocolMethod((Nettention.Proud.RmiID)1501, NetworkCommon.eMethodSequence.Second)]
	void OnRewardGiftInfos(Pack_Gift packet)
	{
		GetAttachedScript<UIObjectMenu>("ItemBarBottom").SetGiftboxBadge();
	}

	#endregion
}
