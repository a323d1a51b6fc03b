/*
 * Shows the reward list of the free or premium roulette, chosen by SetData. Panel ids come as a
 * comma-separated string from the last Roulette table row of the chosen type and are laid out two
 * per row in wrap content, whose row objects OnAwake gathers from the children. For the premium
 * roulette it also collects items flagged for preview and shows one at a time on a texture, with
 * left and right buttons cycling the index and playing a launch sound.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using TableHeader;

public class PanelPopupRouletteInfo : UINetPopupPanel
{
	/// <summary>
	/// Resource name of the texture loaded into texItemView on each open.
	/// </summary>
	const string TEX_NAME	= "UIRenderTex";

	[SerializeField] GameObject		objFreeInfo;
	[SerializeField] GameObject		objGoldInfo;

	// Info
	[SerializeField] CustomUIWrapContent wrapFreeContent;
	[SerializeField] CustomUIWrapContent wrapGoldContent;

	[SerializeField] GameObject btnFreeExit;
	[SerializeField] GameObject btnGoldExit;

	// Item View	
	[SerializeField] UITexture		texItemView;
	[SerializeField] UILabel		labelItemName;
	[SerializeField] UILabel[]		labelEffect1;
	[SerializeField] UILabel[]		labelEffect2;
	[SerializeField] GameObject[]	objStats;
	[SerializeField] UISprite[]		sprGauge;
	[SerializeField] GameObject		btnLeft;
	[SerializeField] GameObject		btnRight;

	/// <summary>
	/// Index into m_list_previewItem, wrapped at both ends by the left and right buttons.
	/// </summary>
	int m_previewItemIndex;

	/// <summary>
	/// Panels in table order, which OnUpdateItem indexes to pick each wrapped row's reward.
	/// </summary>
	List<TableHeader_RoulettePannel> m_listReward = new List<TableHeader_RoulettePannel>();
	List<TableHeader_ItemBase> m_list_previewItem = new List<TableHeader_ItemBase>();

	List<UIObjectRouletteInfo>	m_listFree = new List<UIObjectRouletteInfo>();
	List<UIObjectRouletteInfo>	m_listGold = new List<UIObjectRouletteInfo>();

	protected override void OnAwake()
	{
		base.OnAwake();

		UIEventListener.Get(btnFreeExit).onClick		= OnClickBtn;
		UIEventListener.Get(btnGoldExit).onClick		= OnClickBtn;
		UIEventListener.Get(btnLeft).onClick			= OnClickBtn;
		UIEventListener.Get(btnRight).onClick			= OnClickBtn;

		wrapFreeContent.onInitializeItem	= OnUpdateItem;
		wrapGoldContent.onInitializeItem	= OnUpdateItem;

		Transform tr = wrapFreeContent.transform;
		// Every child of the wrap content must carry UIObjectRouletteInfo, since rows are later
		// filled by position as m_listFree[ii/2].
		for(int ii=0; ii<tr.childCount; ++ii)
			m_listFree.Add(tr.GetChild(ii).GetComponent<UIObjectRouletteInfo>());

		tr = wrapGoldContent.transform;
		for(int ii=0; ii<tr.childCount; ++ii)
			m_listGold.Add(tr.GetChild(ii).GetComponent<UIObjectRouletteInfo>());

		// The starting row count equals the number of child rows; SetFreeItem and SetGoldItem
		// later reset it to the number of id pairs.
		wrapFreeContent.ResetContents(m_listFree.Count);
		wrapGoldContent.ResetContents(m_listGold.Count);
	}

	protected override void OnIn(bool isFirstCall)
	{
		base.OnIn(isFirstCall);

		texItemView.mainTexture			= Resources.Load(TEX_NAME) as Texture;
	}

	public void SetData(bool is_free_info)
	{
		if(is_free_info == true)
		{
			objFreeInfo.SetActive(true);
			objGoldInfo.SetActive(false);

			SetFreeItem();
		}
		else
		{
			objFreeInfo.SetActive(false);
			objGoldInfo.SetActive(true);

			SetGoldItem();
		}
	}

	protected override void OnOut()
	{
		base.OnOut();
	}

	protected override void OnEventEscape()
	{
		// Either exit button being visible lets Escape close the panel; both exits do the same
		// thing, so passing btnFreeExit covers the gold view too.
		if(btnGoldExit.activeInHierarchy == true || btnFreeExit.activeInHierarchy == true)
			OnClickBtn(btnFreeExit);
	}

	void OnClickBtn(GameObject btn)
	{
		if(btn == btnFreeExit)
		{
			MonoSingleton<SoundManager>.Instance.PlayBtnSE(btn);

			Out();
		}
		else if(btn == btnGoldExit)
		{
			MonoSingleton<SoundManager>.Instance.PlayBtnSE(btn);

			Out();
		}
		else if(btn == btnLeft)
		{
			--m_previewItemIndex;

			// Moving left from index 0 wraps to the last preview item, e.g. with 4 items 0 becomes
			// 3.
			if(m_previewItemIndex < 0)
				m_previewItemIndex = m_list_previewItem.Count - 1;

			SetPreviewItem(m_list_previewItem[m_previewItemIndex]);
			MonoSingleton<SoundManager>.Instance.PlayClip((m_list_previewItem[m_previewItemIndex].EquipType == Enum_EquipType.Arrow) ? AttachedSoundData.UI_LAUNCH_ARROW : AttachedSoundData.UI_LAUNCH_CHARGE);
		}
		else if(btn == btnRight)
		{
			++m_previewItemIndex;

			// Moving right past the last item wraps back to 0.
			if(m_previewItemIndex >= m_list_previewItem.Count)
				m_previewItemIndex = 0;

			SetPreviewItem(m_list_previewItem[m_previewItemIndex]);
			MonoSingleton<SoundManager>.Instance.PlayClip((m_list_previewItem[m_previewItemIndex].EquipType == Enum_EquipType.Arrow) ? AttachedSoundData.UI_LAUNCH_ARROW : AttachedSoundData.UI_LAUNCH_CHARGE);
		}
	}

	// FreePanel 초기화.
	void SetFreeItem()
	{
		m_listReward.Clear();

		//	FreePanel.
		var table_enumerator = Singleton<TableDataManager>.Instance.GetEnumerable<int, TableHeader_Roulette>();
		var iter = table_enumerator.GetEnumerator();
		string panel_ids = string.Empty;
		// If several rows have the FreeRoulette type the last one enumerated wins; with none,
		// panel_ids stays empty.
		while(iter.MoveNext())
		{
			var table = iter.Current.Value;

			// 무료 룰렛.
			if(table.RouletteType == Enum_RouletteType.FreeRoulette)
				panel_ids = table.PannelIDs;
		}

		string[] panel_id = panel_ids.Split(',');
		// Ids are paired two per row: with five ids the rows hold 0-1, 2-3 and 4 twice, because
		// Math.Min clamps the odd partner to the final id, and (5 + 1) / 2 gives 3 rows.
		for(int ii=0, max=panel_id.Length; ii<max; ii+=2)
		{
			var table_1 = TableManager.GetData<TableHeader.TableHeader_RoulettePannel>(TableManager.TableType.RoulettePannel, int.Parse(panel_id[ii]));
			var table_2 = TableManager.GetData<TableHeader.TableHeader_RoulettePannel>(TableManager.TableType.RoulettePannel, int.Parse(panel_id[Math.Min(ii+1, panel_id.Length-1)]));

			m_listFree[ii/2].SetData(table_1, table_2);
		}
		// Wrap Update.
		wrapFreeContent.ResetContents((panel_id.Length + 1) / 2);
	}

	void SetGoldItem()
	{
		m_listReward.Clear();
		m_list_previewItem.Clear();

		//	골드룰렛.
		var table_enumerator = Singleton<TableDataManager>.Instance.GetEnumerable<int, TableHeader_Roulette>();
		var iter = table_enumerator.GetEnumerator();
		string panel_ids = string.Empty;
		while(iter.MoveNext())
		{
			var table = iter.Current.Value;

			if(table.RouletteType == Enum_RouletteType.PremiumRoulette)
				panel_ids = table.PannelIDs;
		}

		// Wrap
		string[] panel_id = panel_ids.Split(',');
		
		// Preview Item.
		for(int ii=0, max=panel_id.Length; ii<max; ii+=2)
		{
			var table_1 = TableManager.GetData<TableHeader.TableHeader_RoulettePannel>(TableManager.TableType.RoulettePannel, int.Parse(panel_id[ii]));
			var table_2 = TableManager.GetData<TableHeader.TableHeader_RoulettePannel>(TableManager.TableType.RoulettePannel, int.Parse(panel_id[Math.Min(ii+1, panel_id.Length-1)]));

			m_listGold[ii/2].SetData(table_1, table_2);

			// A panel's item is previewed when its RewardPreviewID is 1; the item id is the first
			// comma-separated field of the reward's ItemTableIDandCounts.
			if(table_1.RewardPreviewID == 1)
			{
				var reward = TableManager.GetData<TableHeader.TableHeader_Reward>(TableManager.TableType.Reward, table_1.RewardID);
				var item = reward.ItemTableIDandCounts.Split(',');
				m_list_previewItem.Add(TableManager.GetData<TableHeader.TableHeader_ItemBase>(TableManager.TableType.ItemBase, int.Parse(item[0])));
			}

			// 다른 테이블인 경우.
			if(table_1 != table_2 && table_2.RewardPreviewID == 1)
			{
				var reward = TableManager.GetData<TableHeader.TableHeader_Reward>(TableManager.TableType.Reward, table_2.RewardID);
				var item = reward.ItemTableIDandCounts.Split(',');
				m_list_previewItem.Add(TableManager.GetData<TableHeader.TableHeader_ItemBase>(TableManager.TableType.ItemBase, int.Parse(item[0])));
			}
		}

		// List Item 수집.
		for(int ii=0, max=panel_id.Length; ii<max; ++ii)
		{
			// Wrap
			var table_0 = TableManager.GetData<TableHeader.TableHeader_RoulettePannel>(TableManager.TableType.RoulettePannel, int.Parse(panel_id[ii]));
			// This pass keeps every panel in id order for OnUpdateItem, one entry per id rather
			// than per pair.
			m_listReward.Add(table_0);

			if(table_0.RewardPreviewID == 1)
			{
				var reward = TableManager.GetData<TableHeader.TableHeader_Reward>(TableManager.TableType.Reward, table_0.RewardID);
				var item = reward.ItemTableIDandCounts.Split(',');
				m_list_previewItem.Add(TableManager.GetData<TableHeader.TableHeader_ItemBase>(TableManager.TableType.ItemBase, int.Parse(item[0])));
			}
		}
		
		// Preview item Set.
		m_previewItemIndex = 0;
		// The premium list must yield at least one preview item, or reading element 0 throws.
		SetPreviewItem(m_list_previewItem[m_previewItemIndex]);

		// Wrap Update.
		wrapGoldContent.ResetContents((panel_id.Length + 1) / 2);
	}

	string MakeResourcesPath(string panelName)
	{
		return "UI/" + panelName;
	}

	void OnUpdateItem(GameObject go, int wrapIndex, int realIndex)
	{
		UIObjectRouletteItem item = go.GetComponent<UIObjectRouletteItem>();
		if(item == null) return;

		int index = 0;

		// 전체 리스트를 넘어서면 역으로 시작되도록 보정해준다.
		if(realIndex < 0)
		{
			// Negative indexes are folded back from the end; with 5 rewards, realIndex -1 gives 1
			// and then (5 - 1) % 5 = 4, -5 gives 0, and realIndex 7 gives 2. The modulo needs a
			// nonempty m_listReward.
			index = -realIndex % m_listReward.Count;
			index = (m_listReward.Count - index) % m_listReward.Count;
		}
		else
			index = realIndex % m_listReward.Count;

		item.SetData(m_listReward[index].RewardID);
	}

	void SetPreviewItem(TableHeader.TableHeader_ItemBase item)
	{
		labelItemName.text = I2.Loc.LocalizationManager.GetTermTranslation(item.ItemDisplayName);

		VolatileMonoSingleton<RenderTextureManager>.Instance_noneCreate.Activate(item);

		// Descripttion
		var effectids = item.EffectID.Split(',');
		// Stat slot i shows the i-th comma-separated effect id; slots past the list, empty ids and
		// "none" are hidden and blanked.
		for(int ii=0, max=objStats.Length; ii<max; ++ii)
		{
			if(ii >= effectids.Length || string.IsNullOrEmpty(effectids[ii]) || effectids[ii] == "none")
			{
				objStats[ii].SetActive(false);
				labelEffect1[ii].text = string.Empty;
				labelEffect2[ii].text = string.Empty;
			}
			else
			{
				var effect = TableManager.GetData<TableHeader.TableHeader_ItemEffect>(TableManager.TableType.ItemEffect, effectids[ii]);
				// A positive Gauge draws a bar filled Gauge out of 6, e.g. 3 fills half; a Gauge
				// above -1 but not above 0 shows the description formatted with the effect Value
				// instead; anything lower shows nothing.
				if(effect.Gauge > 0)
				{
					objStats[ii].SetActive(true);
					sprGauge[ii].fillAmount = effect.Gauge / 6f;
					labelEffect1[ii].text = I2.Loc.LocalizationManager.GetTermTranslation(effect.EffectDisplayDesc);
					labelEffect2[ii].text = string.Empty;
				}
				else if(effect.Gauge > -1)
				{
					objStats[ii].SetActive(false);
					labelEffect1[ii].text = string.Empty;
					labelEffect2[ii].text = string.Format(I2.Loc.LocalizationManager.GetTermTranslation(effect.EffectDisplayDesc), effect.Value);
				}
				else
				{
					objStats[ii].SetActive(false);
					labelEffect1[ii].text = string.Empty;
					labelEffect2[ii].text = string.Empty;
				}
			}
		}
	}
}
