/*
 * Runs a lobby roulette popup with two wheels: a free wheel shown when a periodic free-roulette
 * reward is due, and a premium (gold) wheel otherwise. Opening the panel picks the wheel, fills
 * its pieces from the roulette table, lowers the background music and subscribes to in-app consume
 * events; closing stops the coroutines, restores the volume and unsubscribes. Spin clicks go to
 * the server, and the server callbacks (period reward, purchase, consume) end in a roulette
 * request. Its result marks the reward piece and starts the spin animation. Coroutines poll
 * animations each frame to re-lay pieces while the wheel turns and to drive the result and collect
 * states, and is_free_spin records which wheel the next roulette result belongs to.
 */
using UnityEngine;
using System.Collections;
using MIMEDOR.Client.Lobby.UI;

public class PanelMinigameRoulette : UIPopupPanelAttach
{
	[SerializeField] private GameObject objFree = null;
	[SerializeField] private GameObject objGold = null;

	[SerializeField] private GameObject btnFreeSpin = null;
	[SerializeField] private GameObject objBtnSpinDisabled = null;
	[SerializeField] private GameObject objFreeRoulette = null;
	[SerializeField] private UIObjectRoulettePiece freeRoulettePiece = null;
	[SerializeField] private GameObject objFreeArrow = null;

	[SerializeField] private Animation animFreeIntro = null;
	[SerializeField] private Animation animFreeSpin = null;
	[SerializeField] private Animation animFreeSpinBoard = null;
	[SerializeField] private Animation animReverseGold = null;

	[SerializeField] private GameObject btnGoldSpin = null;
	[SerializeField] private GameObject objBtnGoldSpinDisabled = null;
	[SerializeField] private GameObject objGoldRoulette = null;
	[SerializeField] private UIObjectRoulettePiece goldRoulettePiece = null;
	[SerializeField] private GameObject objGoldArrow = null;

	[SerializeField] private Animation animGoldIntro = null;
	[SerializeField] private Animation animGoldSpin = null;
	[SerializeField] private Animation animGoldSpinBoard = null;
	[SerializeField] private UILabel labelGoldPrice = null;

	[SerializeField] private GameObject btnFreeInfo = null;
	[SerializeField] private GameObject btnGoldInfo = null;

	[SerializeField] private GameObject btnFreeCollect = null;
	[SerializeField] private GameObject btnGoldCollect = null;

	[SerializeField] private Animation animFreeCollect = null;
	[SerializeField] private Animation animGoldCollect = null;

	[SerializeField] private UIObjectRouletteReward scriptFreeReward = null;
	[SerializeField] private UIObjectRouletteReward scriptGoldReward = null;

	[SerializeField] private GameObject btnExit = null;

	/// <summary>
	/// Set true only in OnPeriodRewardResult and reset to false in OnIn and on a gold spin click.
	/// OnResultRoulette reads it to decide which wheel gets the result.
	/// </summary>
	bool is_free_spin;
	/// <summary>
	/// Store table ID of the premium roulette, filled by SetStoreID. It feeds the price label and
	/// the IAP purchase, and it filters purchase results.
	/// </summary>
	int store_id;
	AudioClip rouletteBgm;

	/// <summary>
	/// Index 0 is played when a wheel is ready to spin, 1 when a spin starts and 2 when the spin
	/// ends.
	/// </summary>
	string[] ANI_NAME =
	{
		"RouletteFrameDefault",
		"RouletteFrameSpin",
		"RouletteFrameResult",
	};

	/// <summary>
	/// The two board rotation clips are alternated per wheel by b_free_half and b_gold_half.
	/// </summary>
	string[] ANI_NAME_BOARD =
	{
		"RouletteRotationStart1",
		"RouletteRotationStart6",
	};

	string ANI_COLLECT_NAME = "RouletteItemCollect";

	/// <summary>
	/// Flipped on every spin, so the first spin plays board clip 0 and sets true, and the next
	/// plays clip 1 and resets to false.
	/// </summary>
	bool b_free_half = false;
	bool b_gold_half = false;

