/*
 * Shows the roulette result for a reward id. Item rewards switch to the texture view, load the
 * item icon through loaderIcon, and fill the localized "MinigameRoulette_ResultItem" format with
 * the item's localized name. Cash and chip rewards switch to the sprite view with a fixed shop
 * icon and a localized amount message. Clear hands the loaded icon back to the loader.
 */
using UnityEngine;
using TableHeader;
using I2.Loc;

public class UIObjectRouletteReward : MonoBehaviour {
    [SerializeField]
    private UILabel         labelReward;

    [SerializeField]
    private GameObject      objResultIcon;

    [SerializeField]
    private GameObject      objResultTexture;

    [SerializeField]
    private UISprite        sprIcon;

    [SerializeField]
    private AssetImageLoader loaderIcon;

    //--------------------------------------------------------------------------------
	void Awake () {
		
	}

    //--------------------------------------------------------------------------------
    public void Clear() {
        loaderIcon.Clear();
    }

    public void SetData(int reward_id) {
        TableHeader_Reward reward_data = TableManager.GetData<TableHeader_Reward>(TableManager.TableType.Reward, reward_id);

        if (reward_data.ItemTableIDandCounts != "0") {
            objResultIcon.SetActive(false);
            objResultTexture.SetActive(true);

            string[] items = reward_data.ItemTableIDandCounts.Split(new char[] { ',' });
            // Only the first comma-separated entry is used, as the item id.
            if (items.Length > 0) {
                TableHeader_ItemBase item_data = TableManager.GetData<TableHeader_ItemBase>(TableManager.TableType.ItemBase, int.Parse(items[0]));
                // If the item row is missing, the texture view is already active but neither icon
                // nor label is updated.
                if (item_data != null) {
                    // The item's equip type is passed to the loader as the last integer argument.
                    loaderIcon.SetUIImage(ResourceManager.ObjType.ItemIcons, item_data.IconID, 1, false, false, (int)item_data.EquipType);
                    // The result term is a format string whose {0} receives the translated item
                    // name.
                    labelReward.text = string.Format(LocalizationManager.GetTermTranslation("MinigameRoulette_ResultItem"), LocalizationManager.GetTermTranslation(item_data.ItemDisplayName));
                }
            }
            else {
                labelReward.text = string.Empty;
            }
        }
        else {
            // Cash is checked before Chip; if neither is positive, both views and the label stay
            // as they were.
            if (reward_data.Cash > 0) {
                objResultIcon.SetActive(true);
                objResultTexture.SetActive(false);
                sprIcon.spriteName = "ShopIconCash03";
                // The amount goes into the term's {0} unformatted, so 1500 appears as "1500"
                // unless the term adds its own format.
                labelReward.text = string.Format(LocalizationManager.GetTermTranslation("MinigameRoulette_ResultCash"), reward_data.Cash);
            }
            else if (reward_data.Chip > 0) {
                objResultIcon.SetActive(true);
                objResultTexture.SetActive(false);
                sprIcon.spriteName = "ShopIconChip03";
                labelReward.text = string.Format(LocalizationManager.GetTermTranslation("MinigameRoulette_ResultChips"), reward_data.Chip);
            }
        }
    }
}
