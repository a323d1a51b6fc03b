/*
 * Drives a chip-ranking popup with four tabs (league, friends, national, global), each with a
 * recycled row list, an empty view and a countdown to the period end. Opening the panel resets the
 * view to the league tab and asks RankingManager for records. RequestRankRecord either draws held
 * data at once or leaves the loading overlay up until the OnRankRecords packet handler calls
 * SetRanking. SetRanking routes to a per-tab method that toggles the list or empty view and binds
 * the tab's wrap content to its row callback. That method also copies the newest period property
 * into m_rank, m_date and m_labelEndin, which the EndinTimer coroutine reads every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NetworkCommon;

public class PanelPopupRankingChip : UINetPopupPanel
{
	[SerializeField] private GameObject btnClose;
	[SerializeField] private GameObject btnInfoLeagueClose;
	[SerializeField] private GameObject btnInfoCommonClose;

	[SerializeField] private GameObject objPopupInfoCommon;
	[SerializeField] private GameObject objPopupInfoLeague;

	[SerializeField] private GameObject btnInfoLeague;
	[SerializeField] private GameObject btnInfoFriends;
	[SerializeField] private GameObject btnInfoNational;
	[SerializeField] private GameObject btnInfoGlobal;

	[SerializeField] private GameObject btnLeague;
	[SerializeField] private GameObject btnFriends;
	[SerializeField] private GameObject btnNational;
	[SerializeField] private GameObject btnGlobal;

	[SerializeField] private GameObject objLeague;
	[SerializeField] private GameObject objFriends;
	[SerializeField] private GameObject objNational;
	[SerializeField] private GameObject objGloabal;

	[SerializeField] private GameObject objLeagueMyRank;
	[SerializeField] private GameObject objLeagueEmpty;
	[SerializeField] private GameObject objLeagueList;

	[SerializeField] private GameObject objFriendsMyRank;
	[SerializeField] private GameObject objFriendsEmpty;
	[SerializeField] private GameObject objFriendsList;

	[SerializeField] private GameObject objNationalMyRank;
	[SerializeField] private GameObject objNationalEmpty;
	[SerializeField] private GameObject objNationalList;

	[SerializeField] private GameObject objGlobalMyRank;
	[SerializeField] private GameObject objGlobalEmpty;
	[SerializeField] private GameObject objGlobalList;

	[SerializeField] private CustomUIWrapContent wrapContentLeage;
	[SerializeField] private CustomUIWrapContent wrapContentFriends;
	[SerializeField] private CustomUIWrapContent wrapContentNational;
	[SerializeField] private CustomUIWrapContent wrapContentGlobal;

	[SerializeField] private UILabel labelLeagueEndin;
	[SerializeField] private UILabel labelFriendsEndin;
	[SerializeField] private UILabel labelNationalEndin;
	[SerializeField] private UILabel labelGlobalEndin;

	[SerializeField] private UILabel labelLeagueName;
	[SerializeField] private UISprite sprLeagueIcon;
	[SerializeField] private UIObjectRankReward rewardLeague;
	[SerializeField] private UIObjectRankInfoLeague infoLeague;
	[SerializeField] private GameObject objLoading;

	[SerializeField]
	private UIToggle tabLeague;

	[SerializeField] private AssetImageLoader loaderFlag;

	/// <summary>
	/// True while a rank request is pending; tab buttons ignore clicks while it is set, so a tab
	/// click cannot start a second request before the first one answers.
	/// </summary>
	private bool m_loading = false;
	/// <summary>
	/// Countdown target label, switched to the shown tab's label by the SetRanking methods;
	/// EndinTimer writes nothing while it is null.
	/// </summary>
	private UILabel m_labelEndin;
	/// <summary>
	/// End time of the selected period, built from its endDateTicks; the default value means no
	/// period has been picked yet and suppresses the countdown.
	/// </summary>
	private System.DateTime m_date;
	/// <summary>
	/// Starts at Max so it matches no tab until OnIn selects the league type.
	/// </summary>
	private TableHeader.Enum_RankingType m_rankType = TableHeader.Enum_RankingType.Max;
	/// <summary>
	/// Property of the period picked by whichever SetRanking method ran last; the league info popup
	/// reads its detailIdList.
	/// </summary>
	private RankProperty m_rank = new RankProperty();
	/// <summary>
	/// Child transforms of each wrap content, refilled by Clear on every opening.
	/// </summary>
	private List<Transform> m_listLeague = new List<Transform>();
	private List<Transform> m_listFriends = new List<Transform>();
	private List<Transform> m_listNational = new List<Transform>();
	private List<Transform> m_listGlobal = new List<Transform>();

	protected override void OnAwake()
	{
		base.OnAwake();

		// Every button routes to the single OnClickBtn, which tells them apart by reference.
		UIEventListener.Get(btnClose).onClick = OnClickBtn;
		UIEventListener.Get(btnInfoCommonClose).onClick = OnClickBtn;
		UIEventListener.Get(btnInfoLeagueClose).onClick = OnClickBtn;
		UIEventListener.Get(btnInfoLeague).onClick = OnClickBtn;
		UIEventListener.Get(btnInfoFriends).onClick = OnClickBtn;
		UIEventListener.Get(btnInfoNational).onClick = OnClickBtn;
		UIEventListener.Get(btnInfoGlobal).onClick = OnClickBtn;
		UIEventListener.Get(btnLeague).onClick = OnClickBtn;
		UIEventListener.Get(btnFriends).onClick = OnClickBtn;
		UIEventListener.Get(btnNational).onClick = OnClickBtn;
		UIEventListener.Get(btnGlobal).onClick = OnClickBtn;

		// Both info sub-popups start hidden, so OnEventEscape falls through to closing the panel.
		objPopupInfoCommon.SetActive(false);
		objPopupInfoLeague.SetActive(false);
	}

	protected override void OnIn(bool isFirstCall)
	{
		base.OnIn(isFirstCall);

		// The league type is set before Clear so the tracked tab agrees with the league page that
		// Clear makes visible.
		m_rankType = TableHeader.Enum_RankingType.WinningChipsMyLeague;
		Clear();

		// The local player's country selects the national flag image shown in the panel.
		var user = Singleton<UserManager>.Instance.LocalUser.playerData;
		var strFileName = ResourceManager.GetFlagResName(user.Country);
		loaderFlag.SetUIImage(ResourceManager.ObjType.NationalFlag, strFileName, 1, true, false);

		// Blocks tab switching before the first request; RequestRankRecord clears this again when
		// it draws held data.
		m_loading = true;
		Singleton<RankingManager>.Instance.SetRankProperty();
		RequestRankRecord(m_rankType);

		// Started by name so OnOut can stop it with StopCoroutine using the same string.
		StartCoroutine("EndinTimer");
	}

	/// <summary>
	/// Loops once per frame for as long as it runs, and only writes once both a label and an end
	/// date have been picked.
	/// </summary>
	IEnumerator EndinTimer()
	{
		while(true)
		{
			if (m_labelEndin != null) {
				if (m_date != default(System.DateTime)) {
					// Remaining time is end ticks minus server ticks: a period ending 90 seconds
					// from server time gives a 90-second span, and a period already past gives a
					// negative span, which goes to GetEndinTime unchanged.
					var timeSpan = new System.TimeSpan(m_date.Ticks - Singleton<GlobalData>.Instance.GetServerTime().Ticks);
					m_labelEndin.text = Singleton<GlobalData>.Instance.GetEndinTime(timeSpan);
				}
			}
			yield return null;
		}
	}

	protected override void OnOut()
	{
		base.OnOut();

		// Releases the flag image loaded in OnIn.
		loaderFlag.Clear();

		StopCoroutine("EndinTimer");
	}

	/// <summary>
	/// Back key closes the innermost layer first: league info, then common info, then the panel
	/// itself, the last only when its close button is visible.
	/// </summary>
	protected override void OnEventEscape()
	{
		if (objPopupInfoLeague.activeInHierarchy) {
			OnClickBtn(btnInfoLeagueClose);

		} else if (objPopupInfoCommon.activeInHierarchy) {
			OnClickBtn(btnInfoCommonClose);

		} else if (btnClose.activeInHierarchy) {
			OnClickBtn(btnClose);
		}
	}

	/// <summary>
	/// Shows the league page with every my-rank row hidden and every countdown label blank, then
	/// snapshots each wrap content's current children into its list. Only the league wrap content
	/// is rebound and reset, sized by its child count until SetRankingLeague resets it to the
	/// record count; the other tabs are bound when their data is drawn.
	/// </summary>
	void Clear()
	{
		objLeague.SetActive(true);
		objFriends.SetActive(false);
		objNational.SetActive(false);
		objGloabal.SetActive(false);

		objLeagueMyRank.SetActive(false);
		objFriendsMyRank.SetActive(false);
		objNationalMyRank.SetActive(false);
		objGlobalMyRank.SetActive(false);

		labelLeagueEndin.text = string.Empty;
		labelFriendsEndin.text = string.Empty;
		labelNationalEndin.text = string.Empty;
		labelGlobalEndin.text = string.Empty;

		tabLeague.value = true;

		m_listLeague.Clear();
		m_listFriends.Clear();
		m_listNational.Clear();
		m_listGlobal.Clear();

		var parLeague = wrapContentLeage.transform;
		for(int i=0, max = parLeague.childCount; i<max; i++){
			var child = parLeague.GetChild(i);
			m_listLeague.Add(child);
		}

		var parFriends = wrapContentFriends.transform;
		for(int i=0, max = parFriends.childCount; i<max; i++){
			var child = parFriends.GetChild(i);
			m_listFriends.Add(child);
		}

		var parNational = wrapContentNational.transform;
		for(int i=0, max = parNational.childCount; i<max; i++){
			var child = parNational.GetChild(i);
			m_listNational.Add(child);
		}

		var parGlobal = wrapContentGlobal.transform;
		for(int i=0, max = parGlobal.childCount; i<max; i++){
			var child = parGlobal.GetChild(i);
			m_listGlobal.Add(child);
		}

		wrapContentLeage.onInitializeItem = OnUpdateLeague;
		wrapContentLeage.ResetContents(m_listLeague.Count);
	}

	/// <summary>
	/// The click sound defaults to UI_BUTTON, is replaced in some branches, and plays after the
	/// branch runs, including when a tab click is ignored.
	/// </summary>
	void OnClickBtn(GameObject btn)
	{
		var snd = AttachedSoundData.UI_BUTTON;

		if (btn == btnClose) {
			snd = AttachedSoundData.UI_BACKWARD;
			Out();

		} else if (btn == btnInfoCommonClose) {
			objPopupInfoCommon.SetActive(false);

		} else if (btn == btnInfoLeagueClose) {
			objPopupInfoLeague.SetActive(false);

		} else if (btn == btnInfoLeague) {
			snd = AttachedSoundData.UI_POPUP;

			// Filled from m_rank, which holds the property chosen by the most recent SetRanking
			// call.
			infoLeague.SetData(m_rank.detailIdList);
			objPopupInfoLeague.SetActive(true);

		} else if (btn == btnInfoFriends) {
			snd = AttachedSoundData.UI_POPUP;

			// Friends, national and global share one generic info popup that receives no data.
			objPopupInfoCommon.SetActive(true);

		} else if (btn == btnInfoNational) {
			snd = AttachedSoundData.UI_POPUP;

			objPopupInfoCommon.SetActive(true);

		} else if (btn == btnInfoGlobal) {
			snd = AttachedSoundData.UI_POPUP;

			objPopupInfoCommon.SetActive(true);

		} else if (btn == btnLeague) {
			// A tab click is ignored while loading or when that tab is already shown; otherwise
			// only the chosen page is made visible, the tab is recorded and its records are
			// requested.
			if (!m_loading && m_rankType != TableHeader.Enum_RankingType.WinningChipsMyLeague) {
				objLeague.SetActive(true);
				objFriends.SetActive(false);
				objNational.SetActive(false);
				objGloabal.SetActive(false);
				m_rankType = TableHeader.Enum_RankingType.WinningChipsMyLeague;
				RequestRankRecord(m_rankType);
			}

		} else if (btn == btnFriends) {
			if (!m_loading && m_rankType != TableHeader.Enum_RankingType.WinningChipsFriend) {
				objLeague.SetActive(false);
				objFriends.SetActive(true);
				objNational.SetActive(false);
				objGloabal.SetActive(false);
				m_rankType = TableHeader.Enum_RankingType.WinningChipsFriend;
				RequestRankRecord(m_rankType);
			}
		}
		else if (btn == btnNational) {
			if (!m_loading && m_rankType != TableHeader.Enum_RankingType.WinningChipsNational) {
				objLeague.SetActive(false);
				objFriends.SetActive(false);
				objNational.SetActive(true);
				objGloabal.SetActive(false);
				m_rankType = TableHeader.Enum_RankingType.WinningChipsNational;
				RequestRankRecord(m_rankType);
			}
		}
		else if (btn == btnGlobal) {
			if (!m_loading && m_rankType != TableHeader.Enum_RankingType.WinningChipsGlobal) {
				objLeague.SetActive(false);
				objFriends.SetActive(false);
				objNational.SetActive(false);
				objGloabal.SetActive(true);
				m_rankType = TableHeader.Enum_RankingType.WinningChipsGlobal;
				RequestRankRecord(m_rankType);
			}

		}

		MonoSingleton<SoundManager>.Instance.PlaySE(snd);
	}

	/// <summary>
	/// Draws the page for the given type, then forwards that type and the local player's ranking to
	/// MCGoliathManager; a type matching no tab draws nothing but is still forwarded.
	/// </summary>
	void SetRanking(TableHeader.Enum_RankingType type)
	{
		if (type == TableHeader.Enum_RankingType.WinningChipsMyLeague) {
			SetRankingLeague();

		} else if (type == TableHeader.Enum_RankingType.WinningChipsFriend) {
			SetRankingFriends();

		} else if (type == TableHeader.Enum_RankingType.WinningChipsNational) {
			SetRankingNational();

		} else if (type == TableHeader.Enum_RankingType.WinningChipsGlobal) {
			SetRankingGlobal();

		}

		// 이벤트 랭킹 처리
		MonoSingleton<MCGoliathManager>.Instance.EventRanking(type, Singleton<RankingManager>.Instance.GetMyRanking(type));
	}

	/// <summary>
	/// Picks the league property with the largest positive periodNumber: with periods 3, 5 and 4
	/// the loop keeps 5 and its end date. If none matches, m_rank, m_date and m_labelEndin keep
	/// their earlier values and period stays 0.
	/// </summary>
	void SetRankingLeague()
	{
		var rankType = TableHeader.Enum_RankingType.WinningChipsMyLeague;
		var list = Singleton<RankingManager>.Instance.GetRankData(rankType);
		var prop = Singleton<RankingManager>.Instance.GetRankProperty();
		int period = 0;
		for(int i=0, max = prop.Count; i<max;i++){
			if (prop[i].rankType == rankType && prop[i].periodNumber > period) {
				m_rank = prop[i];
				period = m_rank.periodNumber;
				m_labelEndin = labelLeagueEndin;
				m_date = new System.DateTime(m_rank.endDateTicks);
			}
		}

		// leagueID stays 0 unless the player has a positive SubLeagueID that appears in the
		// period's detailIdList, since Find yields the default 0 when nothing matches.
		int leagueID = 0;
		var my = Singleton<RankingManager>.Instance.GetMyItem(rankType, period);
		if (my != null) {
			if (my.SubLeagueID > 0) {
				leagueID = m_rank.detailIdList.Find(p => p == my.SubLeagueID);
			}
		}

		// With no records or no decided league, the empty view shows with a not-decided caption
		// and a fixed placeholder icon.
		if (list.Count == 0 || leagueID == 0) {
			objLeagueEmpty.SetActive(true);
			objLeagueList.SetActive(false);
			labelLeagueName.text = I2.Loc.LocalizationManager.GetTermTranslation("RankingChip_Popup_LeagueNotDecided");
			sprLeagueIcon.spriteName = "SampleRankIcon2";

		} else {
			objLeagueEmpty.SetActive(false);
			objLeagueList.SetActive(true);
			// leagueID keys both the reward display and the DetailInfoAndReward row that supplies
			// the league caption and icon.
			rewardLeague.SetData(leagueID);

			var dat = TableManager.GetData<TableHeader.TableHeader_DetailInfoAndReward>(
				TableManager.TableType.DetailInfoAndReward, leagueID);
			if (dat != null) {
				labelLeagueName.text = I2.Loc.LocalizationManager.GetTermTranslation(dat.Description);
				sprLeagueIcon.spriteName = dat.RankingIconImgID;
			} else {
				// A missing table row blanks the caption but leaves the icon from the earlier
				// draw.
				labelLeagueName.text = string.Empty;
			}

			wrapContentLeage.onInitializeItem = OnUpdateLeague;
			// Resetting to the record count replaces the child-count sizing set by Clear.
			wrapContentLeage.ResetContents(list.Count);
		}
	}

	/// <summary>
	/// Shows the list or the empty view for friends records, then takes the friends property with
	/// the largest positive period as the countdown source; if none matches, the earlier countdown
	/// target stays.
	/// </summary>
	void SetRankingFriends()
	{
		var list = Singleton<RankingManager>.Instance.GetRankData(TableHeader.Enum_RankingType.WinningChipsFriend);

		var prop = Singleton<RankingManager>.Instance.GetRankProperty();

		if (list.Count == 0) {
			objFriendsEmpty.SetActive(true);
			objFriendsList.SetActive(false);

		} else {
			objFriendsEmpty.SetActive(false);
			objFriendsList.SetActive(true);
			wrapContentFriends.onInitializeItem = OnUpdateFriends;
			wrapContentFriends.ResetContents(list.Count);
		}

		// 마지막 타이머
		int period = 0;
		for(int i=0, max = prop.Count; i<max;i++){
			if (prop[i].rankType == TableHeader.Enum_RankingType.WinningChipsFriend && prop[i].periodNumber > period) {
				m_rank = prop[i];
				period = m_rank.periodNumber;
				m_labelEndin = labelFriendsEndin;
				m_date = new System.DateTime(m_rank.endDateTicks);
			}
		}
	}

	/// <summary>
	/// Same steps as SetRankingFriends, applied to national records and the national label.
	/// </summary>
	void SetRankingNational()
	{
		var list = Singleton<RankingManager>.Instance.GetRankData(TableHeader.Enum_RankingType.WinningChipsNational);

		var prop = Singleton<RankingManager>.Instance.GetRankProperty();

		if (list.Count == 0) {
			objNationalEmpty.SetActive(true);
			objNationalList.SetActive(false);

		} else {
			objNationalEmpty.SetActive(false);
			objNationalList.SetActive(true);
			wrapContentNational.onInitializeItem = OnUpdateNational;
			wrapContentNational.ResetContents(list.Count);
		}

		// 마지막 타이머
		int period = 0;
		for(int i=0, max = prop.Count; i<max;i++){
			if (prop[i].rankType == TableHeader.Enum_RankingType.WinningChipsNational && prop[i].periodNumber > period) {
				m_rank = prop[i];
				period = m_rank.periodNumber;
				m_labelEndin = labelNationalEndin;
				m_date = new System.DateTime(m_rank.endDateTicks);
			}
		}
	}

	/// <summary>
	/// Same steps as SetRankingFriends, applied to global records and the global label.
	/// </summary>
	void SetRankingGlobal()
	{
		var list = Singleton<RankingManager>.Instance.GetRankData(TableHeader.Enum_RankingType.WinningChipsGlobal);

		var prop = Singleton<RankingManager>.Instance.GetRankProperty();

		if (list.Count == 0) {
			objGlobalEmpty.SetActive(true);
			objGlobalList.SetActive(false);

		} else {
			objGlobalEmpty.SetActive(false);
			objGlobalList.SetActive(true);
			wrapContentGlobal.onInitializeItem = OnUpdateGlobal;
			wrapContentGlobal.ResetContents(list.Count);
		}

		// 마지막 타이머
		int period = 0;
		for(int i=0, max = prop.Count; i<max;i++){
			if (prop[i].rankType == TableHeader.Enum_RankingType.WinningChipsGlobal && prop[i].periodNumber > period) {
				m_rank = prop[i];
				period = m_rank.periodNumber;
				m_labelEndin = labelGlobalEndin;
				m_date = new System.DateTime(m_rank.endDateTicks);
			}
		}
	}

	/// <summary>
	/// Fills one recycled row, wrapping realIndex into range in both directions. With 5 records,
	/// realIndex 7 maps to 2; realIndex -2 gives 2 and then (5 - 2) % 5 = 3; realIndex -5 maps to
	/// 0.
	/// </summary>
	void OnUpdateLeague(GameObject go, int wrapIndex, int realIndex)
	{
		var list = Singleton<RankingManager>.Instance.GetRankData(TableHeader.Enum_RankingType.WinningChipsMyLeague);
		// This return also keeps the modulo below from dividing by zero.
		if (list.Count == 0) {
			return;
		}

		var obj = go.GetComponent<UIObjectRankChip>();
		if (obj == null) {
			return;
		}

		int index = 0;
		bool isMe = false;

		if (realIndex < 0) {
			index = -realIndex % list.Count;
			index = (list.Count - index) % list.Count;
		} else {
			index = realIndex % list.Count;
		}

		// Rows whose SessionID belongs to the local player are passed with isMe set.
		if (Singleton<UserManager>.Instance.IsLocalPlayer(list[index].SessionID)) {
			isMe = true;
		}

		// The row object is reused for different records, so it is cleared before new data is
		// applied.
		obj.Clear();
		obj.Activate(list[index], index, isMe);
	}

	/// <summary>
	/// Same row mapping as OnUpdateLeague, reading friends records.
	/// </summary>
	void OnUpdateFriends(GameObject go, int wrapIndex, int realIndex)
	{
		var list = Singleton<RankingManager>.Instance.GetRankData(TableHeader.Enum_RankingType.WinningChipsFriend);
		if (list.Count == 0) {
			return;
		}

		var obj = go.GetComponent<UIObjectRankChip>();
		if (obj == null) {
			return;
		}

		int index = 0;
		bool isMe = false;

		if (realIndex < 0) {
			index = -realIndex % list.Count;
			index = (list.Count - index) % list.Count;
		} else {
			index = realIndex % list.Count;
		}

		if (Singleton<UserManager>.Instance.IsLocalPlayer(list[index].SessionID)) {
			isMe = true;
		}

		obj.Clear();
		obj.Activate(list[index], index, isMe);
	}

	/// <summary>
	/// Same row mapping as OnUpdateLeague, reading national records.
	/// </summary>
	void OnUpdateNational(GameObject go, int wrapIndex, int realIndex)
	{
		var list = Singleton<RankingManager>.Instance.GetRankData(TableHeader.Enum_RankingType.WinningChipsNational);
		if (list.Count == 0) {
			return;
		}

		var obj = go.GetComponent<UIObjectRankChip>();
		if (obj == null) {
			return;
		}

		int index = 0;
		bool isMe = false;

		if (realIndex < 0) {
			index = -realIndex % list.Count;
			index = (list.Count - index) % list.Count;
		} else {
			index = realIndex % list.Count;
		}

		if (Singleton<UserManager>.Instance.IsLocalPlayer(list[index].SessionID)) {
			isMe = true;
		}

		obj.Clear();
		obj.Activate(list[index], index, isMe);
	}

	/// <summary>
	/// Same row mapping as OnUpdateLeague, reading global records.
	/// </summary>
	void OnUpdateGlobal(GameObject go, int wrapIndex, int realIndex)
	{
		var list = Singleton<RankingManager>.Instance.GetRankData(TableHeader.Enum_RankingType.WinningChipsGlobal);
		if (list.Count == 0) {
			return;
		}

		var obj = go.GetComponent<UIObjectRankChip>();
		if (obj == null) {
			return;
		}

		int index = 0;
		bool isMe = false;

		if (realIndex < 0) {
			index = -realIndex % list.Count;
			index = (list.Count - index) % list.Count;
		} else {
			index = realIndex % list.Count;
		}

		if (Singleton<UserManager>.Instance.IsLocalPlayer(list[index].SessionID)) {
			isMe = true;
		}

		obj.Clear();
		obj.Activate(list[index], index, isMe);
	}

	/// <summary>
	/// Shows the loading overlay and asks RankingManager for records. A false return means held
	/// data is used, so the overlay and the flag are cleared and the page is drawn at once.
	/// Otherwise both stay on until OnRankRecords arrives.
	/// </summary>
	void RequestRankRecord(TableHeader.Enum_RankingType rankType)
	{
		// 로딩 활성화
		objLoading.SetActive(true);
		m_loading = true;

		// 데이터 요청
		if (!Singleton<RankingManager>.Instance.RequestRankRecord(rankType)) {
			// 캐시 데이터 참조
			objLoading.SetActive(false);
			m_loading = false;
			SetRanking(rankType);

		} // OnRankRecords
	}

	#region RMI PROTOCOL - Receive

	/// <summary>
	/// Both a refreshed and an unchanged property set lead to a new league records request,
	/// whichever tab is shown; other result codes are ignored.
	/// </summary>
	[ProtocolMethod(GS2CProtocol.RankPropertiesResult, eMethodSequence.Third)]
	private void OnRankProperties(Pack_RankProperty packet)
	{
		if (packet.errCode == ErrCode.Success) {
			// 히스토리 정보가 갱신되어 요청
			RequestRankRecord(TableHeader.Enum_RankingType.WinningChipsMyLeague);

		} else if (packet.errCode == ErrCode.RankProperty_Same) {
			// 랭킹 프로퍼티가 과거 데이터와 일치함 (갱신될 것이므로 기존 정보로 요청)
			RequestRankRecord(TableHeader.Enum_RankingType.WinningChipsMyLeague);

		}
	}

	/// <summary>
	/// Loading is cleared for any result code so the tabs unlock, but only Success or Wait_More
	/// draws. The page drawn follows packet.rankType rather than m_rankType.
	/// </summary>
	[ProtocolMethod(GS2CProtocol.PeriodRankInfosResult, eMethodSequence.Third)]
	private void OnRankRecords(Pack_RankRecord packet)
	{
		// 로딩 비활성화
		objLoading.SetActive(false);
		m_loading = false;

		if (packet.code == ErrCode.Success || packet.code == ErrCode.RankRecord_Request_Wait_More) {
			SetRanking(packet.rankType);

		}
	}

	#endregion
}