	/// <summary>
	/// RewardCenter ID of the due free-roulette reward found in OnIn and sent with
	/// RequestRecvPeriodReward. If nothing is due it keeps its old value, but the free wheel is
	/// hidden then.
	/// </summary>
	int free_store_id;

	/// <summary>
	/// All seven buttons share OnClickBtn, which branches on which object was clicked.
	/// </summary>
	protected override void OnAwake()
	{
		base.OnAwake();

		UIEventListener.Get(btnFreeSpin).onClick = OnClickBtn; 
		UIEventListener.Get(btnGoldSpin).onClick = OnClickBtn;
		UIEventListener.Get(btnFreeInfo).onClick = OnClickBtn;
		UIEventListener.Get(btnGoldInfo).onClick = OnClickBtn;
		UIEventListener.Get(btnFreeCollect).onClick = OnClickBtn;
		UIEventListener.Get(btnGoldCollect).onClick = OnClickBtn;
		UIEventListener.Get(btnExit).onClick = OnClickBtn;

		GetAttachedScript<UIObjectProfile>("ItemBarMain").SetVisualSet(UIObjectProfile.VisualSet.TicketSet);
	}

	/// <summary>
	/// Refreshes the item bar, decides whether a free spin is due, then shows exactly one wheel in
	/// its ready state and starts the stamina timer loop.
	/// </summary>
	protected override void OnIn(bool isFirstCall)
	{
		base.OnIn(isFirstCall);

		UIObjectProfile pifile = GetAttachedScript<UIObjectProfile>("ItemBarMain");
		pifile.SetData(Singleton<UserManager>.Instance.LocalUser);

		bool isfreeop = false;

		// A free spin is due when server time has reached the reward's last update plus its
		// period; e.g. last updated at 10:00 with a one-hour period means due from 11:00 on.
		var table_list = Singleton<TableHeader.TableDataManager>.Instance.GetEnumerable<int, TableHeader.TableHeader_RewardCenter>();
		if (table_list != null)
		{
			var enumerator = table_list.GetEnumerator();
			while (enumerator.MoveNext())
			{
				var temp_table = enumerator.Current.Value;
				if (temp_table.CenterType == TableHeader.Enum_Periodic_RewardType.FreeRouletteItem)
				{
					var periodic_rewards = Singleton<GameObjectNetworkFrame>.Instance.GetPeriodRewards;
					var reward_enum = periodic_rewards.GetEnumerator();
					while (reward_enum.MoveNext())
					{
						var reward = reward_enum.Current;
						if (reward.TableID == temp_table.ID)
						{
							// Computed in ticks so the sum compares directly with the server
							// time's ticks.
							var reward_time = reward.LastUpdatedTime.Ticks + NetworkCommon.StaticUtil.StringToTimeSpan(temp_table.PeriodTime).Ticks;
							if (Singleton<GlobalData>.Instance.GetServerTime().Ticks >= reward_time)
							{
								// If several entries are due, the last one enumerated wins.
								free_store_id = temp_table.ID;
								isfreeop = true;
							}
						}
					}
				}
			}
		}


		// Must run before SetGoldPiece, which reads store_id to look up the price.
		SetStoreID();

        // Only one of the free and gold roots is active at a time.
        if(isfreeop)
        {
            objFree.SetActive(true);
            objGold.SetActive(false);
            
            btnFreeSpin.SetActive(true);
            objBtnSpinDisabled.SetActive(false);
            animFreeSpin.Play(ANI_NAME[0]);
            
            SetFreePiece();
        }
        else
        {
            objFree.SetActive(false);
            objGold.SetActive(true);
            
            animGoldSpin.Play(ANI_NAME[0]);
            
            btnGoldSpin.SetActive(true);
            objBtnGoldSpinDisabled.SetActive(false);
            
            SetGoldPiece();
        }

		is_free_spin = false;

		// 배경음 조정
		SetRouletteBgm(false);

		// Paired with the removal in OnOut; without it the handler would outlive the panel or be
		// added once per open.
		InAppManager.OnConsumeCompleteEvent += OnInAppConsume;

		// Started by name so OnOut's StopCoroutine("EndinTimer") can stop this loop.
		StartCoroutine("EndinTimer");
	}

