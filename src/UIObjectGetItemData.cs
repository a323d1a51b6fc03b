/*
 * Shows one received reward as an icon and a text line. Activate picks the sprite and localized
 * name by item type. Cash, chip and stamina use fixed terms and default icons. Consumables and
 * equipment look up the item table by id and use its display name, and a consumable's icon comes
 * from its effect entry. Clear empties the text and hides the icon.
 */
using UnityEngine;

using TableHeader;

public class UIObjectGetItemData : MonoBehaviour
{

	[SerializeField] private UISprite sprIcon;
	[SerializeField] private UILabel labelDesc;

	public void Clear()
	{
		labelDesc.text = string.Empty;

		sprIcon.gameObject.SetActive(false);
	}

	public void Activate(Enum_ItemType type, int id, int count)
	{
		string name = string.Empty;
		// Looked up for every type, but only the consumable and equipment cases use it.
		TableHeader_ItemBase item_data = TableManager.GetData<TableHeader_ItemBase>(TableManager.TableType.ItemBase, id);
		// Item types not listed leave the icon unchanged and end with an empty name.
		switch (type)
		{
		case Enum_ItemType.Cash:
			name = I2.Loc.LocalizationManager.GetTermTranslation("Cash");
			sprIcon.gameObject.SetActive(true);
			sprIcon.spriteName = CommonDefines.GetDefaultItemIconName(Enum_ItemType.Cash, Enum_EquipType.none);
			sprIcon.MakePixelPerfect();
			break;
		case Enum_ItemType.Chip:
			name = I2.Loc.LocalizationManager.GetTermTranslation("Chip");
			sprIcon.gameObject.SetActive(true);
			sprIcon.spriteName = CommonDefines.GetDefaultItemIconName(Enum_ItemType.Chip, Enum_EquipType.none);
			sprIcon.MakePixelPerfect();
			break;
		case Enum_ItemType.Stamina:
			name = I2.Loc.LocalizationManager.GetTermTranslation("Ticket");
			sprIcon.gameObject.SetActive(true);
			sprIcon.spriteName = CommonDefines.GetDefaultItemIconName(Enum_ItemType.Stamina, Enum_EquipType.none);
			sprIcon.MakePixelPerfect();
			break;
		case Enum_ItemType.ConsumableItem:
			if(item_data == null)
			{
				// An unknown id clears the row, but the text below is still written, using the
				// empty name.
				Clear();
			}
			else
			{
				name = I2.Loc.LocalizationManager.GetTermTranslation(item_data.ItemDisplayName);
				sprIcon.gameObject.SetActive(true);

				TableHeader_ItemEffect effect_data = TableManager.GetData<TableHeader_ItemEffect>(TableManager.TableType.ItemEffect, item_data.EffectID);
				sprIcon.spriteName = CommonDefines.GetDefaultItemIconName(effect_data.EffectType);
				sprIcon.MakePixelPerfect();
			}
			break;
		case Enum_ItemType.Equipment:
			if(item_data == null)
			{
				Clear();
			}
			else
			{
				sprIcon.gameObject.SetActive(true);
				sprIcon.spriteName = CommonDefines.GetDefaultItemIconName(item_data.ItemType, item_data.EquipType);
				sprIcon.MakePixelPerfect();
				name = I2.Loc.LocalizationManager.GetTermTranslation(item_data.ItemDisplayName);
			}
			break;
		}

		// For counts above 1, the localized template gets count as {0} and name as {1}. Otherwise
		// only the name is shown, so a count of 1 or less never appears.
		if (count > 1)
		{
			labelDesc.text = string.Format(I2.Loc.LocalizationManager.GetTermTranslation("ReceiveReward_info"), count, name);
		}
		else
		{
			labelDesc.text = string.Format("{0}", name);
		}
	}
}
