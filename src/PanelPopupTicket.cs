/*
 * Closable popup listing the Stamina-type store entries in a scrolling wrap view, which shows a
 * stamina reward popup when a purchase result arrives. LoadData clears m_listData, refills it from
 * the table manager, sorts it by ID and resets the wrap content. The wrap content calls
 * OnUpdateItem to bind each visible cell through a wrapped index. Data is loaded on awake and on
 * each OnIn, and cleared on OnOut.
 */
using System;
using System.Collections.Generic;
using NetworkCommon;
using TableHeader;
using UnityEngine;

public class PanelPopupTicket : UINetPopupPanel
{
    [SerializeField]
    private GameObject btnClose;

    [SerializeField]
    private CustomUIWrapContent wrapContent;

    private List<TableHeader_Store> m_listData = new List<TableHeader_Store>();

    protected override void OnAwake()
    {
        base.OnAwake();

        UIEventListener.Get(btnClose).onClick = OnClickBtn;
        wrapContent.onInitializeItem = OnUpdateItem;

        LoadData();
    }

    protected override void OnIn(bool isFirstCall)
    {
        base.OnIn(isFirstCall);

        LoadData();
    }

    protected override void OnOut()
    {
        base.OnOut();

        Clear();
    }

    /// <summary>
    /// Escape closes the popup only while the close button is visible.
    /// </summary>
    protected override void OnEventEscape()
    {
        if (true == btnClose.activeInHierarchy)
        {
            OnClickBtn(btnClose);
        }
    }

    private void Clear()
    {
        m_listData.Clear();
    }

    private void LoadData()
    {
        // Clearing first keeps the awake and OnIn loads from adding the same entries twice.
        Clear();

        var list = Singleton<TableManager>.Instance.GetStoreItems(Enum_ItemType.Stamina);
        if (null != list)
        {
            for (int i = 0, size = list.Count; (i < size); i++)
            {
                m_listData.Add(list[i].Key);
            }
        }

        // Fixes the display order to ascending ID, whatever order GetStoreItems returns.
        m_listData.Sort(delegate(TableHeader_Store left, TableHeader_Store right)
        {
            return left.ID.CompareTo(right.ID);
        });

        wrapContent.ResetContents(m_listData.Count);
    }

    private void OnUpdateItem(GameObject go, int wrapIndex, int realIndex)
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

        if (0 > realIndex)
        {
            // With 6 entries, realIndex -8 gives 8 % 6 = 2, then (6 - 2) % 6 = 4; -6 gives 0.
            fixedKeyInRealIndex = -realIndex % m_listData.Count;
            fixedKeyInRealIndex = (m_listData.Count - fixedKeyInRealIndex) % m_listData.Count;
        }
        else
        {
            fixedKeyInRealIndex = realIndex % m_listData.Count;
        }

        item.Activate(m_listData[fixedKeyInRealIndex], null);
    }

    private void OnClickBtn(GameObject btn)
    {
        // The click sound plays with a null source for any button.
        MonoSingleton<SoundManager>.Instance.PlayBtnSE(null);

        if (btnClose == btn)
        {
            Out();
        }
    }

    /// <summary>
    /// Bound to PurchaseItemResult with sequence Fifth, as in PanelPopupShopItems. The reward is
    /// typed as Stamina and uses the Amount of the store entry GlobalData holds as the current
    /// purchase.
    /// </summary>
    [ProtocolMethod(GS2CProtocol.PurchaseItemResult, eMethodSequence.Fifth)]
    private void OnPurchaseItemResult(Pack_PurchaseItems packet)
    {
        List<PanelPopupMailBox.RewardData> listReward = new List<PanelPopupMailBox.RewardData>();
        TableHeader_Store store = Singleton<GlobalData>.Instance.GetPurchaseStoreData();

        PanelPopupMailBox.RewardData reward = PanelPopupMailBox.RewardData.GetEmpty(Enum_ItemType.Stamina, store.Amount);
        listReward.Add(reward);

        Singleton<GlobalData>.Instance.PanelPopupPurchaseComplete(listReward.ToArray());
    }
}
