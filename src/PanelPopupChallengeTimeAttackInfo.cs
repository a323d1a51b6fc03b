/*
 * Info popup for one challenge stage. SetData stores the stage row, a 1-based index and the
 * period, then shows either the mission text, once the user's challenge has a start time, or the
 * start prompt. Start sends a single-play start request unless the period's rank property needs a
 * refresh, in which case a message closes the popup.
 */
using UnityEngine;
using NetworkCommon;
using TableHeader;
using static CommonDefines;
using I2.Loc;

public class PanelPopupChallengeTimeAttackInfo : UINetPopupPanel
{
	[SerializeField]
	GameObject btnExit = null;
	[SerializeField]
	GameObject btnStart = null;
	[SerializeField]
	UILabel labelStage = null;
	[SerializeField]
	GameObject objMissionStart = null;
	[SerializeField]
	GameObject objMission = null;
	[SerializeField]
	UILabel labelMissionDesc = null;

	[SerializeField]
	UIObjectTimeRecord scriptRecord = null;

	[SerializeField]
	UISprite sprIconTicket = null;

	[SerializeField]
	GameObject objIconTicket2 = null;

	TableHeader_ChallengeData m_challengeData;
	int m_stageIndex;
	int m_period;
	/// <summary>
	/// Blocks both buttons after a start request; only OnIn and OnFocus clear it.
	/// </summary>
	bool m_buttonBlock = false;

	#region Func
	protected override void OnAwake()
	{
		base.OnAwake();

		UIEventListener.Get(btnExit).onClick = OnClickBtn;
		UIEventListener.Get(btnStart).onClick = OnClickBtn;
	}

	protected override void OnIn(bool isFirstCall)
	{
		base.OnIn(isFirstCall);

		// Resets the ticket icons that a previous Start press changed.
		sprIconTicket.alpha = 1;
		objIconTicket2.SetActive(false);

		m_buttonBlock = false;
	}

	protected override void OnFocus()
	{
		base.OnFocus();

		m_buttonBlock = false;
	}

	protected override void OnOut()
	{
		base.OnOut();
	}

	public void SetData(TableHeader_ChallengeData data, int index, int period)
	{
		// Stored 1-based for display; the start request converts it back with m_stageIndex - 1.
		m_stageIndex = index + 1;
		m_challengeData = data;
		m_period = period;

		labelStage.text = m_stageIndex.ToString();

		RankUserItem item = Singleton<RankingManager>.Instance.GetMyItem(Enum_RankingType.Challenge, m_period);
		if (item != null && item.GetStartTimeTicks() > 0)
		{
			objMission.SetActive(true);
			objMissionStart.SetActive(false);
			// The localized ClearDesc term is filled with ClearConditionValue1 and
			// ConstraintValue, in that order.
			labelMissionDesc.text = string.Format(
					LocalizationManager.GetTermTranslation(data.ClearDesc),
					data.ClearConditionValue1, data.ConstraintValue);
		}
		else
		{
			objMission.SetActive(false);
			objMissionStart.SetActive(true);
		}

		scriptRecord.SetData();
	}

	protected override void OnEventEscape()
	{
		if(btnExit.activeInHierarchy)
			OnClickBtn(btnExit);
	}

	#endregion

	#region Event
	void OnClickBtn(GameObject btn)
	{
		if (btn == btnExit && !m_buttonBlock)
		{
			MonoSingleton<SoundManager>.Instance.PlayBtnSE(btn);
			Out();
		}
		else if (btn == btnStart && !m_buttonBlock)
		{
			if (Singleton<RankingManager>.Instance.NeedRankProperty(Enum_RankingType.Challenge, m_period) == false)
			{
				MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.UI_TIMERACE_ENTRYFEE);
				objIconTicket2.SetActive(true);

				// Stores the challenge row ID here, not the stage index.
				Singleton<GlobalData>.Instance.selected_stage_index = m_challengeData.ID;
				Singleton<GameObjectNetworkFrame>.Instance.SendSingleStart(TableHeader.Enum_SinglePlayType.Challenge, m_challengeData.ID, m_stageIndex - 1);

				m_buttonBlock = true;
			}
			else
			{
				PanelPopupMessage scriptMessage	= Singleton<PopupUI>.Instance.GetPanel<PanelPopupMessage>("PanelPopupMessage");
				scriptMessage.SetData(CommonDefines.MessageType.OK, LocalizationManager.GetTermTranslation("MessageBox_TimeRaceRankingResetTitle"), LocalizationManager.GetTermTranslation("MessageBox_TimeRaceRankingReset"), CallbackResetStage);
				UIPopupPanelManager.PlayPopup(scriptMessage);
			}
		}
	}

	void CallbackResetStage()
	{
		Out();
	}

	#endregion
}
