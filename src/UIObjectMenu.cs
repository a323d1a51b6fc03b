/*
 * Menu bar whose buttons each stand for an ActType. Clicks pass through an optional callback, and
 * then ChangeBaseState opens the Equipment, Shop or MailBox panel. The static m_activatedState,
 * which persists across instances, records which base panel is open. The per-instance
 * m_activatedType only drives the button highlight. The gift badge shows the number of gifts held
 * in GlobalData.
 */
using System;
using UnityEngine;

public class UIObjectMenu : MonoBehaviour
{
	[Serializable]
	private class BtnData
	{
		public ActType actType;

		public GameObject btn;

		public GameObject objActivated;
	}

	public enum ActType
	{
		All,
		MainMenu,
		MailBox,
		Equipment,
		Shop
	}

	[SerializeField]
	private GameObject objGiftboxBadge;

	[SerializeField]
	private UILabel labelGiftboxBadge;

	[SerializeField]
	private GameObject objOffline;

	[SerializeField]
	private BtnData[] btnData;

	private Func<ActType, bool> m_callbackClick;

	private ActType m_activatedType;

	/// <summary>
	/// Shared by every menu instance; ResetState puts it back to MainMenu.
	/// </summary>
	private static ActType m_activatedState;

	public static void ResetState()
	{
		m_activatedState = ActType.MainMenu;
	}

	private void Awake()
	{
		for (int i = 0; i < btnData.Length; i++)
		{
			UIEventListener.Get(btnData[i].btn).onClick = OnClickBtn;
		}
		SetGiftboxBadge();
		// The offline marker is shown only when not in net play.
		if (VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsNetPlay())
		{
			objOffline.SetActive(false);
		}
		else
		{
			objOffline.SetActive(true);
		}
	}

	private void OnEnable()
	{
		// The badge is refreshed on enable only while the mailbox is the active type.
		if (m_activatedType == ActType.MailBox)
		{
			SetGiftboxBadge();
		}
	}

	public void SetActType(ActType type)
	{
		m_activatedType = type;
		for (int i = 0; i < btnData.Length; i++)
		{
			if (!(btnData[i].objActivated == null))
			{
				btnData[i].objActivated.SetActive(btnData[i].actType == type);
			}
		}
	}

	public void SetMenuClickEvent(Func<ActType, bool> action)
	{
		m_callbackClick = action;
	}

	public void SetBackState()
	{
		BtnData btnData = null;
		for (int i = 0; i < this.btnData.Length; i++)
		{
			if (this.btnData[i].actType == ActType.MainMenu)
			{
				btnData = this.btnData[i];
				break;
			}
		}
		// Simulates a click on the first MainMenu button, but only when that button is visible in
		// the hierarchy.
		if (btnData != null && btnData.btn.activeInHierarchy)
		{
			OnClickBtn(btnData.btn);
		}
	}

	public void SetGiftboxBadge()
	{
		if (!(objGiftboxBadge == null))
		{
			if (Singleton<GlobalData>.Instance.GiftData.list.Count > 0)
			{
				objGiftboxBadge.SetActive(true);
				labelGiftboxBadge.text = $"{Singleton<GlobalData>.Instance.GiftData.list.Count}";
			}
			else
			{
				objGiftboxBadge.SetActive(false);
			}
		}
	}

	public void DisableGiftboxBadge()
	{
		objGiftboxBadge.SetActive(false);
	}

	public static bool IsMenuActivated()
	{
		bool result = false;
		// Only MailBox, Equipment and Shop count as an open menu; All and MainMenu return false.
		switch (m_activatedState)
		{
		case ActType.MailBox:
		case ActType.Equipment:
		case ActType.Shop:
			result = true;
			break;
		}
		return result;
	}

	public static void ChangeBaseState(ActType type)
	{
		// MainMenu and All match no case, so they change nothing.
		switch (type)
		{
		case ActType.Equipment:
		{
			m_activatedState = type;
			PanelEquipment panel2 = Singleton<PopupUI>.Instance.GetPanel<PanelEquipment>("PanelEquipment");
			UIPopupPanelManager.PlayPopup(panel2, hide_prev: true);
			panel2.SetItemDetailData();
			break;
		}
		case ActType.Shop:
		{
			m_activatedState = type;
			PanelPopupShop panel = Singleton<PopupUI>.Instance.GetPanel<PanelPopupShop>("PanelShopBack");
			panel.Show(TableHeader.Enum_ShopCategoryType.MAX, false);
			break;
		}
		case ActType.MailBox:
		{
			m_activatedState = type;
			PanelPopupMailBox panel3 = Singleton<PopupUI>.Instance.GetPanel<PanelPopupMailBox>("PanelPopupMailBox");
			UIPopupPanelManager.PlayPopup(panel3, hide_prev: true);
			break;
		}
		}
	}

	private void OnClickBtn(GameObject btn)
	{
		MonoSingleton<SoundManager>.Instance.PlayBtnSE(btn);
		for (int i = 0; i < btnData.Length; i++)
		{
			// Clicking the button of the already-highlighted type is ignored. The highlight itself
			// changes only through SetActType.
			if (!(btnData[i].btn != btn) && m_activatedType != btnData[i].actType)
			{
				bool flag = true;
				if (m_callbackClick != null)
				{
					// Without a callback, a click is treated as accepted.
					flag = m_callbackClick(btnData[i].actType);
				}
				if (btnData[i].actType == ActType.MainMenu)
				{
					// A refused return to MainMenu reopens the panel recorded in m_activatedState.
					// For other types the callback result is not used.
					if (!flag)
					{
						ChangeBaseState(m_activatedState);
					}
					else
					{
						m_activatedState = ActType.MainMenu;
					}
				}
				else
				{
					ChangeBaseState(btnData[i].actType);
				}
				break;
			}
		}
	}
}
