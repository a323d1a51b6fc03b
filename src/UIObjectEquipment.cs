/*
 * Shows one equipment item in a list: its icon, the recovery shop price, and badges for selected,
 * purchased, equipped and broken. Activate resets every badge, shows the price, then searches the
 * local user's inventory for the item. If the item is owned, the price is hidden, and the equipped
 * and broken badges are set from the slot's equipped item and the item's durability. GetItemID
 * returns the ID of the item last passed to Activate.
 */
using UnityEngine;

using TableHeader;

public class UIObjectEquipment : MonoBehaviour
{

	[SerializeField] private GameObject objSelected;
	[SerializeField] private GameObject objEquipped;
	[SerializeField] private GameObject objPurchased;
	[SerializeField] private GameObject objBroken;

	[SerializeField] private AssetImageLoader loaderIcon;
	[SerializeField] private GameObject objPrice;
	[SerializeField] private UISprite sprPrice;
	[SerializeField] private UILabel labelPrice;

	private TableHeader_ItemBase m_itemBase;


	#region Mono
	void Awake ()
	{

	}

	#endregion

	private void Clear()
	{
		m_itemBase = null;
		loaderIcon.Clear();
	}

	public void Activate(TableHeader_ItemBase data)
	{
		Clear();
		m_itemBase = data;

		loaderIcon.SetUIImage(ResourceManager.ObjType.ItemIcons, data.IconID, 1, false, false, (int)data.EquipType);
		
		objSelected.SetActive(false);
		objEquipped.SetActive(false);
		objPurchased.SetActive(false);
		objBroken.SetActive(false);
		objPrice.SetActive(true);

		{
			// The price comes from this item's recover shop entry. Cash is checked first, so when
			// both cash and chip are set only cash shows. When neither is above zero, the sprite
			// and label keep their previous values.
			TableHeader_Store recover_data = Singleton<TableDataManager>.Instance.GetShopDataForRecover( m_itemBase.ID);
			if (recover_data.Cash > 0)
			{
				sprPrice.spriteName = CommonDefines.GetDefaultItemSmallIconName( Enum_ItemType.Cash, Enum_EquipType.none);
				labelPrice.text = string.Format("{0:#,0}", recover_data.Cash);
			}
			else if (recover_data.Chip > 0)
			{
				sprPrice.spriteName = CommonDefines.GetDefaultItemSmallIconName( Enum_ItemType.Chip, Enum_EquipType.none);
				labelPrice.text = string.Format("{0:#,0}", recover_data.Chip);
			}
		}

		// Every inventory entry with this table ID is checked, and these badges are only turned on
		// here, so any matching entry can set them.
		for (int i = 0, max = Singleton<UserManager>.Instance.LocalUser.Items.Count; i < max; ++i)
		{
			if (Singleton<UserManager>.Instance.LocalUser.Items[i].TableID == m_itemBase.ID)
			{
				PurchasedItem(true);
				objPrice.SetActive(false);

				// equip
				GameItem equip_item = Singleton<UserManager>.Instance.LocalUser.playerData.GetEquipGameItem(m_itemBase.EquipType);
				// Compared with the item equipped in this item's equip slot.
				if (equip_item.TableID == m_itemBase.ID)
				{
					EquippedItem(true);
				}


				// check enable(check durable count);
				if (m_itemBase.DefaultDurability > 0)
				{
					if (Singleton<UserManager>.Instance.LocalUser.Items[i].DurablePoint <= 0)
					{
						BrokenItem(true);
					}
				}
			}
		}
	}

	public void SelectedItem(bool enabled = true)
	{
		objSelected.SetActive(enabled);
	}

	public void PurchasedItem(bool enabled)
	{
		objPurchased.SetActive(enabled);
	}

	public void EquippedItem(bool enabled = true)
	{
		objEquipped.SetActive(enabled);
	}

	public void BrokenItem(bool enabled)
	{
		objBroken.SetActive(enabled);
	}


	public int GetItemID()
	{
		return this.m_itemBase.ID;
	}
}
