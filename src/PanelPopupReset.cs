/*
 * Runs the popup that sells a reset of the Challenge season record. On open it reads the newest
 * Challenge ranking period and its end time. It then shows either the priced reset offer or the
 * limit view, fills the player's clear record, and starts a per-frame Timer that counts down to
 * the season end. Pressing OK rechecks the season and the player's progress, opens the shop on a
 * shortfall, or else requests the purchase. The matching PurchaseItemResult packet switches to the
 * complete view, whose button closes the panel and runs the SetData callback.
 */
using System;
using UnityEngine;
using NetworkCommon;
using Nettention.Proud;
using System.Collections;
using System.Collections.Generic;

public class PanelPopupReset : UINetPopupPanel
{
	[SerializeField] private UILabel		labelOk;
	[SerializeField] private GameObject		btnOk;
	[SerializeField] private GameObject		btnClose;
	[SerializeField] private GameObject		btnCompleteOk;
	[SerializeField] private GameObject		btnLimitOk;

	[SerializeField] private GameObject		objReset;
	[SerializeField] private GameObject		objResetLimit;
	[SerializeField] private GameObject		objResetComplete;
	[SerializeField] private UILabel		labelRankingResetTime;
	[SerializeField] private UILabel		labelMyRecord;

	/// <summary>
	/// Period number of the newest Challenge ranking property, set by SetMDate; it stays 0 when no
	/// property has a period above 0.
	/// </summary>
	private int m_period = 0;
	private DateTime m_date;		// 현재 시즌 종료 시간
	/// <summary>
	/// Store row id priced in OnIn, sent with the purchase request and matched against the result
	/// packet; it is only assigned while the reset offer is shown.
	/// </summary>
	private int store_id;

	ChallengeResetCallback m_callback;

	protected override void OnAwake()
	{
		base.OnAwake();

		UIEventListener.Get(btnOk).onClick			= OnClickBtn;
		UIEventListener.Get(btnClose).onClick		= OnClickBtn;
		UIEventListener.Get(btnCompleteOk).onClick	= OnClickBtn;
		UIEventListener.Get(btnLimitOk).onClick		= OnClickBtn;
	}

	protected override void OnIn(bool isFirstCall)
	{
		base.OnIn(isFirstCall);

		// SetMDate must run first, because EnalbeReset measures the remaining time from m_date.
		SetMDate();
		if(EnalbeReset())
		{
			objReset.SetActive(true);
			objResetLimit.SetActive(false);
			objResetComplete.SetActive(false);
			btnClose.SetActive(true);

			// 리셋 가격 설정.
			var tcc_store = TableManager.GetData<TableHeader.TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "TimeRaceResetStoreId");
			// The CommonConfig value is parsed as an int store id, so a non-numeric Value1 throws
			// here.
			var table_store = TableManager.GetData<TableHeader.TableHeader_Store>(TableManager.TableType.Store, int.Parse(tcc_store.Value1));

			// The price shown is the first nonzero of Chip then Cash, else the IAP price text; if
			// none applies the label keeps its previous text.
			if(table_store.Chip > 0)
				labelOk.text = string.Format("{0}", table_store.Chip);
			else if(table_store.Cash > 0)
				labelOk.text = string.Format("{0}", table_store.Cash);
			else if(StaticUtil.IsIAP(table_store.ID))
				labelOk.text = TableManager.GetIAPValue( table_store );	

			store_id = table_store.ID;
		}
		else
			DisableReset();

		// 시즌 기록.
		List<RankProperty> rankProperties = Singleton<RankingManager>.Instance.GetRankProperty();
		int latestKey = 0;
		for (int i = 0, max = rankProperties.Count; i < max; ++i)
		{
			if (rankProperties[i].rankType == TableHeader.Enum_RankingType.Challenge)
			{
				if (rankProperties[i].periodNumber > latestKey) latestKey = rankProperties[i].periodNumber;
			}
		}