	/// <summary>
	/// Lays out the pieces at the wheel's current z angle, then assigns items from every
	/// FreeRoulette row of the roulette table.
	/// </summary>
	void SetFreePiece()
	{
		freeRoulettePiece.SetPieces(objFreeRoulette.transform.localEulerAngles.z);

        var enumerable = Singleton<TableHeader.TableDataManager>.Instance.GetEnumerable<int, TableHeader.TableHeader_Roulette>();
        if (enumerable != null)
        {
            var enumerator = enumerable.GetEnumerator();

            while (enumerator.MoveNext())
            {
                var _data = enumerator.Current.Value;
                if (_data.RouletteType == TableHeader.Enum_RouletteType.FreeRoulette)
                {
                    freeRoulettePiece.SetPieceItems(_data, objFreeRoulette.transform.localEulerAngles.z);
                }
            }
        }
	}

	void SetGoldPiece()
	{
		// The price shows Cash first, then Chip, then the IAP value. If none applies, the label
		// keeps its previous text.
		TableHeader.TableHeader_Store product = TableManager.GetData<TableHeader.TableHeader_Store>(TableManager.TableType.Store, store_id);
		if(product.Cash > 0)
		{
			labelGoldPrice.text = product.Cash.ToString();
		}
		else if(product.Chip > 0)
		{
			labelGoldPrice.text = product.Chip.ToString();
		}
		else if(NetworkCommon.StaticUtil.IsIAP(product.ID))
		{	
			labelGoldPrice.text = TableManager.GetIAPValue(product);
		}
		
		// Same layout as the free wheel, using PremiumRoulette rows.
		goldRoulettePiece.SetPieces(objGoldRoulette.transform.localEulerAngles.z);

		var table_list = Singleton<TableHeader.TableDataManager>.Instance.GetEnumerable<int, TableHeader.TableHeader_Roulette>();
		if (table_list != null)
		{
			var enumerator = table_list.GetEnumerator();
			while (enumerator.MoveNext())
			{
				var _data = enumerator.Current.Value;
				if (_data.RouletteType == TableHeader.Enum_RouletteType.PremiumRoulette)
				{
					goldRoulettePiece.SetPieceItems(_data, objGoldRoulette.transform.localEulerAngles.z);
				}
			}
		}
	}

	/// <summary>
	/// Undoes OnIn: stops the named coroutines, restores the music volume, clears both reward
	/// displays and unsubscribes from consume events.
	/// </summary>
	protected override void OnOut()
	{
		base.OnOut();

		StopCoroutine("FreeRouletteSpin");
		StopCoroutine("GoldRouletteSpin");
		StopCoroutine("ReverceGold");
		StopCoroutine("CollectGold");
		StopCoroutine("EndinTimer");

		SetRouletteBgm(true);

		// 아이템 보상 Clear
		scriptFreeReward.Clear();
		scriptGoldReward.Clear();

		InAppManager.OnConsumeCompleteEvent -= OnInAppConsume;
	}

	/// <summary>
	/// Escape only acts while exit is visible, so it is ignored during spins and transitions, which
	/// hide btnExit.
	/// </summary>
	protected override void OnEventEscape()
	{
		if (btnExit.activeInHierarchy)
		{
			OnClickBtn(btnExit);
		}
	}

	/// <summary>
	/// Caches the roulette clip on the first call. Volume is 0.6 while the roulette is open and 1
	/// on exit, and is only set when a BGM clip is loaded.
	/// </summary>
	void SetRouletteBgm(bool isExit)
	{
		if( rouletteBgm == null )
		{
			rouletteBgm = MonoSingleton<SoundManager>.Instance.GetAudioClip(AttachedSoundData.AMB_ROULETTE);
		}

		AudioSource source = MonoSingleton<SoundManager>.Instance.GetSourceBGM;
		if( source != null && source.clip != null )
		{
			source.volume = isExit == true ? 1f : 0.6f;
		}

		if(isExit == false)
		{
			MonoSingleton<SoundManager>.Instance.PlayEnvBGM(rouletteBgm);
		}
		else
		{
			MonoSingleton<SoundManager>.Instance.StopEnvBGM(rouletteBgm);
		}
	}	

	void BackToMainMenu()
	{
		Out();
	}

