/*
 * Popup shown after a challenge clear. On entry it finds the highest Challenge period among the
 * rank properties, fetches the local user's item for that period and prints its clear time. OK or
 * escape closes it.
 */
using UnityEngine;
using System.Collections.Generic;
using TableHeader;
using static CommonDefines;

public class PanelPopupChallengeClear : UINetPopupPanel
{
	[SerializeField]
	GameObject btnOk = null;
	[SerializeField]
	UILabel labelRecord = null;

	#region Func
	protected override void OnAwake()
	{
		base.OnAwake();

		UIEventListener.Get(btnOk).onClick = OnClickBtn;
	}

	protected override void OnIn(bool isFirstCall)
	{
		base.OnIn(isFirstCall);
		
		List<NetworkCommon.RankProperty> list = Singleton<RankingManager>.Instance.GetRankProperty();
		// Starts at 0, so with no Challenge entries the lookup uses period 0.
		int period = 0;
		for (int i = 0, size = list.Count; i < size; ++i)
		{
			if (list[i].rankType == Enum_RankingType.Challenge && list[i].periodNumber > period)
				period = list[i].periodNumber;
		}
		
		// Stays 0 when there is no item, giving "0d 0h 0min 0s".
		long time = 0;
		RankUserItem item = Singleton<RankingManager>.Instance.GetMyItem(Enum_RankingType.Challenge, period);
		if (item != null)
			time = item.GetCallengeClearTicks();
		
		System.TimeSpan ts = new System.TimeSpan(time);
		// For example, 90061 seconds' worth of ticks reads "1d 1h 1min 1s".
		labelRecord.text = string.Format("Your record is {0}d {1}h {2}min {3}s", ts.Days, ts.Hours, ts.Minutes, ts.Seconds);
	}

	protected override void OnOut()
	{
		base.OnOut();
	}

	protected override void OnEventEscape()
	{
		if(btnOk.activeInHierarchy)
			OnClickBtn(btnOk);
	}

	#endregion

	#region Event
	void OnClickBtn(GameObject btn)
	{
		MonoSingleton<SoundManager>.Instance.PlayBtnSE();
		
		if (btn == btnOk)
		{
			Out();
		}
	}
	#endregion
}
