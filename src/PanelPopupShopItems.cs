/*
 * Lists the consumable store entries in a scrolling wrap view and shows a reward popup when a
 * purchase result arrives. LoadData rebuilds m_listData from the table manager, sorts it by ID and
 * resets the wrap content to that count. The wrap content then calls OnUpdateItem for each visible
 * cell, which binds an entry through a wrapped index. The list is filled on awake and again on
 * each OnIn, and emptied on OnOut.
 */
using NetworkCommon;
using System;
using System.Collections.Generic;
using UnityEngine;
using TableHeader;

public class PanelPopupShopItems : PanelPopupShopCommon
{
    [SerializeField]
    private CustomUIWrapContent wrapContent;

    private List<TableHeader_Store> m_listData = new List<TableHeader_Store>();

    protected override void OnAwake()
    {
        base.OnAwake();

        wrapContent.onInitializeItem = OnUpdateItem;

        LoadData(false);
    }

    protected override void OnIn(bool IsFirstCall)
    {
        base.OnIn(IsFirstCall);

        LoadData(false);

        GoogleAnalytics.SendEvent(AnalyticsDefine.Category.Store.ToString(), Enum_ShopCategoryType.Item.ToString());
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

    /// <summary>
    /// Each call starts from an empty list, so the loads from OnAwake and OnIn never stack
    /// duplicate entries.
    /// </summary>
    public override void LoadData(bool reflesh = false)
    {
        Clear();

        var list = Singleton<TableManager>.Instance.GetStoreItems(Enum_ItemType.ConsumableItem);
        if (null != list)
        {
            for (int i = 0, size = list.Count; (i < size); i++)
            {
                // Only the Key of each element returned by GetStoreItems is kept.
                m_listData.Add(list[i].Key);
            }
        }

        m_listData.Sort(delegate(TableHeader_Store left, TableHeader_Store right)
        {
            return left.ID.CompareTo(right.ID);
        });

        // The wrap content gets the final count, which may be zero, after sorting, so cell indices
        // follow ascending ID.
        wrapContent.ResetContents(m_listData.Count);
    }

    private void OnUpdateItem(GameObject go, int wrapIndex, int realIndex)
    {
        // Guards the modulo below, which would divide by zero on an empty list.
        if (0 == m_listData.Count)
        {
            return;
        }

        UIObjectShopItem item = go.GetComponent<UIObjectShopItem>();
        
        if (null == item)
        {
            return;
        }

        int fixedKeyInRealIndex = 0;

        // Maps any realIndex onto 0..Count-1, wrapping negatives from the end: with 5 entries,
        // realIndex -7 gives 7 % 5 = 2, then (5 - 2) % 5 = 3; -5 gives 0; realIndex 7 gives 2.
        if (0 > realIndex)
        {
            fixedKeyInRealIndex = -realIndex % m_listData.Count;
            fixedKeyInRealIndex = (m_listData.Count - fixedKeyInRealIndex) % m_listData.Count;
        }
        else
        {
            fixedKeyInRealIndex = realIndex % m_listData.Count;
        }

        item.Activate(m_listData[fixedKeyInRealIndex], null);
    }

    [ProtocolMethod(GS2CProtocol.PurchaseItemResult, eMethodSequence.Fifth)]
    private void OnPurchaseItemResult(Pack_PurchaseItems packet)
    {
        List<PanelPopupMailBox.RewardData> listReward = new List<PanelPopupMailBox.RewardData>();
        // The reward comes from the store entry GlobalData holds as the current purchase, using
        // its ItemTableID and Amount, not from the packet.
        TableHeader_Store store = Singleton<GlobalData>.Instance.GetPurchaseStoreData();

        PanelPopupMailBox.RewardData reward = PanelPopupMailBox.RewardData.GetEmpty(store.ItemTableID, store.Amount);
        listReward.Add(reward);

        Singleton<GlobalData>.Instance.PanelPopupPurchaseComplete(listReward.ToArray());
    }
}