		SingleHistory level = Singleton<UserManager>.Instance.LocalUser.SingleHistories.Find(r => r.Type == TableHeader.Enum_SinglePlayType.Challenge);
		// A record is shown only when the Challenge is fully cleared; the clear ticks of the
		// player's ranking item for the current period key become a TimeSpan for display.
		if(level != null && level.GetChallengeAllClear() == true)
		{
			RankUserItem item =Singleton<RankingManager>.Instance.GetMyItem(TableHeader.Enum_RankingType.Challenge, Singleton<RankingManager>.Instance.GetPeriodKeyFromProperty(TableHeader.Enum_RankingType.Challenge));
			TimeSpan date = new TimeSpan(item.GetCallengeClearTicks());
			labelMyRecord.text = Singleton<GlobalData>.Instance.GetChallengeRecordTime(date);
		}
		else labelMyRecord.text = I2.Loc.LocalizationManager.GetTermTranslation("TImeAttack_RecordNone");
		   
		StartCoroutine("Timer");
	}

	protected override void OnOut()
	{
		base.OnOut();
		Clear();
	}

	protected override void OnEventEscape()
	{
		// Escape closes only while the close button is shown, so it does nothing in the complete
		// view, where SetComplete hides that button.
		if(btnClose.activeInHierarchy == true)
			OnClickBtn(btnClose);
	}

	void Clear()
	{
		StopCoroutine("Timer");
	}

	void OnClickBtn(GameObject btn)
	{
		MonoSingleton<SoundManager>.Instance.PlayBtnSE(btn);

		if(btn == btnOk)
		{
			// 리셋 기간이 끝난 경우.
			int latestKey = 0;
			List<RankProperty> rankProperties = Singleton<RankingManager>.Instance.GetRankProperty();
			for (int i = 0, max = rankProperties.Count; i < max; ++i)
			{
				if (rankProperties[i].rankType == TableHeader.Enum_RankingType.Challenge)
				{
					if (rankProperties[i].periodNumber > m_period) latestKey = rankProperties[i].periodNumber;
				}
			}

			// A Challenge period newer than the one read on open means a new season began while
			// the popup was up, so a message is shown instead of buying.
			if(m_period < latestKey)
			{
				PanelPopupMessage popupPanel = Singleton<PopupUI>.Instance.GetPanel<PanelPopupMessage>("PanelPopupMessage");
				popupPanel.SetData(CommonDefines.MessageType.OK, I2.Loc.LocalizationManager.GetTermTranslation("Reset_ChallengeResetLimitTitle"), I2.Loc.LocalizationManager.GetTermTranslation("NewSeasonStart"), (Callback)null);
				UIPopupPanelManager.PlayPopup(popupPanel);

				return;
			}

			// 리셋 안되는 조건일 경우.
			SingleHistory level = Singleton<UserManager>.Instance.LocalUser.SingleHistories.Find(r => r.Type == TableHeader.Enum_SinglePlayType.Challenge);
			// Without a Challenge history, or with a zero first achievement, the reset is refused
			// with a message.
			if(level == null || (int)level.AchievementByIndex(0) == 0)
			{
				PanelPopupMessage popupPanel = Singleton<PopupUI>.Instance.GetPanel<PanelPopupMessage>("PanelPopupMessage");
				popupPanel.SetData(CommonDefines.MessageType.OK, I2.Loc.LocalizationManager.GetTermTranslation("Reset_ChallengeResetLimitTitle"), I2.Loc.LocalizationManager.GetTermTranslation("Reset_ChallengeNotAvailable"), (Callback)null);
				UIPopupPanelManager.PlayPopup(popupPanel);

				return;
			}

			var shop = TableManager.GetData<TableHeader.TableHeader_Store>(TableManager.TableType.Store, store_id);

			// Cash is checked before chips; a shortfall in either opens that shop tab and skips
			// the request, and only when both are covered is the purchase sent, whose answer
			// arrives in OnPurchaseItemResult.
			if(shop.Cash > 0 && shop.Cash > Singleton<UserManager>.Instance.LocalUser.playerData.Cash)
			{
				PanelPopupShop panel = Singleton<PopupUI>.Instance.GetPanel<PanelPopupShop>("PanelShopBack");
				panel.Show(TableHeader.Enum_ShopCategoryType.Cash, true);
			}
			else if(shop.Chip > 0 && shop.Chip > Singleton<UserManager>.Instance.LocalUser.playerData.GetDisplayChipValue())
			{
				PanelPopupShop panel = Singleton<PopupUI>.Instance.GetPanel<PanelPopupShop>("PanelShopBack");
				panel.Show(TableHeader.Enum_ShopCategoryType.Chip, true);
			}
			else Singleton<GameObjectNetworkFrame>.Instance.RequestPurchaseItem(store_id);
		}
		else if(btn == btnClose)
		{
			Out();
		}
		else if(btn == btnCompleteOk)
		{
			// The panel closes before the caller's callback runs.
			Out();
			ExecuteCallback();
		}
		else if(btn == btnLimitOk)
		{
			Out();
		}
	}

	void SetMDate()
	{
		// Keeps the Challenge property with the largest periodNumber; e.g. periods 3 and 5 give
		// m_period 5 and the end ticks of period 5.
		List<RankProperty> rankProperties = Singleton<RankingManager>.Instance.GetRankProperty();
		m_period = 0;
		for (int i = 0, max = rankProperties.Count; i < max; ++i)
		{
			if (rankProperties[i].rankType == TableHeader.Enum_RankingType.Challenge)
			{
				RankProperty rp = rankProperties[i];
				if (rp.periodNumber > m_period)
				{
					m_period = rp.periodNumber;
					m_date = new DateTime(rp.endDateTicks);
				}
			}
		}
	}

	/// <summary>
	/// The stored callback runs only after a completed reset is confirmed with btnCompleteOk.
	/// </summary>
	public void SetData(ChallengeResetCallback callback)
	{
		m_callback = callback;
	}

	private void ExecuteCallback()
	{
		if (m_callback != null)
		{
			m_callback();
		}
	}

	bool EnalbeReset()
	{
		// Returns true only when the span from the server clock to the season end exceeds the
		// configured limit; e.g. with a one-hour limit, three hours left allows a reset and thirty
		// minutes does not, and a past end date gives a negative span that never does.
		var prop = TableManager.GetData<TableHeader.TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "Challenge_Reset_LimitTime");
		var limit_time = StaticUtil.StringToTimeSpan(prop.Value1);

		var end_ts = new TimeSpan(m_date.Ticks - Singleton<GlobalData>.Instance.GetServerTime().Ticks);
		if(end_ts > limit_time)
			return true;

		return false;
	}

	void DisableReset()
	{
		objReset.SetActive(false);
		objResetLimit.SetActive(true);
		objResetComplete.SetActive(false);
		btnClose.SetActive(true);
	}

	IEnumerator Timer()
	{
		// bDisable makes the switch to the limit view happen once per run of the coroutine.
		bool bDisable = true;

		while(true)
		{
			if(bDisable == true && EnalbeReset() == false)
			{
				bDisable = false;
				DisableReset();
			}
			// 시간 표시.
			if (m_date != default(DateTime))
			{
				TimeSpan resettime = new TimeSpan(m_date.Ticks - Singleton<GlobalData>.Instance.GetServerTime().Ticks);
				// When the season end is reached the popup closes itself; the label gets the
				// no-record text for that frame.
				if (resettime.TotalSeconds <= 0) Out();

				if (resettime.Ticks > 0) labelRankingResetTime.text = Singleton<GlobalData>.Instance.GetEndinTime(resettime);
				else 					 labelRankingResetTime.text = I2.Loc.LocalizationManager.GetTermTranslation("TImeAttack_RecordNone");
			}
			// Yields one frame, so the check and countdown repeat every frame until Clear stops
			// the coroutine.
			yield return null;
		}
	}

	/// <summary>
	/// Shows the completed view without a close button, so the player leaves through btnCompleteOk,
	/// and tells RankingManager about the reset.
	/// </summary>
	void SetComplete()
	{
		objReset.SetActive(false);
		objResetLimit.SetActive(false);
		objResetComplete.SetActive(true);
		btnClose.SetActive(false);
		Singleton<RankingManager>.Instance.SetMyItemChallengeReset();
	}

	// --------------------------------------------------------------------------
	// ------------------------------ Packet Proc -------------------------------
	// --------------------------------------------------------------------------
	[ProtocolMethod(GS2CProtocol.PurchaseItemResult, eMethodSequence.Fourth)]
	void OnPurchaseItemResult(Pack_PurchaseItems packet)
	{
		// Results for other store rows are ignored, and an IAP row does not switch to the
		// completed view here.
		if(store_id != packet.shopID)
			return;

		if(StaticUtil.IsIAP(store_id) == false)
		{
			SetComplete();
		}
	}
}
