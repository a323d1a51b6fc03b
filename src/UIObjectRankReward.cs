/*
 * Fills a four-tier reward table from one DetailInfoAndReward row. Each of Reward1 to Reward4
 * holds a rank range and a Reward table ID separated by a comma. The range becomes a group label,
 * and the reward row decides the icon and amount. A first range starting with "none" leaves the
 * whole table untouched.
 */
using UnityEngine;

public class UIObjectRankReward : MonoBehaviour
{
    #region Variable
    [SerializeField] UILabel labelGroup1;
    [SerializeField] UILabel labelGroup2;
    [SerializeField] UILabel labelGroup3;
    [SerializeField] UILabel labelGroup4;
    [SerializeField] UILabel labelReward1;
    [SerializeField] UILabel labelReward2;
    [SerializeField] UILabel labelReward3;
    [SerializeField] UILabel labelReward4;
    [SerializeField] UISprite sprReward1;
    [SerializeField] UISprite sprReward2;
    [SerializeField] UISprite sprReward3;
    [SerializeField] UISprite sprReward4;
    #endregion

    #region Unity Method
    void Awake()
    {
    }
    #endregion

    #region Public Method
    public void SetData(int detailInfoAndRewardID)
    {
        TableHeader.TableHeader_DetailInfoAndReward detailInfo = TableManager.GetData<TableHeader.TableHeader_DetailInfoAndReward>(TableManager.TableType.DetailInfoAndReward, detailInfoAndRewardID);
        // Every RewardN field must contain a comma, or the later [1] index throws; for example,
        // "4~10,2003" splits into "4~10" and "2003".
        string[] reward1Info = detailInfo.Reward1.Split(',');
        string[] reward2Info = detailInfo.Reward2.Split(',');
        string[] reward3Info = detailInfo.Reward3.Split(',');
        string[] reward4Info = detailInfo.Reward4.Split(',');
        // Each range also needs a '~', since both halves are read below; "1~1" and "4~10" are the
        // expected shapes.
        string[] group1Info = reward1Info[0].Split('~');
        string[] group2Info = reward2Info[0].Split('~');
        string[] group3Info = reward3Info[0].Split('~');
        string[] group4Info = reward4Info[0].Split('~');

        // 쉐프 리그의 경우
        if(string.Equals(group1Info[0], "none"))
        {
            // Returning here skips every label and sprite, so they keep whatever the prefab or an
            // earlier SetData left.
            return;
        }

        // Equal ends show a single rank and unequal ends show a span: "1~1" shows "1" and "4~10"
        // shows "4-10". The comparison is textual, so "01~1" would show as a span.
        if (string.Equals(group1Info[0], group1Info[1]))
        {
            labelGroup1.text = group1Info[0];
        }
        else
        {
            labelGroup1.text = string.Format("{0}-{1}", group1Info[0], group1Info[1]);
        }

        if (string.Equals(group2Info[0], group2Info[1]))
        {
            labelGroup2.text = group2Info[0];
        }
        else
        {
            labelGroup2.text = string.Format("{0}-{1}", group2Info[0], group2Info[1]);
        }

        if (string.Equals(group3Info[0], group3Info[1]))
        {
            labelGroup3.text = group3Info[0];
        }
        else
        {
            labelGroup3.text = string.Format("{0}-{1}", group3Info[0], group3Info[1]);
        }

        if (string.Equals(group4Info[0], group4Info[1]))
        {
            labelGroup4.text = group4Info[0];
        }
        else
        {
            labelGroup4.text = string.Format("{0}-{1}", group4Info[0], group4Info[1]);
        }

        // int.Parse throws on a non-numeric ID; the whole second field is parsed, so "2003" gives
        // reward row 2003.
        TableHeader.TableHeader_Reward reward1 = TableManager.GetData<TableHeader.TableHeader_Reward>(TableManager.TableType.Reward, int.Parse(reward1Info[1]));
        TableHeader.TableHeader_Reward reward2 = TableManager.GetData<TableHeader.TableHeader_Reward>(TableManager.TableType.Reward, int.Parse(reward2Info[1]));
        TableHeader.TableHeader_Reward reward3 = TableManager.GetData<TableHeader.TableHeader_Reward>(TableManager.TableType.Reward, int.Parse(reward3Info[1]));
        TableHeader.TableHeader_Reward reward4 = TableManager.GetData<TableHeader.TableHeader_Reward>(TableManager.TableType.Reward, int.Parse(reward4Info[1]));

        // Cash takes priority over Chip, using the small icon names; a reward with neither
        // positive leaves that tier's sprite and label unchanged. Example: Cash 0 and Chip 5000
        // show the chip icon and "5,000".
        if(reward1.Cash > 0)
        {
            sprReward1.spriteName = CommonDefines.GetDefaultItemSmallIconName(TableHeader.Enum_ItemType.Cash, TableHeader.Enum_EquipType.none);
            labelReward1.text = string.Format("{0:#,0}", reward1.Cash);
        }
        else if (reward1.Chip > 0)
        {
            sprReward1.spriteName = CommonDefines.GetDefaultItemSmallIconName(TableHeader.Enum_ItemType.Chip, TableHeader.Enum_EquipType.none);
            labelReward1.text = string.Format("{0:#,0}", reward1.Chip);
        }

        if (reward2.Cash > 0)
        {
            sprReward2.spriteName = CommonDefines.GetDefaultItemSmallIconName(TableHeader.Enum_ItemType.Cash, TableHeader.Enum_EquipType.none);
            labelReward2.text = string.Format("{0:#,0}", reward2.Cash);
        }
        else if(reward2.Chip > 0)
        {
            sprReward2.spriteName = CommonDefines.GetDefaultItemSmallIconName(TableHeader.Enum_ItemType.Chip, TableHeader.Enum_EquipType.none);
            labelReward2.text = string.Format("{0:#,0}", reward2.Chip);
        }

        if(reward3.Cash > 0)
        {
            sprReward3.spriteName = CommonDefines.GetDefaultItemSmallIconName(TableHeader.Enum_ItemType.Cash, TableHeader.Enum_EquipType.none);
            labelReward3.text = string.Format("{0:#,0}", reward3.Cash);
        }
        else if(reward3.Chip > 0)
        {
            sprReward3.spriteName = CommonDefines.GetDefaultItemSmallIconName(TableHeader.Enum_ItemType.Chip, TableHeader.Enum_EquipType.none);
            labelReward3.text = string.Format("{0:#,0}", reward3.Chip);
        }

        if(reward4.Cash > 0)
        {
            sprReward4.spriteName = CommonDefines.GetDefaultItemSmallIconName(TableHeader.Enum_ItemType.Cash, TableHeader.Enum_EquipType.none);
            labelReward4.text = string.Format("{0:#,0}", reward4.Cash);
        }
        else if(reward4.Chip > 0)
        {
            sprReward4.spriteName = CommonDefines.GetDefaultItemSmallIconName(TableHeader.Enum_ItemType.Chip, TableHeader.Enum_EquipType.none);
            labelReward4.text = string.Format("{0:#,0}", reward4.Chip);
        }
    }
    #endregion
}
