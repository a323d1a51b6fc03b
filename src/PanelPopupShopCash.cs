/*
 * Lists the cash store items in a wrapping scroll view. LoadData rebuilds the list from the store
 * table, sorted by ID, and resets the scroll view's item count. It runs on awake and again each
 * time the panel comes in, and OnOut empties the list. OnUpdateItem fills each recycled row, and
 * OnLocalPlayerData shows the purchase-complete popup for a cash purchase.
 */
using System.Collections.Generic;
using UnityEngine;
using TableHeader;
using NetworkCommon;
using I2.Loc;

public class PanelPopupShopCash : PanelPopupShopCommon
{

    [SerializeField] private CustomUIWrapContent wrapContent;

    private List<TableHeader_Store> m_listData = new List<TableHeader_Store>();


    protected override void OnAwake()
    {
        base.OnAwake();

        wrapContent.onInitializeItem = OnUpdateItem;

        LoadData();
    }

    protected override void OnIn(bool IsFirstCall)
    {
        base.OnIn(IsFirstCall);

        LoadData();

        GoogleAnalytics.SendEvent(AnalyticsDefine.Category.Store.ToString(), Enum_ShopCategoryType.Cash.ToString());
    }

    protected override void OnOut()
    {
        base.OnOut();

        Clear();
    }


    private void Clear()
    {
        m_listData.Clear();
    }

    public override void LoadData(bool reflesh = false)
    {
        Clear();

        var store_items = Singleton<TableManager>.Instance.GetStoreItems(Enum_ItemType.Cash);
        if (store_items != null)
        {
            // Keeps only the Key of each store entry.
            for (int i = 0, pos = store_items.Count; i < pos; i++)
            {
                m_listData.Add(store_items[i].Key);
            }
        }

        m_listData.Sort((TableHeader_Store left, TableHeader_Store right) =>
        {
            return left.ID.CompareTo(right.ID);
        });

        // The scroll view's row count follows the list, and is 0 when the table returned nothing.
        wrapContent.ResetContents(m_listData.Count);
    }

    private void OnUpdateItem(GameObject go, int wrapIndex, int realIndex)
    {
        // An empty list returns early, which also avoids a modulo by zero below.
        if (m_listData.Count == 0)
        {
            return;
        }

        UIObjectShopItem item = go.GetComponent<UIObjectShopItem>();
        if (item == null)
        {
            return;
        }

        int realNum = 0;
        if (realIndex < 0)
        {
            // Maps any realIndex, including a negative one, into the list. With 5 items, -1 gives
            // 4 (the last item), -5 gives 0 and 7 gives 2.
            realNum = (-realIndex) % m_listData.Count;
            realNum = (m_listData.Count - realNum) % m_listData.Count;
        }
        else
        {
            realNum = realIndex % m_listData.Count;
        }

        item.Activate(m_listData[realNum]);
    }

    #region NetworkResponse
    [ProtocolMethod((Nettention.Proud.RmiID)1301, eMethodSequence.Third)]
    private void OnLocalPlayerData()
    {
        List<PanelPopupMailBox.RewardData> reward_list = new List<PanelPopupMailBox.RewardData>();

        var target_data = Singleton<GlobalData>.Instance.GetPurchaseStoreData();
        // Builds one Cash reward with the amount of the stored purchase.
        var _reward = PanelPopupMailBox.RewardData.GetEmpty(Enum_ItemType.Cash, target_data.Amount);
        reward_list.Add(_reward);

        Singleton<GlobalData>.Instance.PanelPopupPurchaseComplete(reward_list.ToArray());
    }
    #endregion
}
