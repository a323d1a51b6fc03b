/*
 * Shows the rewards attached to a mail entry in one of three forms. The base SetData and Clear
 * only switch the view's object on or off, and each subclass calls them before filling or emptying
 * its own widgets. The variants show a single icon with a count, a row of icons with an overflow
 * marker, or a "name x count" text.
 */
using UnityEngine;

public class UIObjectMailReward : MonoBehaviourObject
{
    public virtual void SetData(PanelPopupMailBox.RewardData[] data)
    {
        _gameObject.SetActive(true);
    }

    public virtual void Clear()
    {
        _gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns an empty string when the ID has no item row, so a missing ID shows blank text
    /// instead of a translation.
    /// </summary>
    protected string GetRewardName(int id)
    {
        TableHeader.TableHeader_ItemBase itemBase = TableManager.GetData<TableHeader.TableHeader_ItemBase>(TableManager.TableType.ItemBase, id);
        if (itemBase == null)
        {
            return string.Empty;
        }

        return I2.Loc.LocalizationManager.GetTermTranslation(itemBase.ItemDisplayName);
    }
}


public class UIObjectMailReward_Icon : UIObjectMailReward
{
    [SerializeField]
    UISprite sprIcon;
    [SerializeField]
    UILabel labelCount;

    public override void SetData(PanelPopupMailBox.RewardData[] data)
    {
        base.SetData(data);
        
        // Only the first reward is shown, so data must hold at least one element.
        sprIcon.spriteName = TableManager.GetItemSprIcon(data[0].type, data[0].id);
        labelCount.text = string.Format("{0:#,0}", data[0].count);
    }

    public override void Clear()
    {
        base.Clear();

        labelCount.text = string.Empty;
    }
}


public class UIObjectMailReward_Icons : UIObjectMailReward
{
    [SerializeField]
    UISprite[] sprIcon;
    [SerializeField]
    GameObject objLast;

    public override void SetData(PanelPopupMailBox.RewardData[] data)
    {
        base.SetData(data);

        for (int i = 0, max = sprIcon.Length; i < max; ++i)
        {
            if (i < data.Length)
            {
                sprIcon[i].gameObject.SetActive(true);
                sprIcon[i].spriteName = TableManager.GetItemSprIcon(data[i].type, data[i].id);
            }
            else
            {
                sprIcon[i].gameObject.SetActive(false);
            }
        }

        // objLast appears when there are more rewards than icon slots. For example, 4 slots and 6
        // rewards show 4 icons plus objLast.
        objLast.SetActive(sprIcon.Length < data.Length);
    }

    public override void Clear()
    {
        base.Clear();

        for (int i = 0, max = sprIcon.Length; i < max; ++i)
        {
            sprIcon[i].gameObject.SetActive(false);
        }
        
        objLast.SetActive(false);
    }
}


public class UIObjectMailReward_Text : UIObjectMailReward
{
    [SerializeField]
    UILabel labelData;

    public override void SetData(PanelPopupMailBox.RewardData[] data)
    {
        base.SetData(data);
                
        // Uses only the first reward; an ID with no item row shows as " x count".
        labelData.text = string.Format("{0} x {1}", GetRewardName(data[0].id), data[0].count);
    }

    public override void Clear()
    {
        base.Clear();

        labelData.text = string.Empty;
    }
}
