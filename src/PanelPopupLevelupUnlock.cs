/*
 * Shows the items unlocked by a level-up as a row of up to objIcon.Length icons and opens the
 * equipment panel for one of them. OnIn reads the unlock list from GlobalData before calling
 * SetUnlockItemList, shows one icon per entry, hides the rest, and positions the visible ones with
 * SetIconAlign. Icon textures arrive asynchronously through OnSetIcon. A click on the shop button
 * or an icon opens PanelEquipment on the matching item and closes this popup.
 */
using System.Collections.Generic;
using UnityEngine;
using TableHeader;
using I2.Loc;
using NetworkCommon;

public class PanelPopupLevelupUnlock : PanelPopupLevelup
{
	[SerializeField] private GameObject btnShop = default;
	[SerializeField] private GameObject[] objIcon = default;
	[SerializeField] private UITexture[] texIcon = default;

	/// <summary>
	/// Filled in OnIn; OnClickBtn and OnSetIcon index it with the same positions as objIcon and
	/// texIcon.
	/// </summary>
	private List<TableHeader_ItemBase> m_listData = new List<TableHeader_ItemBase>();

	protected override void OnAwake()
	{
		base.OnAwake();

		UIEventListener.Get(btnShop).onClick = OnClickBtn;

		for(int i=0; i<objIcon.Length; i++)
		{
			UIEventListener.Get(objIcon[i]).onClick = OnClickBtn;
		}
	}

	protected override void OnIn(bool isFirstCall)
	{
		base.OnIn(isFirstCall);

		m_listData = Singleton<GlobalData>.Instance.GetUnlockItemList();
		Singleton<GlobalData>.Instance.SetUnlockItemList();

		// Entries beyond the number of icon slots are not shown.
		int count = Mathf.Min(m_listData.Count, objIcon.Length);

		for(int i=0; i<objIcon.Length; i++)
		{
			if(i < count)
			{
				objIcon[i].SetActive(true);
				MonoSingleton<ResourceManager>.Instance.GetImage(ResourceManager.ObjType.ItemIcons, m_listData[i].IconID, OnSetIcon, 1, (int)m_listData[i].EquipType);
			}
			else
			{
				objIcon[i].SetActive(false);
			}
		}

		SetIconAlign(count);
	}
	
	protected override void OnOut()
	{
		base.OnOut();
	}
	
	private void OnClickBtn(GameObject btn)
	{
		if(btn == btnShop)
		{
			MonoSingleton<SoundManager>.Instance.PlayBtnSE();

			VolatileMonoSingleton<PhaseManager>.Instance_noneCreate.ChangePhase(CommonDefines.Phase.PvPSelect);
			PanelEquipment resultPanel = Singleton<PopupUI>.Instance.GetPanel<PanelEquipment>("PanelEquipment");
			UIPopupPanelManager.PlayPopup(resultPanel, true);

			// During the equipment tutorial no item is preselected.
			if(Singleton<TutorialManager>.Instance.IsNeedPlayTutorial(TutorialManager.Type.Equipment) == false)
			{
				resultPanel.SetItemId(m_listData[0].ID);
			}
			resultPanel.SetItemDetailData();
			
			Out();
		}

		for(int i=0; i<objIcon.Length; i++)
		{
			if(objIcon[i] == btn)
			{
				PanelEquipment resultPanel = Singleton<PopupUI>.Instance.GetPanel<PanelEquipment>("PanelEquipment");
				UIPopupPanelManager.PlayPopup(resultPanel, true);

				if(Singleton<TutorialManager>.Instance.IsNeedPlayTutorial(TutorialManager.Type.Equipment) == false)
				{
					resultPanel.SetItemId(m_listData[i].ID);
				}
				resultPanel.SetItemDetailData();

				Out();
			}
		}
	}

	private void OnSetIcon(bool is_default, Texture2D tex)
	{
		// Textures can arrive in any order, so each one is matched by name against every entry's
		// IconID after the '#'. For example, IconID "x#y" matches a texture named "y".
		for(int i=0, max=m_listData.Count; i<max; i++)
		{
			string[] temp = m_listData[i].IconID.Split('#');
			if(string.Compare(temp[1], tex.name) == 0)
			{
				texIcon[i].mainTexture = tex;
			}
		}
	}

	private void SetIconAlign(int count)
	{
		// Icons are 138 units apart and centred on zero. For count 2 they sit at -69 and 69. Any
		// other count leaves positions unchanged.
		if(count == 1)
		{
			objIcon[0].transform.localPosition = new Vector3(0, 0, 0);
		}
		else if(count == 2)
		{
			objIcon[0].transform.localPosition = new Vector3(-69, 0, 0);
			objIcon[1].transform.localPosition = new Vector3(69, 0, 0);
		}
		else if(count == 3)
		{
			objIcon[0].transform.localPosition = new Vector3(-138, 0, 0);
			objIcon[1].transform.localPosition = new Vector3(0, 0, 0);
			objIcon[2].transform.localPosition = new Vector3(138, 0, 0);
		}
	}
}
