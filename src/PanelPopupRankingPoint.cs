/*
 * Shows a single archery-point ranking list with an info popup and a countdown to the period end.
 * OnIn requests records and draws at once when RankingManager answers from held data; otherwise
 * OnRankRecords draws when the ArcheryPoint result arrives. SetRanking binds the wrap content to
 * OnUpdateItem and sets m_date, which the EndinTimer coroutine turns into remaining time every
 * frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NetworkCommon;

public class PanelPopupRankingPoint : UINetPopupPanel
{
	[SerializeField] private GameObject btnClose;
	[SerializeField] private GameObject btnInfoClose;
	[SerializeField] private GameObject btnInfo;

	[SerializeField] private GameObject objInfo;
	[SerializeField] private GameObject objMyRank;
	[SerializeField] private GameObject objEmpty;
	[SerializeField] private GameObject objList;

	[SerializeField] private CustomUIWrapContent wrapContent;
	[SerializeField] private UICenterOnChild scriptCenter;
	[SerializeField] private UILabel labelEndin;
	[SerializeField] private GameObject objLoading;

	/// <summary>
	/// Countdown target; while it holds the default value, labelEndin is left untouched.
	/// </summary>
	private System.DateTime m_date;
	private RankProperty m_rank = new RankProperty();

	protected override void OnAwake()
	{
		base.OnAwake();

		UIEventListener.Get(btnClose).onClick = OnClickBtn;
		UIEventListener.Get(btnInfoClose).onClick = OnClickBtn;
		UIEventListener.Get(btnInfo).onClick = OnClickBtn;

		objInfo.SetActive(false);
	}

	protected override void OnIn(bool isFirstCall)
	{
		base.OnIn(isFirstCall);

		objMyRank.SetActive(false);

		objLoading.SetActive(true);
		// A false return means held data is used, so the overlay is dropped and the list is drawn
		// at once.
		if (!Singleton<RankingManager>.Instance.RequestRankRecord(TableHeader.Enum_RankingType.ArcheryPoint)) {
			objLoading.SetActive(false);
			SetRanking();
		}

		// 마지막 타이머
		StartCoroutine("EndinTimer");
	}

	/// <summary>
	/// Every frame, once a period end is known, writes the remaining time as m_date ticks minus
	/// server time ticks.
	/// </summary>
	IEnumerator EndinTimer()
	{
		while(true)
		{
			if (m_date != default(System.DateTime)) {
				var timeSpan = new System.TimeSpan(m_date.Ticks - Singleton<GlobalData>.Instance.GetServerTime().Ticks);
				labelEndin.text = Singleton<GlobalData>.Instance.GetEndinTime(timeSpan);
			}
			yield return null;
		}
	}

	protected override void OnOut()
	{
		base.OnOut();

		StopCoroutine("EndinTimer");
	}

	void OnClickBtn(GameObject btn)
	{
		MonoSingleton<SoundManager>.Instance.PlayBtnSE(btn);

		if (btn == btnClose) {
			Out();
		} else if (btn == btnInfoClose) {
			objInfo.SetActive(false);

		} else if (btn == btnInfo) {
			objInfo.SetActive(true);

		}
	}

	void SetRanking()
	{
		// Tests the cached ArcheryPoint records, the same list OnUpdateItem draws from.
		var list = Singleton<RankingManager>.Instance.GetRankData(TableHeader.Enum_RankingType.ArcheryPoint);
		if (list.Count == 0) {
			objEmpty.SetActive(true);
			objList.SetActive(false);

		} else {
			objEmpty.SetActive(false);
			objList.SetActive(true);
			wrapContent.onInitializeItem = OnUpdateItem;
			wrapContent.ResetContents(list.Count);
			wrapContent.ResetContents(list.Count);
		}

		// Keeps the property with the largest positive periodNumber among Challenge-type entries
		// as the countdown source; if none matches, m_date keeps its earlier value.
		int period = 0;
		var rankProp = Singleton<RankingManager>.Instance.GetRankProperty();
		for(int i=0, max = rankProp.Count; i<max; i++){
			if (rankProp[i].rankType == TableHeader.Enum_RankingType.Challenge && rankProp[i].periodNumber > period) {
				m_rank = rankProp[i];
				period = m_rank.periodNumber;
				m_date = new System.DateTime(m_rank.endDateTicks);
			}
		}
	}

	/// <summary>
	/// Maps the recycled row's realIndex into the list: with 4 records, realIndex -1 gives 1 and
	/// then (4 - 1) % 4 = 3, and realIndex 6 gives 2.
	/// </summary>
	void OnUpdateItem(GameObject go, int wrapIndex, int realIndex)
	{
		var list = Singleton<RankingManager>.Instance.GetRankData(TableHeader.Enum_RankingType.ArcheryPoint);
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

		obj.Activate(list[index], index, isMe);
	}

	#region RMI PROTOCOL - Receive

	[ProtocolMethod(GS2CProtocol.RankPropertiesResult, eMethodSequence.Third)]
	private void OnRankProperties(Pack_RankProperty packet)
	{
	}

	[ProtocolMethod(GS2CProtocol.PeriodRankInfosResult, eMethodSequence.Third)]
	private void OnRankRecords(Pack_RankRecord packet)
	{
		// 로딩 비활성화
		objLoading.SetActive(false);

		// Results for other ranking types are ignored by this panel.
		if (packet.code == ErrCode.Success || packet.code == ErrCode.RankRecord_Request_Wait_More) {
			if (packet.rankType == TableHeader.Enum_RankingType.ArcheryPoint) {
				SetRanking();
			}

		}
	}

	#endregion
}
