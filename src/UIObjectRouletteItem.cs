/*
 * Shows one roulette reward as either a currency entry or an equipment entry, chosen by the reward
 * row's ItemTableIDandCounts field. SetData looks up the reward row by id and makes only one of
 * objItem and objEquip visible. It then passes the row, or the first item it names, to one of two
 * SetItemDesc overloads. Currency fills a formatted amount and a default icon; equipment shows
 * only the localized item name and blanks the count label.
 */
using UnityEngine;
using TableHeader;

public class UIObjectRouletteItem : MonoBehaviour {
    [SerializeField]
    private GameObject  objItem;

    [SerializeField]
    private GameObject  objEquip;

    [SerializeField]
    private UILabel     labelItem;

    [SerializeField]
    private UISprite    sprItem;

    [SerializeField]
    private UILabel     labelEquip;

    [SerializeField]
    private UILabel     labelEquipNum;

    //--------------------------------------------------------------------------------
	void Awake() {
		
	}

    //--------------------------------------------------------------------------------
    public void SetData(int reward_id) {
        TableHeader_Reward reward_data = TableManager.GetData<TableHeader_Reward>(TableManager.TableType.Reward, reward_id);

        // The value "0" marks a reward with no item entry, so the row is shown as cash or chip
        // instead.
        if (string.Compare(reward_data.ItemTableIDandCounts, "0") == 0) {
            objItem.SetActive(true);
            objEquip.SetActive(false);
            SetItemDesc(reward_data);
        }
        else {
            objItem.SetActive(false);
            objEquip.SetActive(true);

            // The field is comma-separated and only the first element is parsed as the item id;
            // for "1001,3", items[0] gives id 1001 and the rest is not read.
            string[] items = reward_data.ItemTableIDandCounts.Split(new char[] { ',' });
            TableHeader_ItemBase item_data = TableManager.GetData<TableHeader_ItemBase>(TableManager.TableType.ItemBase, int.Parse(items[0]));
            SetItemDesc(item_data);
        }
    }

    private void SetItemDesc(TableHeader_Reward reward_data) {
        // Cash wins over Chip when both are positive; if neither is, label and sprite keep
        // whatever they showed before.
        if (reward_data.Cash > 0) {
            // "{0:#,0}" groups thousands, so 12500 becomes "12,500" with the current culture's
            // separator.
            labelItem.text              = string.Format("{0:#,0}", reward_data.Cash);
            sprItem.spriteName          = CommonDefines.GetDefaultItemIconName(Enum_ItemType.Cash, Enum_EquipType.none);
        }
        else if (reward_data.Chip > 0) {
            labelItem.text              = string.Format("{0:#,0}", reward_data.Chip);
            sprItem.spriteName          = CommonDefines.GetDefaultItemIconName(Enum_ItemType.Chip, Enum_EquipType.none);
        }
    }

    private void SetItemDesc(TableHeader_ItemBase item_data) {
        labelEquip.text = I2.Loc.LocalizationManager.GetTermTranslation(item_data.ItemDisplayName);
        labelEquipNum.text = string.Empty;
    }
}
