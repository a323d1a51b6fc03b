/*
 * Shows one mailbox gift row. Activate stores the gift and its rewards, fills one reward display,
 * shows a localized message and starts a countdown that ticks once a second until the gift
 * expires. The get button reports back through the stored callback. Clear stops the timer and
 * empties the row so it can be reused.
 */
using System;
using UnityEngine;

public class UIObjectMailboxItem : MonoBehaviour
{
	private const string EMPTY_PROFILE_IMG = "StageBackClear";

	private static Color TIME_COLOR = new Color(1f, 0.84705883f, 0.17254902f);

	[SerializeField]
	private UILabel labelRemainTime;

	[SerializeField]
	private UILabel labelMsg;

	[SerializeField]
	private GameObject btnGet;

	[SerializeField]
	private UITexture texPhoto;

	[SerializeField]
	private UIObjectMailReward[] scriptReward;

	private NetworkCommon.GiftInfo m_giftData;

	private PanelPopupMailBox.RewardData[] m_rewardItems;

	private Action<UIObjectMailboxItem, bool> m_actionExecute;

	/// <summary>
	/// Returns 0 while no gift is assigned.
	/// </summary>
	public long GiftID
	{
		get
		{
			return (m_giftData != null) ? m_giftData.id : 0;
		}
	}

	private void Awake()
	{
		if (btnGet != null)
		{
			UIEventListener.Get(btnGet).onClick = OnClickBtn;
		}
	}

	private void Start()
	{
	}

	public void Activate(NetworkCommon.GiftInfo data, PanelPopupMailBox.RewardData[] rewards, Action<UIObjectMailboxItem, bool> action)
	{
		m_giftData = data;
		m_rewardItems = rewards;
		// Stops any countdown left from an earlier gift so repeated Activate calls never run two
		// timers.
		CancelInvoke("IvkUpdateTime");
		// A null gift leaves the row blank; the callback is not touched.
		if (data == null)
		{
			m_rewardItems = null;
			return;
		}
		SetRewardData();
		texPhoto.mainTexture = Resources.Load("Default/ProfileNorronor") as Texture2D;
		m_actionExecute = action;
		labelRemainTime.color = TIME_COLOR;
		// A default ExpireDate means the gift has no expiry, so no timer is started.
		if (data.ExpireDate == default(DateTime))
		{
			labelRemainTime.text = "Permanent";
		}
		else
		{
			InvokeRepeating("IvkUpdateTime", 0f, 1f);
		}
		// A description of the form "key|arg" is translated by key and formatted with arg. A
		// description without '|' is translated as a whole. Only the first two parts are used.
		string[] array = data.description.Split('|');
		string text = string.Empty;
		text = ((array.Length <= 1) ? I2.Loc.LocalizationManager.GetTermTranslation(data.description) : string.Format(I2.Loc.LocalizationManager.GetTermTranslation(array[0]), array[1]));
		// Falls back to the raw description when the translation comes back empty.
		labelMsg.text = ((!string.IsNullOrEmpty(text)) ? text : data.description);
	}

	private void IvkUpdateTime()
	{
		// The expiry is converted to local time so it can be compared with DateTime.Now.
		TimeSpan timeSpan = m_giftData.ExpireDate.ToLocalTime() - DateTime.Now;
		// Once expired, the label turns red, shows the expired text and the repeating call stops
		// itself.
		if (timeSpan.TotalSeconds < 0.0)
		{
			labelRemainTime.color = Color.red;
			labelRemainTime.text = I2.Loc.LocalizationManager.GetTermTranslation("MailBox_RewardExpiredTitle");
			CancelInvoke("IvkUpdateTime");
		}
		else
		{
			labelRemainTime.text = Singleton<GlobalData>.Instance.GetEndinTime(timeSpan);
		}
	}

	private void SetRewardData()
	{
		if (m_rewardItems == null || m_rewardItems.Length == 0)
		{
			return;
		}
		PanelPopupMailBox.RewardDataType type;
		// Several rewards always use the Icons layout. A single Equipment, ConsumableItem or
		// Package reward uses Text, and any other single reward uses Icon.
		if (m_rewardItems.Length > 1)
		{
			type = PanelPopupMailBox.RewardDataType.Icons;
		}
		else
		{
			switch (m_rewardItems[0].type)
			{
			case TableHeader.Enum_ItemType.Equipment:
			case TableHeader.Enum_ItemType.ConsumableItem:
			case TableHeader.Enum_ItemType.Package:
				type = PanelPopupMailBox.RewardDataType.Text;
				break;
			default:
				type = PanelPopupMailBox.RewardDataType.Icon;
				break;
			}
		}
		// The enum value is cast to an array index, so scriptReward must be ordered to match
		// RewardDataType's integer values. Only the chosen display is filled here.
		scriptReward[(int)type].SetData(m_rewardItems);
	}

	public void Clear()
	{
		m_rewardItems = null;
		CancelInvoke("IvkUpdateTime");
		m_actionExecute = null;
		for (int i = 0; i < scriptReward.Length; i++)
		{
			scriptReward[i].Clear();
		}
		m_giftData = null;
		labelMsg.text = string.Empty;
	}

	private void OnClickBtn(GameObject obj)
	{
		// Does nothing once the row is cleared, so a click on an empty row fires no callback.
		if (m_giftData != null && obj == btnGet)
		{
			Utility.SafeInvoke(m_actionExecute, this, true);
		}
	}
}
