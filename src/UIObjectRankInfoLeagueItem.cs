/*
 * Fills one league row from a DetailInfoAndReward row: its translated name, its LevelCover as
 * "Lv." text, and a reward icon and amount from the linked reward table.
 */
using UnityEngine;

public class UIObjectRankInfoLeagueItem : MonoBehaviour
{
    #region Variable
    [SerializeField] UILabel labelName;
    [SerializeField] UILabel labelReward;
    [SerializeField] UISprite sprRewardIcon;
    [SerializeField] UISprite sprLeagueIcon;
    [SerializeField] UILabel labelLevel;
    #endregion

    #region Unity Method
    void Awake()
    {
    }
    void Out()
    {
    }
    #endregion

    #region Public Method
    public void SetData(TableHeader.TableHeader_DetailInfoAndReward detailInfo)
    {
        labelName.text = I2.Loc.LocalizationManager.GetTermTranslation(detailInfo.Description);

        // Reward1 is comma-separated, and its second field is the Reward table ID; for example,
        // "1~3,1005" looks up reward 1005.
        string[] reward1Info = detailInfo.Reward1.Split(',');
        TableHeader.TableHeader_Reward rewardTable = TableManager.GetData<TableHeader.TableHeader_Reward>(TableManager.TableType.Reward, int.Parse(reward1Info[1]));
        // Cash takes priority over Chip; when neither is positive, the icon and amount keep their
        // previous values.
        if (rewardTable.Cash > 0)
        {
            sprRewardIcon.spriteName = CommonDefines.GetDefaultItemIconName(TableHeader.Enum_ItemType.Cash, TableHeader.Enum_EquipType.none);
            labelReward.text = string.Format("{0:#,0}", rewardTable.Cash);
        }
        else if (rewardTable.Chip > 0)
        {
            sprRewardIcon.spriteName = CommonDefines.GetDefaultItemIconName(TableHeader.Enum_ItemType.Chip, TableHeader.Enum_EquipType.none);
            labelReward.text = string.Format("{0:#,0}", rewardTable.Chip);
        }

        labelLevel.text = string.Format("Lv.{0}", detailInfo.LevelCover);
    }
    #endregion
}