	void OnClickBtn(GameObject btn)
	{
		if (btn == btnFreeSpin)
		{
			// The free spin only claims the periodic reward; OnPeriodRewardResult then sets
			// is_free_spin and requests the actual roulette.
			Singleton<HapticManager>.Instance.Play(HapticManager.Type.Impact_medium);

			// 무료 룰렛 회전
			Singleton<GameObjectNetworkFrame>.Instance.RequestRecvPeriodReward(free_store_id);
		}
		else if (btn == btnGoldSpin)
		{
			// Reset so the result handler routes the coming result to the gold wheel.
			is_free_spin = false;

			Singleton<HapticManager>.Instance.Play(HapticManager.Type.Impact_medium);

			// 프리미엄 룰렛 회전
			var table_list = Singleton<TableHeader.TableDataManager>.Instance.GetEnumerable<int, TableHeader.TableHeader_Roulette>();
			if (table_list != null)
			{
				var enumerator = table_list.GetEnumerator();
				while (enumerator.MoveNext())
				{
					var _data = enumerator.Current.Value;
					if (_data.RouletteType == TableHeader.Enum_RouletteType.PremiumRoulette)
					{						
						// 보유한 아이템이 아직 남아있는 경우
						var item = Singleton<UserManager>.Instance.LocalUser.Items.Find( p => p.TableID == _data.NeedItemID );
						// A held item with durability left is spent through a direct roulette
						// request. Otherwise an IAP store product starts a purchase, whose consume
						// event later calls SetComplete. If neither holds, the click does nothing.
						if(item != null && item.DurablePoint > 0)
						{
							GoogleAnalytics.SendEvent(AnalyticsDefine.Category.User.ToString(),
														AnalyticsDefine.Action.PlayRoulette.ToString(),
														AnalyticsDefine.LabelValue.Gold.ToString());

							Singleton<GameObjectNetworkFrame>.Instance.ReqeustRoulette(TableHeader.Enum_RouletteType.PremiumRoulette);
							// Stops after the first premium row that was acted on, so only one
							// request is sent per click.
							break;
						}
						else if( NetworkCommon.StaticUtil.IsIAP(store_id) )
						{
							// Blocks touches while the store purchase flow is open.
							Singleton<PopupUI>.Instance.PlayTouchDefence(PopupUI.TOUCH_DEFENCE_TYPE.INAPP);

							TableHeader.TableHeader_Store product = TableManager.GetData<TableHeader.TableHeader_Store>(TableManager.TableType.Store, store_id);
							InAppManager.Instance.PurchaseItem(product.ProductID, string.Empty, "lobby");

							GoogleAnalytics.SendEventPurchase(product.ProductID, product.Amount);

							break;
						}				
					}
				}
			}
		}
		else if (btn == btnFreeInfo)
		{
			MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.UI_POPUP);

			// Both info buttons open the same popup; SetData(true) selects the free wheel and
			// false the gold one.
			var panel = Singleton<PopupUI>.Instance.GetPanel<PanelPopupRouletteInfo>("PanelPopupRouletteInfo");
			panel.SetData(true);
			UIPopupPanelManager.PlayPopup(panel);
		}
		else if (btn == btnGoldInfo)
		{
			MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.UI_POPUP);

