/*
 * Challenge ranking popup. It shows the ranking list and the player's own last record, a countdown
 * to the end of the current period, and the first reward of that period. It also offers a reset
 * that needs a first challenge clear. OnIn shows a loading object and asks RankingManager for
 * challenge records. The list is built now from held data, or later when the rank-record reply
 * arrives. SetRanking fills the wrap list and picks the latest period. A per-frame coroutine turns
 * that period's end date into the countdown label. A confirmed reset runs the caller's callback
 * and closes the popup.
 */
using I2.Loc;
using Nettention.Proud;
using NetworkCommon;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PanelPopupRankingChallenge : UINetPopupPanel
{
	[SerializeField]
	private GameObject btnClose;

	[SerializeField]
	private GameObject btnInfoClose;

	[SerializeField]
	private GameObject btnInfo;

	[SerializeField]
	private GameObject objInfo;

	[SerializeField]
	private GameObject objMyRank;

	[SerializeField]
	private GameObject objEmpty;

	[SerializeField]
	private GameObject objList;

	[SerializeField]
	private GameObject btnReset;

	[SerializeField]
	private CustomUIWrapContent wrapContent;

	[SerializeField]
	private UICenterOnChild scriptCenter;

	[SerializeField]
	private UILabel labelEndin;

	[SerializeField]
	private UIObjectRankReward rankReward;

	[SerializeField]
	private GameObject objLoading;

	[SerializeField]
	private UILabel labelMyLastRecord;

	[SerializeField]
	private GameObject objResetDisable;

	private RankProperty m_rank = new RankProperty();

	private List<Transform> m_list = new List<Transform>();

	/// <summary>
	/// Stays at default(DateTime) until SetRanking finds a challenge period. Until then the
	/// countdown is not drawn.
	/// </summary>
	private DateTime m_date;

	/// <summary>
	/// Set in OnFocus. It gates the reset button's click.
	/// </summary>
	private bool enable_reset;

	private ChallengeResetCallback m_callback;

	protected override void OnAwake()
	{
		base.OnAwake();
		UIEventListener.Get(this.btnClose).onClick = new UIEventListener.VoidDelegate(this.OnClickBtn);
		UIEventListener.Get(this.btnInfoClose).onClick = new UIEventListener.VoidDelegate(this.OnClickBtn);
		UIEventListener.Get(this.btnInfo).onClick = new UIEventListener.VoidDelegate(this.OnClickBtn);
		UIEventListener.Get(this.btnReset).onClick = new UIEventListener.VoidDelegate(this.OnClickBtn);
		// Records the wrap children in m_list.
		Transform transform = this.wrapContent.transform;
		int i = 0;
		int childCount = transform.childCount;
		while (i < childCount)
		{
			Transform item = transform.GetChild(i);
			this.m_list.Add(item);
			i++;
		}
		this.objInfo.SetActive(false);
	}

	protected override void OnIn(bool isFirstCall)
	{
		base.OnIn(isFirstCall);
		this.objMyRank.SetActive(false);
		this.objLoading.SetActive(true);
		this.labelMyLastRecord.text = LocalizationManager.GetTermTranslation("TImeAttack_RecordNone");
		// When RequestRankRecord returns false, the list is built at once from the data
		// RankingManager already holds. Otherwise OnRankRecords builds it when the reply comes.
		if (!Singleton<RankingManager>.Instance.RequestRankRecord(TableHeader.Enum_RankingType.Challenge))
		{
			this.objLoading.SetActive(false);
			this.SetRanking();
		}
		this.OnFocus();
		// Started by name so that StopCoroutine("EndinTimer") in OnOut can stop it.
		base.StartCoroutine("EndinTimer");
	}

	protected override void OnFocus()
	{
		base.OnFocus();
		SingleHistory singleHistory = Singleton<UserManager>.Instance.LocalUser.SingleHistories.Find((SingleHistory r) => r.Type == TableHeader.Enum_SinglePlayType.Challenge);
		// Reset is allowed only when the local user has a challenge history and
		// GetChallengeClear(1) is true. OnFocus also runs on each OnIn, so the state is rechecked
		// every time the panel opens.
		if (singleHistory != null && singleHistory.GetChallengeClear(1))
		{
			this.enable_reset = true;
			this.objResetDisable.SetActive(false);
		}
		else
		{
			this.enable_reset = false;
			this.objResetDisable.SetActive(true);
		}
	}

	/// <summary>
	/// The callback runs only after a confirmed reset, in CallbackChallengeReset.
	/// </summary>
	public void SetData(ChallengeResetCallback callback)
	{
		this.m_callback = callback;
	}

	/// <summary>
	/// Redraws the countdown every frame from the period end ticks minus the server time ticks,
	/// until OnOut stops it.
	/// </summary>
	private IEnumerator EndinTimer()
	{
		while (true)
		{
			if (this.m_date != default(DateTime))
			{
				TimeSpan time_left = new TimeSpan(this.m_date.Ticks - Singleton<GlobalData>.Instance.GetServerTime().Ticks);
				this.labelEndin.text = Singleton<GlobalData>.Instance.GetEndinTime(time_left);
			}
			yield return null;
		}
	}

	protected override void OnOut()
	{
		base.OnOut();
		base.StopCoroutine("EndinTimer");
	}

	protected override void OnEventEscape()
	{
		if (this.btnClose.activeInHierarchy)
		{
			this.OnClickBtn(this.btnClose);
		}
	}

	private void OnClickBtn(GameObject btn)
	{
		AttachedSoundData type = AttachedSoundData.UI_BUTTON;
		if (btn == this.btnClose)
		{
			type = AttachedSoundData.UI_BACKWARD;
			this.Out();
		}
		else if (btn == this.btnInfoClose)
		{
			this.objInfo.SetActive(false);
		}
		else if (btn == this.btnInfo)
		{
			type = AttachedSoundData.UI_POPUP;
			this.objInfo.SetActive(true);
		}
		else if (btn == this.btnReset && this.enable_reset)
		{
			PanelPopupReset panel = Singleton<PopupUI>.Instance.GetPanel<PanelPopupReset>("PanelPopupReset");
			UIPopupPanelManager.PlayPopup(panel);
			// SetData runs after PlayPopup. The reset panel hands its confirmation to
			// CallbackChallengeReset.
			panel.SetData(new ChallengeResetCallback(this.CallbackChallengeReset));
		}
		MonoSingleton<SoundManager>.Instance.PlaySE(type);
	}

	private void SetRanking()
	{
		// The label is reset to "no record". It changes again only when OnUpdateItem draws the
		// local player's row.
		this.labelMyLastRecord.text = LocalizationManager.GetTermTranslation("TImeAttack_RecordNone");
		List<RankUserItem> rankData = Singleton<RankingManager>.Instance.GetRankData(TableHeader.Enum_RankingType.Challenge);
		List<RankProperty> rankProperty = Singleton<RankingManager>.Instance.GetRankProperty();

		if (rankData.Count == 0)
		{
			this.objEmpty.SetActive(true);
			this.objList.SetActive(false);
		}
		else
		{
			this.objEmpty.SetActive(false);
			this.objList.SetActive(true);
			wrapContent.onInitializeItem = new CustomUIWrapContent.OnInitializeItem(OnUpdateItem);
			this.wrapContent.ResetContents(rankData.Count);
			this.wrapContent.ResetContents(rankData.Count);

		}

		// Keeps the challenge property with the highest periodNumber. The test is strict and num
		// starts at 0, so a period of 0 or less is never picked and ties keep the earlier one. For
		// example, periods 3 and 5 pick 5 and its end date.
		List<int> list = new List<int>();
		int num = 0;
		int i = 0;
		int count = rankProperty.Count;
		while (i < count)
		{
			if (rankProperty[i].rankType == TableHeader.Enum_RankingType.Challenge && rankProperty[i].periodNumber > num)
			{
				this.m_rank = rankProperty[i];
				num = this.m_rank.periodNumber;
				list = this.m_rank.detailIdList;
				this.m_date = new DateTime(this.m_rank.endDateTicks);
			}
			i++;
		}

		// Only the first reward detail id of the chosen period is shown. If no period was chosen,
		// the reward view is left as it was.
		if (list.Count > 0)
		{
			this.rankReward.SetData(list[0]);
		}
	}

	private void OnUpdateItem(GameObject go, int wrapIndex, int realIndex)
	{
		List<RankUserItem> rankData = Singleton<RankingManager>.Instance.GetRankData(TableHeader.Enum_RankingType.Challenge);
		if (rankData.Count == 0)
		{
			return;
		}
		UIObjectRankChallenge component = go.GetComponent<UIObjectRankChallenge>();
		if (component == null)
		{
			return;
		}
		// Wraps realIndex onto the data in the same way for negative indices: with 4 rows, -1
		// gives 1, then (4-1)%4 = 3, the last row.
		int num = 0;
		bool isMine = false;
		if (realIndex < 0)
		{
			num = -realIndex % rankData.Count;
			num = (rankData.Count - num) % rankData.Count;
		}
		else
		{
			num = realIndex % rankData.Count;
		}
		if (Singleton<UserManager>.Instance.IsLocalPlayer(rankData[num].SessionID))
		{
			isMine = true;
			// Shown as days, hours, minutes and seconds of the clear ticks. 90061 seconds gives
			// "1d 1h 1min 1s".
			TimeSpan timeSpan = new TimeSpan(rankData[num].GetCallengeClearTicks());
			this.labelMyLastRecord.text = string.Format("{0}d {1}h {2}min {3}s", new object[]
			{
				timeSpan.Days,
				timeSpan.Hours,
				timeSpan.Minutes,
				timeSpan.Seconds
			});
		}
		component.Activate(rankData[num], num, isMine);
	}

	/// <summary>
	/// Runs the caller's callback first, if one is set, then closes this popup.
	/// </summary>
	private void CallbackChallengeReset()
	{
		if (this.m_callback != null)
		{
			this.m_callback();
		}
		this.Out();
	}

	[ProtocolMethod((RmiID)2500, eMethodSequence.Third)]
	private void OnRankProperties(Pack_RankProperty packet)
	{
		if (packet.errCode == ErrCode.Success)
		{
		}
		else if (packet.errCode != ErrCode.RankProperty_Same)
		{
		}
	}

	[ProtocolMethod((RmiID)2501, eMethodSequence.Third)]
	private void OnRankRecords(Pack_RankRecord packet)
	{
		this.objLoading.SetActive(false);
		// A wait-more code is handled like success. The list is rebuilt from RankingManager's held
		// data, but only for challenge records. The loading object is hidden whatever the code.
		if (packet.code == ErrCode.Success || packet.code == ErrCode.RankRecord_Request_Wait_More)
		{
			if (packet.rankType == TableHeader.Enum_RankingType.Challenge)
			{
				this.SetRanking();
			}
		}
	}
}
