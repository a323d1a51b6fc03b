/*
 * Lists Stamina-type store entries in a scrolling wrap view and shows a stamina reward popup when
 * player data arrives. LoadData clears the list, refills it from the table manager, sorts by ID
 * and resets the wrap content. The wrap content's item callback then binds each cell through a
 * wrapped index. The list is filled on awake and on each OnIn and cleared on OnOut.
 */
using NetworkCommon;
using UnityEngine;
using System;
using System.Collections.Generic;
using TableHeader;

public class PanelPopupShopStamina : PanelPopupShopCommon
{
    [SerializeField]
    private CustomUIWrapContent wrapContent;

    private List<TableHeader_Store> m_listData = new List<TableHeader_Store>();

    protected override void OnAwake()
    {
        base.OnAwake();

        wrapContent.onInitializeItem = OnUpdateItem;

        // Loading in both OnAwake and OnIn does not duplicate entries because LoadData clears
        // first.
        LoadData(false);
    }

    protected override void OnIn(bool IsFirstCall)
    {
        base.OnIn(IsFirstCall);

        LoadData(false);

        GoogleAnalytics.SendEvent(AnalyticsDefine.Category.Store.ToString(), Enum_ShopCategoryType.Stamina.ToString());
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

        var list = Singleton<TableManager>.Instance.GetStoreItems(Enum_ItemType.Stamina);
        if (null != list)
        {
            for (int i = 0, size = list.Count; (i < size); i++)
            {
                m_listData.Add(list[i].Key);
            }
        }

        m_listData.Sort(delegate (TableHeader_Store left, TableHeader_Store right)
        {
            return left.ID.CompareTo(right.ID);
        });

        wrapContent.ResetContents(m_listData.Count);
    }

    private void OnUpdateItem(GameObject go, int wrapInex, int realIndex)
    {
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

        // With 3 entries, realIndex -4 gives 4 % 3 = 1, then (3 - 1) % 3 = 2.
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

    /// <summary>
    /// Bound to the PlayerData protocol rather than a purchase result. The reward is typed as
    /// Stamina and uses the Amount of the store entry GlobalData holds as the current purchase.
    /// </summary>
    [ProtocolMethod(GS2CProtocol.PlayerData, eMethodSequence.Third)]
    private void OnLocalPlayerData()
    {
        List<PanelPopupMailBox.RewardData> listReward = new List<PanelPopupMailBox.RewardData>();
        TableHeader_Store store = Singleton<GlobalData>.Instance.GetPurchaseStoreData();

        PanelPopupMailBox.RewardData reward = PanelPopupMailBox.RewardData.GetEmpty(Enum_ItemType.Stamina, store.Amount);
        listReward.Add(reward);

        Singleton<GlobalData>.Instance.PanelPopupPurchaseComplete(listReward.ToArray());
    }
}
