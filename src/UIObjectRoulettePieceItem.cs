/*
 * Draws one roulette slice from a panel row. SetData hides all three visuals and looks up the
 * panel's reward. A reward with an item entry shows the equipment visual with a type icon and the
 * localized item name. Otherwise it shows the cash or chip visual with a grouped amount.
 */
using UnityEngine;
using TableHeader;

public class UIObjectRoulettePieceItem : MonoBehaviour {
    [SerializeField]
    private GameObject      objCash;

    [SerializeField]
    private GameObject      objChip;

    [SerializeField]
    private GameObject      objEquip;

    [SerializeField]
    private UILabel         labelCash;

    [SerializeField]
    private UILabel         labelChip;

    [SerializeField]
    private UILabel         labelEquip;

    [SerializeField]
    private UISprite        sprEquip;

    //--------------------------------------------------------------------------------
	void Awake () {
		
	}

    //--------------------------------------------------------------------------------
    public void SetData(TableHeader_RoulettePannel pannel_data) {
        // Hiding everything first lets a reused slice switch reward kind cleanly; a reward with no
        // item and no positive cash or chip leaves all three hidden.
        objCash.SetActive(false);
        objChip.SetActive(false);
        objEquip.SetActive(false);

        TableHeader_Reward reward_data = TableManager.GetData<TableHeader_Reward>(TableManager.TableType.Reward, pannel_data.RewardID);

        if (reward_data.ItemTableIDandCounts != "0") {
            objEquip.SetActive(true);

            // Only the first comma-separated element is read, as the item id.
            string[] item_data_str = reward_data.ItemTableIDandCounts.Split(new char[] { ',' });
            TableHeader_ItemBase item_data = TableManager.GetData<TableHeader_ItemBase>(TableManager.TableType.ItemBase, int.Parse(item_data_str[0]));

            // Only Bow, Arrow and Crosshair set an icon; any other equip type keeps the sprite
            // name from the previous SetData.
            if (item_data.EquipType == Enum_EquipType.Bow) {
                sprEquip.spriteName = "IconBow";
            }
            else if (item_data.EquipType == Enum_EquipType.Arrow) {
                sprEquip.spriteName = "IconArrow";
            }
            else if (item_data.EquipType == Enum_EquipType.Crosshair) {
                sprEquip.spriteName = "IconScope";
            }

            labelEquip.text = I2.Loc.LocalizationManager.GetTermTranslation(item_data.ItemDisplayName);
        }
        else {
            // Cash takes precedence over Chip; "{0:#,0}" writes 1500 as "1,500".
            if (reward_data.Cash > 0) {
                objCash.SetActive(true);
                labelCash.text = string.Format("{0:#,0}", reward_data.Cash);
            }
            else if(reward_data.Chip > 0) {
                objChip.SetActive(true);
                labelChip.text = string.Format("{0:#,0}", reward_data.Chip);
            }
        }
    }
}