			var panel = Singleton<PopupUI>.Instance.GetPanel<PanelPopupRouletteInfo>("PanelPopupRouletteInfo");
			panel.SetData(false);
			UIPopupPanelManager.PlayPopup(panel);
		}
		else if (btn == btnExit)
		{
			MonoSingleton<SoundManager>.Instance.PlayBtnSE(btn);			
			Out();
		}
		else if (btn == btnFreeCollect)
		{
			MonoSingleton<SoundManager>.Instance.PlayClip(AttachedSoundData.UI_RECEIVE);
			ClickFreeCollect();
		}
		else if (btn == btnGoldCollect)
		{
			MonoSingleton<SoundManager>.Instance.PlayClip(AttachedSoundData.UI_RECEIVE);
			ClickGoldCollect();
		}
	}

	// 골드 구매 버튼을 위한 아이템 정보
	void SetStoreID()
	{
		var table_list = Singleton<TableHeader.TableDataManager>.Instance.GetEnumerable<int, TableHeader.TableHeader_Roulette>();
		if (table_list != null)
		{
			var enumerator = table_list.GetEnumerator();
			while (enumerator.MoveNext())
			{
				var _data = enumerator.Current.Value;
				if (_data.RouletteType == TableHeader.Enum_RouletteType.PremiumRoulette)
				{
					store_id = _data.StoreTableID;
					break;
				}
			}
		}
	}

	/// <summary>
	/// Locks the panel for a spin by hiding spin and exit, showing the disabled button and blocking
	/// the item bar. PlayResultAnimation undoes the lock once the board stops.
	/// </summary>
	void FreeSpin()
	{
		btnFreeSpin.SetActive(false);
		btnExit.SetActive(false);
		objBtnSpinDisabled.SetActive(true);

		animFreeSpin.Play(ANI_NAME[1]);

		if( !b_free_half )
		{
			b_free_half = true;
			animFreeSpinBoard.Play(ANI_NAME_BOARD[0]);			
		}
		else
		{
			b_free_half = false;
			animFreeSpinBoard.Play(ANI_NAME_BOARD[1]);	
		}

		GetAttachedScript<UIObjectProfile>("ItemBarMain").SetBlock(true);
		
		// The board animation is passed in so the coroutine polls until that rotation ends.
		StartCoroutine(FreeRouletteSpin(animFreeSpinBoard));
	}

	void GoldSpin()
	{
		btnGoldSpin.SetActive(false);
		btnExit.SetActive(false);
		objBtnGoldSpinDisabled.SetActive(true);

		animGoldSpin.Play(ANI_NAME[1]);

		if( !b_gold_half )
		{
			b_gold_half = true;
			animGoldSpinBoard.Play(ANI_NAME_BOARD[0]);			
		}
		else
		{
			b_gold_half = false;
			animGoldSpinBoard.Play(ANI_NAME_BOARD[1]);	
		}

		GetAttachedScript<UIObjectProfile>("ItemBarMain").SetBlock(true);

		StartCoroutine(GoldRouletteSpin(animGoldSpinBoard));
	}

	/// <summary>
	/// Ends a free spin: plays the result frame and gives back the exit button and item bar.
	/// </summary>
	void PlayResultAnimation()
	{
		MonoSingleton<SoundManager>.Instance.PlayClip( AttachedSoundData.UI_ROULETTE_END );

		animFreeSpin.Play(ANI_NAME[2]);

		btnExit.SetActive(true);

		GetAttachedScript<UIObjectProfile>("ItemBarMain").SetBlock(false);
	}

	void PlayResultGoldAnimation()
	{
		MonoSingleton<SoundManager>.Instance.PlayClip( AttachedSoundData.UI_ROULETTE_END );

		animGoldSpin.Play(ANI_NAME[2]);

		btnExit.SetActive(true);

		GetAttachedScript<UIObjectProfile>("ItemBarMain").SetBlock(false);
	}

	/// <summary>
	/// Re-lays the pieces every frame to follow the wheel's rotating z angle. The do-while runs at
	/// least once even if the animation has already stopped.
	/// </summary>
	IEnumerator FreeRouletteSpin(Animation animation)
	{
		MonoSingleton<SoundManager>.Instance.PlayClip( AttachedSoundData.UI_ROULETTE_PIN );

		do
		{
			freeRoulettePiece.SetPieces(objFreeRoulette.transform.localEulerAngles.z);

			yield return null;

		} while (animation.isPlaying);

		PlayResultAnimation();
	}

	IEnumerator GoldRouletteSpin(Animation animation)
	{
		MonoSingleton<SoundManager>.Instance.PlayClip( AttachedSoundData.UI_ROULETTE_PIN );

		do
		{
			goldRoulettePiece.SetPieces(objGoldRoulette.transform.localEulerAngles.z);

			yield return null;

		} while (animation.isPlaying);

		PlayResultGoldAnimation();
	}

	/// <summary>
	/// Refreshes the item bar with the new reward, then starts the collect animation; ReverceGold
	/// follows it with the switch to the gold wheel.
	/// </summary>
	void ClickFreeCollect()
	{
		// 아이템바 Refresh
		UIObjectProfile pifile = GetAttachedScript<UIObjectProfile>("ItemBarMain");
		pifile.SetData(Singleton<UserManager>.Instance.LocalUser);

		// Fills the gold wheel and its price before the switch, so it is ready when shown.
		SetGoldPiece();

		AniUtility.ResetPlay(animFreeCollect, ANI_COLLECT_NAME);
		
		StartCoroutine(ReverceGold(animFreeCollect));
	}

	/// <summary>
	/// Waits for the collect animation, hides exit while animReverseGold plays, then restores exit
	/// and sets the gold wheel to its ready frame.
	/// </summary>
	IEnumerator ReverceGold(Animation animation)
	{
		do
		{
			yield return null;
		} while (animation.isPlaying);

		btnExit.SetActive(false);

		animReverseGold.Play();

		do
		{
			yield return null;
		} while (animReverseGold.isPlaying);

		btnExit.SetActive(true);

		animGoldSpin.Play(ANI_NAME[0]);
	}

	/// <summary>
	/// Refreshes the item bar and plays the gold collect animation; CollectGold re-arms the gold
	/// spin button once it ends.
	/// </summary>
	void ClickGoldCollect()
	{
		// 아이템바 Refresh
		UIObjectProfile pifile = GetAttachedScript<UIObjectProfile>("ItemBarMain");
		pifile.SetData(Singleton<UserManager>.Instance.LocalUser);

		AniUtility.ResetPlay(animGoldCollect, ANI_COLLECT_NAME);

		StartCoroutine(CollectGold(animGoldCollect));
	}

	/// <summary>
	/// After the collect animation the gold wheel is reset so another premium spin can start.
	/// </summary>
	IEnumerator CollectGold(Animation animation)
	{
		do
		{
			yield return null;
		} while (animation.isPlaying);

		animGoldSpin.Play(ANI_NAME[0]);

		btnGoldSpin.SetActive(true);
		objBtnGoldSpinDisabled.SetActive(false);
	}

	/// <summary>
	/// Server roulette result: the wheel chosen by is_free_spin marks the reward piece at its
	/// current angle, sets its reward display and starts its spin.
	/// </summary>
	[NetworkCommon.ProtocolMethod(NetworkCommon.GS2CProtocol.ResultRoulette, NetworkCommon.eMethodSequence.Third)]
	void OnResultRoulette(NetworkCommon.Pack_ResultRoulette packet)
	{
		MonoSingleton<SoundManager>.Instance.PlayClip( AttachedSoundData.UI_ROULETTE_START );

		// 무료
		if (is_free_spin)
		{
			PlayGameManager.Instance.AchievementIncrement(PlayGameManager.eAchievementEvent.FreeRoulettle);

			freeRoulettePiece.SetRewardPiece(packet.rewardId, objFreeRoulette.transform.localEulerAngles.z);

			scriptFreeReward.SetData(packet.rewardId);
		
			FreeSpin();
		}
		else	// 유료
		{
			PlayGameManager.Instance.AchievementIncrement(PlayGameManager.eAchievementEvent.PremiumRoulettle);

			goldRoulettePiece.SetRewardPiece(packet.rewardId, objGoldRoulette.transform.localEulerAngles.z);

			scriptGoldReward.SetData(packet.rewardId);

			GoldSpin();
		}
	}

	/// <summary>
	/// Fires for any consumed product whose ID resolves to item data. Null or empty IDs are
	/// ignored.
	/// </summary>
	void OnInAppConsume(string product_id)
	{
		if (!string.IsNullOrEmpty(product_id))
		{
			var merchandise_table_id = Singleton<TableManager>.Instance.GetInAppItemID(product_id);
			TableHeader.TableHeader_ItemBase data = Singleton<TableManager>.Instance.GetItemData(merchandise_table_id);   

			if (data != null)
			{
				SetComplete();
			}
		}
	}

	/// <summary>
	/// Shared end of the purchase paths: records the gold play and requests the premium roulette.
	/// </summary>
	void SetComplete()
	{
		GoogleAnalytics.SendEvent(AnalyticsDefine.Category.User.ToString(),
									AnalyticsDefine.Action.PlayRoulette.ToString(),
									AnalyticsDefine.LabelValue.Gold.ToString());

		Singleton<GameObjectNetworkFrame>.Instance.ReqeustRoulette(TableHeader.Enum_RouletteType.PremiumRoulette);
	}

	[NetworkCommon.ProtocolMethod(NetworkCommon.GS2CProtocol.PurchaseItemResult, NetworkCommon.eMethodSequence.Fourth)]
	void OnPurchaseItemResult(NetworkCommon.Pack_PurchaseItems packet)
	{
		// Purchases of other shop items are ignored. IAP products continue through OnInAppConsume
		// instead, so only non-IAP purchases request the roulette here, and it is not requested
		// twice.
		if(packet.shopID != store_id) return;

		if( !NetworkCommon.StaticUtil.IsIAP(store_id) )
		{
			SetComplete();
		}
	}

	/// <summary>
	/// Runs every frame while the panel is open, asking the server for stamina when it is due and
	/// updating the item bar's stamina countdown.
	/// </summary>
	IEnumerator EndinTimer()
    {
        while (true)
        {
            if (UserManager.Instance_noneCreate.LocalUser.playerData.NeedStaminaUpdate())
            {
                Singleton<GameObjectNetworkFrame>.Instance.RequestStamina();
            }

            if (UserManager.Instance_noneCreate.LocalUser.playerData.StaminaTime != default(System.DateTime))
            {
				var stamina_cycle_time = TableManager.GetData<TableHeader.TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "Stamina_Cycle_Time");

                System.TimeSpan recoverTime = NetworkCommon.StaticUtil.StringToTimeSpan(stamina_cycle_time.Value1);
                // Remaining = cycle − elapsed since StaminaTime; e.g. a 10-minute cycle with
                // StaminaTime 4 minutes ago gives 6 minutes. It goes negative once the elapsed
                // time exceeds the cycle.
                System.TimeSpan staminaTime = new System.TimeSpan(recoverTime.Ticks - (GlobalData.Instance.GetServerTime().Ticks - UserManager.Instance_noneCreate.LocalUser.playerData.StaminaTime.Ticks));

				var max_stamina = TableManager.GetData<TableHeader.TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "Stamina_Max");

                // The countdown shows only while a stamina time is set and stamina is below the
                // configured maximum; otherwise it is hidden with a zero span.
                if (UserManager.Instance_noneCreate.LocalUser.playerData.StaminaTime.Ticks > 0 && UserManager.Instance_noneCreate.LocalUser.playerData.Stamina < int.Parse(max_stamina.Value1))
                {
                    GetAttachedScript<UIObjectProfile>("ItemBarMain").SetStaminaTimer(true, staminaTime);
                }
                else
                {
                    GetAttachedScript<UIObjectProfile>("ItemBarMain").SetStaminaTimer(false, new System.TimeSpan());
                }
            }
            else
            {
                GetAttachedScript<UIObjectProfile>("ItemBarMain").SetStaminaTimer(false, new System.TimeSpan());
            }

            yield return null;
        }
    }

	/// <summary>
	/// Answer to the free spin click's reward claim; for free-roulette reward entries it marks the
	/// next result as free and requests the free roulette.
	/// </summary>
	[NetworkCommon.ProtocolMethod(NetworkCommon.GS2CProtocol.PeriodRewardResult, NetworkCommon.eMethodSequence.Third)]
	void OnPeriodRewardResult(NetworkCommon.Pack_PeriodResult packet)
	{
		var table_data = TableManager.GetData<TableHeader.TableHeader_RewardCenter>(TableManager.TableType.RewardCenter, packet.requestTableID);
		if (table_data.CenterType == TableHeader.Enum_Periodic_RewardType.FreeRouletteItem)
		{
			is_free_spin = true;
			
			GoogleAnalytics.SendEvent(AnalyticsDefine.Category.User.ToString(),
										AnalyticsDefine.Action.PlayRoulette.ToString(),
										AnalyticsDefine.LabelValue.Free.ToString());

			Singleton<GameObjectNetworkFrame>.Instance.ReqeustRoulette(TableHeader.Enum_RouletteType.FreeRoulette);
		}
	}

}
