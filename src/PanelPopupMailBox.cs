/*
 * Mailbox popup that lists gifts from GlobalData.GiftData in a wrapping scroll view and claims
 * them through the network frame. Activate builds a sorted RewardData array for each gift id into
 * m_dicRewards, and OnUpdateItem hands those arrays to the recycled row items. A claim sends
 * RequestRecvGift. OnRecvGiftResult then refreshes the list, shows a result popup and drops that
 * gift's cached rewards. The friend-gift tab only shows a fixed empty state. While the panel is
 * open, the Timer coroutine refreshes the stamina countdown every frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using TableHeader;
using MIMEDOR.Client.Lobby.UI;

public class PanelPopupMailBox : UIPopupPanelAttach
{
	private enum Type
	{
		FriendGift, //친구선물
		Mail,
		Max
	}

	[System.Serializable]
	private class BadgeData
	{
		public GameObject objRoot = default;
		public UILabel labelCount = default;

		/// <summary>
		/// A count of zero hides the badge, and counts above 99 are shown as "99+".
		/// </summary>
		public void SetData(int count)
		{
			if(count == 0)
			{
				objRoot.SetActive(false);
			}
			else
			{
				objRoot.SetActive(true);


				if(count <= 99)
				{
					labelCount.text = count.ToString();
				}
				else
				{
					labelCount.text = string.Format("{0}+", 99);
				}
			}
		}
	}

	public enum RewardDataType
	{
		Icon = 0,
		Text,
		Icons
	}

	/// <summary>
	/// One reward line of a gift; sorting_index orders the lines inside CalcRewards.
	/// </summary>
	public class RewardData
	{
		const int SORTING_ORDER_VALUE = 10;
		public Enum_ItemType type = Enum_ItemType.Max;
		public int id = 0;
		public int count = 0;
		public int sorting_index = 0;

		public KeyValuePair<int, int>[] package_data = null;

		/// <summary>
		/// Builds a reward from an item table id. sorting_index is a sub-rank plus a category times
		/// 10. The sub-rank is EquipType for equipment, the effect type for other non-package
		/// items, and 0 for packages. Cash items always use category 2 and consumables category 3.
		/// Other types use their enum value. An id missing from the table keeps type Max and gets
		/// Max's value times 10.
		/// </summary>
		public static RewardData GetEmpty(int id, int count)
		{
			RewardData data = new RewardData
			{
				id = id,
				count = count,
				type = Enum_ItemType.Max,
				sorting_index = 0,
			};

			TableHeader_ItemBase item_base = TableManager.GetData<TableHeader_ItemBase>(TableManager.TableType.ItemBase, id);
			if(item_base != null)
			{
				data.type = item_base.ItemType;
				if(item_base.ItemType == Enum_ItemType.Package)
				{
					TableHeader_ItemDetail_Package package_data = TableManager.GetData<TableHeader_ItemDetail_Package>(TableManager.TableType.ItemDetail_Package, id);
					if(package_data != null)
					{
						// Packages keep their contents so OnRecvGiftResult can list each contained
						// item separately.
						data.package_data = CommonDefines.GetItemIDandCounts(package_data.ItemIDAndCounts);
					}
				}
				else if(item_base.ItemType == Enum_ItemType.Equipment)
				{
					data.sorting_index = (int)item_base.EquipType;
				}
				else
				{
					TableHeader_ItemEffect item_effect = TableManager.GetData<TableHeader_ItemEffect>(TableManager.TableType.ItemEffect, item_base.EffectID);
					if(item_effect != null)
					{
						data.sorting_index = (int)item_effect.EffectType;
					}
				}
			}

			var index = (int)data.type;

            switch (data.type)
            {
				case Enum_ItemType.Cash:
					index = 2;
					break;
				case Enum_ItemType.ConsumableItem:
					index = 3;
					break;
            }

			data.sorting_index += index * SORTING_ORDER_VALUE;
			return data;
		}

		/// <summary>
		/// Currency-style rewards with no table id: cash ranks 20 and consumables 30, matching the
		/// categories used by the id-based overload. Other types get their enum value times 10.
		/// </summary>
		public static RewardData GetEmpty(Enum_ItemType type, int count)
		{
			RewardData data = new RewardData
			{
				id = 0,
				count = count,
				type = type,
				sorting_index = 0,
				package_data = null,
			};

			switch(type)
            {
				case Enum_ItemType.Cash:
					data.sorting_index = 20;
					break;
				case Enum_ItemType.ConsumableItem:
					data.sorting_index = 30;
					break;
				default:
					data.sorting_index = (int)type * SORTING_ORDER_VALUE;
					break;
			}
			
			return data;
		}
	}

	[SerializeField] private UIToggle tabFriendGift = default;
	[SerializeField] private UIToggle tabInbox = default;

	[SerializeField] private GameObject rootGiftCounts = default;
	[SerializeField] private UILabel labelGiftCount = default;

	[SerializeField] private GameObject objEmptyNoti = default;

	[SerializeField] private CustomUIWrapContent wrapContent = default;

	[SerializeField]
	private BadgeData[] badgeData = default;

	private List<UIObjectMailboxItem> m_listChilds = new List<UIObjectMailboxItem>();

	/// <summary>
	/// Keyed by gift id; filled by Activate(Mail), read by OnUpdateItem and emptied on tab switch,
	/// claim result and OnOut.
	/// </summary>
	Dictionary<long, RewardData[]> m_dicRewards = new Dictionary<long, RewardData[]>();

	protected override void OnAwake()
	{
		base.OnAwake();
		
		UIEventListener.Get(tabFriendGift.gameObject).onClick = OnClickTab;
		UIEventListener.Get(tabInbox.gameObject).onClick = OnClickTab;

		wrapContent.onInitializeItem = OnUpdateItem;

		// Every child of the wrap content is expected to carry a UIObjectMailboxItem so OnOut can
		// clear it.
		Transform listChild = wrapContent.transform;
		for (int i = 0, max = listChild.childCount; i < max; i++)
		{
			m_listChilds.Add(listChild.GetChild(i).GetComponent<UIObjectMailboxItem>());
		}
		GetAttachedScript<UIObjectProfile>("ItemBarMain").SetVisualSet(UIObjectProfile.VisualSet.TicketSet);

		GetAttachedScript<UIObjectMenu>("ItemBarBottom").SetActType(UIObjectMenu.ActType.MailBox);
		GetAttachedScript<UIObjectMenu>("ItemBarBottom").SetMenuClickEvent(ClickBottomMenu);
	}

	protected override void OnIn(bool isFirstCall)
	{
		base.OnIn(isFirstCall);

		GetAttachedScript<UIObjectProfile>("ItemBarMain").SetData(Singleton<UserManager>.Instance.LocalUser);
		GetAttachedScript<UIObjectMenu>("ItemBarBottom").DisableGiftboxBadge();
		Activate(Type.Mail);

		// Started by name so that StopCoroutine("Timer") in OnOut can stop it.
		StartCoroutine("Timer");
	}

	protected override void OnFocus()
	{
		base.OnFocus();

		GetAttachedScript<UIObjectProfile>("ItemBarMain").SetData(Singleton<UserManager>.Instance.LocalUser);
	}

	protected override void OnOut()
	{
		base.OnOut();

		for (int i = 0, max = m_listChilds.Count; i < max; i++)
		{
			m_listChilds[i].Clear();
		}

		m_dicRewards.Clear();
		StopCoroutine("Timer");
	}

	protected override void OnEventEscape()
	{
		GetAttachedScript<UIObjectMenu>("ItemBarBottom").SetBackState();
	}


	/// <summary>
	/// Runs once per frame. The remaining time is the cycle length minus the time since
	/// StaminaTime. For a 10-minute cycle with 3 minutes elapsed, the label shows 7 minutes. The
	/// countdown is shown only while a stamina time is set and stamina is below Stamina_Max.
	/// </summary>
	IEnumerator Timer()
	{
		while (true)
		{
			if (Singleton<UserManager>.Instance_noneCreate.LocalUser.playerData.NeedStaminaUpdate())
			{
				Singleton<GameObjectNetworkFrame>.Instance.RequestStamina();
			}

			if (Singleton<UserManager>.Instance_noneCreate.LocalUser.playerData.StaminaTime != default(System.DateTime))
			{
				var stamina_cycle_time = TableManager.GetData<TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "Stamina_Cycle_Time");
				TimeSpan recoverTime = NetworkCommon.StaticUtil.StringToTimeSpan(stamina_cycle_time.Value1);
				System.TimeSpan staminaTime = new System.TimeSpan(recoverTime.Ticks - (Singleton<GlobalData>.Instance.GetServerTime().Ticks - Singleton<UserManager>.Instance_noneCreate.LocalUser.playerData.StaminaTime.Ticks));

				var max_stamina = TableManager.GetData<TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "Stamina_Max");
				if (Singleton<UserManager>.Instance_noneCreate.LocalUser.playerData.StaminaTime.Ticks > 0 && Singleton<UserManager>.Instance_noneCreate.LocalUser.playerData.Stamina < int.Parse(max_stamina.Value1))
				{
					GetAttachedScript<UIObjectProfile>("ItemBarMain").SetStaminaTimer(true, staminaTime);
				}
				else
				{
					GetAttachedScript<UIObjectProfile>("ItemBarMain").SetStaminaTimer(false, default(System.TimeSpan));
				}
			}
			else
			{
				GetAttachedScript<UIObjectProfile>("ItemBarMain").SetStaminaTimer(false, default(System.TimeSpan));
			}
			yield return null;
		}
	}

	long GetRecentTime(Type type)
	{
		return 0;
	}

	/// <summary>
	/// Switches the tab and rebuilds the list contents. The mail case caches rewards for every
	/// gift. Dictionary.Add throws if two gifts share an id.
	/// </summary>
	private void Activate(Type type)
	{
		switch (type)
		{
			case Type.Mail:
				rootGiftCounts.SetActive(false);
				tabFriendGift.value = false;
				List<NetworkCommon.GiftInfo> gift_list = Singleton<GlobalData>.Instance.GiftData.list;

				m_dicRewards.Clear();

				for (int i = 0, max = gift_list.Count; i < max; i++)
				{
					RewardData[] data = CalcRewards(gift_list[i]);
					m_dicRewards.Add(gift_list[i].id, data);
				}

				wrapContent.ResetContents(gift_list.Count);
				break;
			case Type.FriendGift:
				rootGiftCounts.SetActive(true);
				tabFriendGift.value = true;
				// The friend tab has no data source here, so it always shows 00/50 and an empty
				// list.
				labelGiftCount.text = string.Format("{0:d2}/{1}", 0, 50);
				objEmptyNoti.SetActive(true);

				m_dicRewards.Clear();

				wrapContent.ResetContents(0);
				break;
		}

		// Keeps the two tab toggles mutually exclusive after either branch.
		tabInbox.value = !tabFriendGift.value;

		UpdateBadgeCounts();
	}

	private void UpdateBadgeCounts()
	{
		List<NetworkCommon.GiftInfo> gift_list = Singleton<GlobalData>.Instance.GiftData.list;

		// The empty notice follows the mail count only on the mail tab. The friend tab set it
		// visible in Activate.
		if (!tabFriendGift.value)
			objEmptyNoti.SetActive(gift_list.Count == 0);
		badgeData[(int)Type.Mail].SetData(gift_list.Count);

		badgeData[(int)Type.FriendGift].SetData(0);
	}

	private RewardData[] GetRewardItems(long id)
	{
		// Returns null for gifts with no cached rewards, such as after a tab switch or OnOut
		// cleared the dictionary.
		if (!m_dicRewards.ContainsKey(id))
		{
			return null;
		}
		return m_dicRewards[id];
	}

	/// <summary>
	/// Currency rewards are added first and table items after, then all are sorted by
	/// sorting_index. List.Sort is not stable, so lines with equal ranks may change order.
	/// </summary>
	private RewardData[] CalcRewards(NetworkCommon.GiftInfo gift)
	{
		List<RewardData> list_data = new List<RewardData>();

		if (gift.cash > 0)
		{
			RewardData reward_data = RewardData.GetEmpty(Enum_ItemType.Cash, gift.cash);
			list_data.Add(reward_data);
		}
		if (gift.chip > 0)
		{
			RewardData reward_data = RewardData.GetEmpty(Enum_ItemType.Chip, gift.chip);
			list_data.Add(reward_data);
		}
		if (gift.stamina > 0)
		{
			RewardData reward_data = RewardData.GetEmpty(Enum_ItemType.Stamina, gift.stamina);
			list_data.Add(reward_data);
		}

		KeyValuePair<int, int>[] items = CommonDefines.GetItemIDandCounts(gift.itemTableIdAndCounts);
		if(items != null)
        {
			for (int i = 0, max = items.Length; i < max; i++)
			{
				RewardData reward_data = RewardData.GetEmpty(items[i].Key, items[i].Value);
				list_data.Add(reward_data);
			}
		}

		list_data.Sort((left, right) => {
			return left.sorting_index.CompareTo(right.sorting_index);
		});

		return list_data.ToArray();
	}


	void OnUpdateItem(GameObject go, int wrapIndex, int realIndex)
	{
		List<NetworkCommon.GiftInfo> gift_list = Singleton<GlobalData>.Instance.GiftData.list;

		if (gift_list.Count == 0)
			return;

		int index = 0;
		// The wrap content can pass negative indices while scrolling, so they are wrapped into
		// range. With 5 gifts, realIndex -7 gives 7 % 5 = 2, then (5 - 2) % 5 = 3.
		if (realIndex < 0)
		{
			index = (-realIndex) % gift_list.Count;
			index = (gift_list.Count - index) % gift_list.Count;
		}
		else
			index = realIndex % gift_list.Count;

		var script = go.GetComponent<UIObjectMailboxItem>();
		if (script != null)
		{
			var gift_info = gift_list[index];
			script.Clear();
			script.Activate(gift_info, GetRewardItems(gift_info.id), OnActionExecute);
		}
	}

	void OnActionExecute(UIObjectMailboxItem item, bool is_get)
	{
		MonoSingleton<SoundManager>.Instance.PlayBtnSE();
		// Only a claim sends a request; other actions just play the button sound.
		if (is_get)
		{
			Singleton<GameObjectNetworkFrame>.Instance.RequestRecvGift(item.GiftID);
		}
	}

	bool ClickBottomMenu(UIObjectMenu.ActType type)
	{
		UIPopupPanelManager.CloseCurrLevel();

		return true;
	}

	void OnClickTab(GameObject obj)
	{
		MonoSingleton<SoundManager>.Instance.PlayBtnSE();
		if (obj == tabFriendGift.gameObject)
		{
			Activate(Type.FriendGift);
		}
		else
		{
			Activate(Type.Mail);
		}
	}

	void AddTempPaybackData(List<NetworkCommon.PaybackInfo> list, int id, int count)
    {
		// Items already in the list are not added again. Because the server's payback entries go
		// in first, they take precedence over locally built ones with the same item id.
		if (list.Find(r => r.itemID == id) != null)
			return;

		NetworkCommon.PaybackInfo paybackInfo = new NetworkCommon.PaybackInfo
		{
			itemID = id,
			giveCount = (short)count,
			paybackChip = 0,
			paybackCount = 0
		};

		list.Add(paybackInfo);
	}

	[NetworkCommon.ProtocolMethod(NetworkCommon.GS2CProtocol.RecvGiftResult, NetworkCommon.eMethodSequence.Fourth)]
	private void OnRecvGiftResult(NetworkCommon.Pack_RewardItems packet)
	{
		List<NetworkCommon.GiftInfo> gift_list = Singleton<GlobalData>.Instance.GiftData.list;
		// The gift list in GlobalData is expected to be updated already, so the row count is
		// refreshed before any popup opens.
		wrapContent.ResetContents(gift_list.Count);


		switch (packet.errCode)
		{
			case NetworkCommon.ErrCode.ErrorNone:
				MonoSingleton<SoundManager>.Instance.PlayClip(AttachedSoundData.UI_RECEIVE);

				RewardData[] pack_data = GetRewardItems(packet.rewardID);
				bool is_custom_popup = false;
				if(pack_data != null)
                {
					// Several rewards or a package need the payback-style popup that lists each
					// item.
					if(pack_data.Length > 1 || pack_data[0].type == Enum_ItemType.Package)
                    {
						is_custom_popup = true;
					}
				}


				// This path also runs when pack_data is null, for example when the rewards were
				// cleared by OnOut. The later loop skips a null value.
				if (packet.paybackInfos.Count == 0 && is_custom_popup == false)
				{
					var item_popup_panel = Singleton<PopupUI>.Instance.GetPanel<PanelPopupGetItem>("PanelPopupItem");
					item_popup_panel.SetData(pack_data);
					item_popup_panel.SetTitle(I2.Loc.LocalizationManager.GetTermTranslation("Congratulations!"));
					UIPopupPanelManager.PlayPopup(item_popup_panel);
					break;
				}

				List<NetworkCommon.PaybackInfo> paybackList = new List<NetworkCommon.PaybackInfo>();
				paybackList.AddRange(packet.paybackInfos);

				for (int i = 0, max = pack_data == null ? 0 : pack_data.Length; i < max; i++)
				{
					if (pack_data[i].package_data == null)
					{
						AddTempPaybackData(paybackList, pack_data[i].id, pack_data[i].count);
					}
					else
                    {
						for (int j = 0, len = pack_data[i].package_data.Length; j < len; j++)
						{
							AddTempPaybackData(paybackList, pack_data[i].package_data[j].Key, pack_data[i].package_data[j].Value);
						}
					}
				}
				// Two or more entries use the list popup; a single entry uses the single-item
				// popup.
				string panelName = paybackList.Count >= 2 ? "PanelPopupItemList" : "PanelPopupItemMax";
				var popup = Singleton<PopupUI>.Instance.GetPanel<PanelPopupPaybackGift>(panelName);
				popup.SetData(paybackList);
				UIPopupPanelManager.PlayPopup(popup);
				break;
			case NetworkCommon.ErrCode.GiftHasExpired:
				var popupPanel = Singleton<PopupUI>.Instance.GetPanel<PanelPopupMessage>("PanelPopupMessage");
				popupPanel.SetData((CommonDefines.MessageType.OK), I2.Loc.LocalizationManager.GetTermTranslation("MailBox_RewardExpiredTitle"), I2.Loc.LocalizationManager.GetTermTranslation("MailBox_RewardExpired"), (Callback)null);
				UIPopupPanelManager.PlayPopup(popupPanel);
				break;
		}
		
		// Runs for every result code, so the claimed gift's rewards are dropped even on failure.
		m_dicRewards.Remove(packet.rewardID);

		UpdateBadgeCounts();
	}

	[NetworkCommon.ProtocolMethod(NetworkCommon.GS2CProtocol.PlayerData, NetworkCommon.eMethodSequence.Fourth)]
	private void OnLocalPlayerData()
	{
		GetAttachedScript<UIObjectProfile>("ItemBarMain").SetData(Singleton<UserManager>.Instance.LocalUser);
	}
	

	[NetworkCommon.ProtocolMethod(NetworkCommon.GS2CProtocol.GiftInfos, NetworkCommon.eMethodSequence.Second)]
	void OnRewardGiftInfos(NetworkCommon.Pack_Gift packet)
	{
		// A gift list update rebuilds the rows only when the mail tab is showing; otherwise only
		// the badges change.
		if (!tabFriendGift.value)
			Activate(Type.Mail);
		else
			UpdateBadgeCounts();
	}
}
