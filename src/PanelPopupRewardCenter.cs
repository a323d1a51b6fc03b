/*
 * Shows the periodic free-chip reward. When the server time has reached the collection time from
 * GameObjectNetworkFrame it offers the claim button with the chip amount; otherwise it shows a
 * waiting button and a per-frame countdown. Claiming sends a request for every FreeChip
 * reward-center row, and the PeriodRewardResult packet refreshes the buttons through SetButton.
 */
using System;
using UnityEngine;
using NetworkCommon;
using System.Collections;
using System.Collections.Generic;
using TableHeader;

public class PanelPopupRewardCenter : UINetPopupPanel
{
	[SerializeField] private GameObject btnClose;
	[SerializeField] private GameObject btnReward;
	[SerializeField] private GameObject btnWait;
	[SerializeField] private GameObject btnVideo;

	[SerializeField] GameObject objRewardEffect;

	[SerializeField] UILabel labelTimer;
	[SerializeField] UILabel labelRewardChip;

	/// <summary>
	/// Collection time held as a tick count, compared against the server time turned into a
	/// TimeSpan of the same ticks.
	/// </summary>
	System.TimeSpan tsCollectIn = new System.TimeSpan(0);

	protected override void OnAwake()
	{
		base.OnAwake();

		UIEventListener.Get(btnClose).onClick	= OnClickBtn;
		UIEventListener.Get(btnReward).onClick	= OnClickBtn;
		UIEventListener.Get(btnVideo).onClick	= OnClickBtn;
	}

	protected override void OnIn(bool isFirstCall)
	{
		base.OnIn(isFirstCall);

		SetButton();
		objRewardEffect.SetActive(false);
	}

	protected override void OnOut()
	{
		base.OnOut();
		StopCoroutine("CollectTimer");
	}

	protected override void OnEventEscape()
	{
		if(btnClose.activeInHierarchy == true)
			OnClickBtn(btnClose);
	}

	void OnClickBtn(GameObject btn)
	{
		if (btn == btnClose)
		{
			MonoSingleton<SoundManager>.Instance.PlayBtnSE(btn);
			Out();
		}
		else if(btn == btnReward)
		{
			Singleton<HapticManager>.Instance.Play(HapticManager.Type.Impact_medium);
			GetReward();
		}
		else if(btn == btnVideo)
		{
			// The video button only plays the click sound.
			MonoSingleton<SoundManager>.Instance.PlayBtnSE(btn);
		}
	}

	void SetButton()
	{
		// Both buttons are hidden first, so exactly one of reward or wait ends up active.
		btnReward.SetActive(false);
		btnWait.SetActive(false);

		TimeSpan now = new TimeSpan(Singleton<GlobalData>.Instance.GetServerTime().Ticks);
		tsCollectIn = Singleton<GameObjectNetworkFrame>.Instance_noneCreate.GetCollectionIn();
		if(now >= tsCollectIn)
		{
			btnReward.SetActive(true);
			objRewardEffect.SetActive(false);

			// The chip amount comes from the Reward row linked by the current FreeChip
			// reward-center row.
			var table = TableManager.GetData<TableHeader.TableHeader_RewardCenter>(TableManager.TableType.RewardCenter, Singleton<GameObjectNetworkFrame>.Instance_noneCreate.GetRewardCenterTableID(Enum_Periodic_RewardType.FreeChip));
			var reward_table = TableManager.GetData<TableHeader.TableHeader_Reward>(TableManager.TableType.Reward, table.RewardID);
			labelRewardChip.text = string.Format("{0} CHIPS!", reward_table.Chip);

			StopCoroutine("CollectTimer");
		}
		else
		{
			btnWait.SetActive(true);
			objRewardEffect.SetActive(true);

			StartCoroutine("CollectTimer");
		}
	}

	void GetReward()
	{
		// Every row whose CenterType is FreeChip gets its own request; a null enumerable sends
		// nothing.
		var iter_rewarcenter = Singleton<TableDataManager>.Instance.GetEnumerable<int, TableHeader_RewardCenter>();
		if(iter_rewarcenter != null)
		{
			var rewardcenter_iter = iter_rewarcenter.GetEnumerator();
			while(rewardcenter_iter.MoveNext())
			{
				var centerTable = rewardcenter_iter.Current.Value;
				
				if(centerTable.CenterType == Enum_Periodic_RewardType.FreeChip)
					Singleton<GameObjectNetworkFrame>.Instance.RequestRecvPeriodReward(centerTable.ID);
			}
		}
	}

	IEnumerator CollectTimer()
	{
		while(true)
		{
			System.TimeSpan ts = new System.TimeSpan(tsCollectIn.Ticks - Singleton<GlobalData>.Instance.GetServerTime().Ticks);
			// A negative remaining span means the collection time has passed, so SetButton swaps
			// to the reward button; with 90 seconds left the label just updates.
			if(ts.TotalSeconds >= 0)
				labelTimer.text = Singleton<GlobalData>.Instance.GetRewardCenterTime(ts);
			else
				SetButton();

			yield return null;
		}
	}

	// --------------------------------------------------------------------------
	// ------------------------------ Packet Proc -------------------------------
	// --------------------------------------------------------------------------
	[ProtocolMethod(GS2CProtocol.PeriodRewardItemList, eMethodSequence.Second)]
	void OnPeriodRewardList(Pack_PeriodRewardItem packet)
	{
		if(packet.list.Count > 0)
		{
		}
	}

	[ProtocolMethod(GS2CProtocol.PeriodRewardResult, eMethodSequence.Second)]
	void OnPeriodRewardResult(Pack_PeriodResult packet)
	{
		var table = TableManager.GetData<TableHeader.TableHeader_RewardCenter>(TableManager.TableType.RewardCenter, packet.requestTableID);
		// Only FreeChip results are handled: Success refreshes the buttons and plays the receive
		// sound, PeriodReward_Need_MoreTime only refreshes them, and any other error code only
		// plays the sound.
		if(table.CenterType == Enum_Periodic_RewardType.FreeChip)
		{
			if(packet.errCode == ErrCode.Success)
				SetButton();

			if(packet.errCode == ErrCode.PeriodReward_Need_MoreTime)
			{
				SetButton();
			}
			else MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.UI_RECEIVE);
		}
	}
}
