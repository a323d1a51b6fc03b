/*
 * Shows the first reward of a reward list in a single item view, and closes on the close button or
 * escape.
 */
using UnityEngine;

public class PanelPopupGetItem : UIPopupPanel
{
    [SerializeField] private GameObject btnClose;
    [SerializeField] private UILabel labelTitle;
    [SerializeField] private UIObjectGetItemData scriptItemInfo;

    private PanelPopupMailBox.RewardData[] m_rewardsData;
    private int m_nMaxIndex;

    private bool m_isAwaken;

    private void Awake()
    {
        OnAwaken();
    }

    /// <summary>
    /// Guarded so SetData can wire the button even if it runs before Awake, without wiring it
    /// twice.
    /// </summary>
    private void OnAwaken()
    {
        if (m_isAwaken)
        {
            return;
        }

        UIEventListener.Get(btnClose).onClick = OnClickBtn;

        m_isAwaken = true;
    }

    public void SetData(PanelPopupMailBox.RewardData[] rewards)
    {
        OnAwaken();
        m_rewardsData = rewards;
        // m_nMaxIndex of 1 limits SetItemData to the first reward; an empty array leaves the item
        // view unchanged.
        if (m_rewardsData.Length > 0)
        {
            m_nMaxIndex = 1;
            SetItemData(scriptItemInfo, 0);
        }
    }

    public void SetTitle(string title)
    {
        labelTitle.text = title;
    }

    protected override void OnOut()
    {
        base.OnOut();
        m_rewardsData = null;
        m_nMaxIndex = 0;
    }

    protected override void OnEventEscape()
    {
        if (btnClose.activeInHierarchy)
        {
            OnClickBtn(btnClose);
        }
    }

    /// <summary>
    /// Maps a flat index over rewards, where a reward counts as one item or as its package length,
    /// to one item: a first reward with a three-item package and index 0 gives num 3, then back to
    /// 0, so package entry 0 is shown.
    /// </summary>
    private void SetItemData(UIObjectGetItemData target, int target_index)
    {
        int num = 0;
        int i;
        for (i = 0; i < m_nMaxIndex; i++)
        {
            if (m_rewardsData[i].package_data == null)
                num++;
            else
                num += m_rewardsData[i].package_data.Length;
            if (target_index < num)
            {
                if (m_rewardsData[i].package_data != null)
                    num -= m_rewardsData[i].package_data.Length;
                break;
            }
        }
        if (m_rewardsData[i].package_data == null)
        {
            target.Activate(m_rewardsData[i].type,
                            m_rewardsData[i].id,
                            m_rewardsData[i].count);
        }
        else
        {
            // Package pairs hold an item id and a count; the item type comes from the ItemBase
            // table.
            var pair = m_rewardsData[i].package_data[target_index - num];
            var itemBase = TableManager.GetData<TableHeader.TableHeader_ItemBase>(TableManager.TableType.ItemBase, pair.Key);
            target.Activate(itemBase.ItemType, pair.Key, pair.Value);
        }
    }

    private void OnClickBtn(GameObject obj)
    {
        MonoSingleton<SoundManager>.Instance.PlayBtnSE(obj);
        if (obj == btnClose)
        {
            Out();
        }
        
    }

}
