/*
 * When the popup opens, it finds the highest Challenge period number among the ranking properties
 * and looks up the local user's Challenge ranking item for that period. It then writes that item's
 * clear time, formatted by GlobalData, into the record label. If there is no item, the label shows
 * a zero time span. The OK button and the escape event both close the popup.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityEngine.SocialPlatforms.GameCenter;

public class PanelPopupTimeAttackClear : UINetPopupPanel
{
    // ================================================================
    // EDIT
    // ================================================================
    [SerializeField]
    GameObject btnOk;

    [SerializeField]
    UILabel labelRecord;


	protected override void OnAwake()
    {
        base.OnAwake();

        UIEventListener.Get(btnOk).onClick = OnClickBtn;
    }

	protected override void OnIn( bool isFirstCall )
    {
        base.OnIn( isFirstCall );

        // 기록.
        List<NetworkCommon.RankProperty> listRankProperty = Singleton<RankingManager>.Instance.GetRankProperty();

        // Starts at 0, so with no Challenge property (or only periods of 0 or less) the lookup
        // below uses period 0. With Challenge periods 3 and 5, the loop leaves 5.
        int periodNumber = 0;

        for (int i = 0, size = listRankProperty.Count; i < size; ++i)
        {
            if (listRankProperty[i].rankType == TableHeader.Enum_RankingType.Challenge)
            {
                if (listRankProperty[i].periodNumber > periodNumber)
                {
                    periodNumber = listRankProperty[i].periodNumber;
                }
            }
        }
        // Stays 0 when GetMyItem returns null, so the label then shows a formatted zero duration.
        long nTicks = 0;
        RankUserItem rankUserItem = Singleton<RankingManager>.Instance.GetMyItem(TableHeader.Enum_RankingType.Challenge, periodNumber);

        if (rankUserItem != null)
        {
            nTicks = rankUserItem.GetCallengeClearTicks();
        }

        // TimeSpan ticks are 100-nanosecond units, so 600,000,000 ticks is one minute.
        System.TimeSpan playTime = new System.TimeSpan(nTicks);

        labelRecord.text = Singleton<GlobalData>.Instance.GetChallengeRecordTime(playTime);
    }

    protected override void OnOut()
    {
        base.OnOut();

    }

	protected override void OnEventEscape()
    {
        // Escape only acts while the OK button is active in the hierarchy, so a hidden button
        // cannot be triggered this way.
        if (btnOk.activeInHierarchy)
        {
            OnClickBtn(btnOk);
        }
    }

	void OnClickBtn(GameObject btn)
    {
        // The click sound plays for any button routed here, before the button is checked.
        MonoSingleton<SoundManager>.Instance.PlayBtnSE();
        
        if(btn == btnOk)
        {
            Out();
        }
    }
}
