/*
 * Offers a one-tap purchase of an arrow-count or time-count item. Opening the popup collects store
 * entries whose item is one of those two types, and SetData then picks the entry matching the
 * requested constraint type and shows its price and amount. Buying sends a purchase request. A
 * successful result for the same store id passes the type and amount to the caller's callback
 * before closing, and closing without buying passes false.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using NetworkCommon;
using TableHeader;

public class PanelPopupLastItem : UINetPopupPanel
{
    [SerializeField] private GameObject objItemArrow;
    [SerializeField] private GameObject objItemTime;

    [SerializeField] private GameObject btnBuy;
    [SerializeField] private GameObject btnClose;
    [SerializeField] private GameObject btnShop;

    [SerializeField] private UILabel labelMyCash;
    [SerializeField] private UILabel labelCash;
    [SerializeField] private UILabel labelArrowCount;
    [SerializeField] private UILabel labelTime;

    /// <summary>
    /// Price in cash or chip units; stays 0 for an in-app purchase entry.
    /// </summary>
    private int m_price;
    private int m_value;
    /// <summary>
    /// Store id of the chosen entry; purchase results for any other id are ignored.
    /// </summary>
    private int m_store_id = 0;
    private TableHeader.Enum_ItemType m_type;
    private CallbackLastItem m_callback;
    private List<TableHeader.TableHeader_Store> m_list_store = new List<TableHeader.TableHeader_Store>();

    protected override void OnAwake()
    {
        base.OnAwake();

        UIEventListener.Get(btnBuy).onClick = OnClickBtn;
        UIEventListener.Get(btnClose).onClick = OnClickBtn;
        UIEventListener.Get(btnShop).onClick = OnClickBtn;
    }

    protected override void OnIn(bool isFirstCall)
    {
        base.OnIn(isFirstCall);

        MonoSingleton<SoundManager>.Instance.PlayClip(AttachedSoundData.UI_TURN_OUT);

        // Rebuilt on every opening; SetData reads this list, so it only finds an offer after OnIn
        // has filled it.
        m_list_store.Clear();

        var storeList = Singleton<TableHeader.TableDataManager>.Instance.GetEnumerable<int, TableHeader.TableHeader_Store>();
        if (storeList != null)
        {
            var enumerator = storeList.GetEnumerator();

            while (enumerator.MoveNext())
            {
                var data = enumerator.Current.Value;
                // Store rows whose item is missing from the ItemBase table are skipped.
                var element = TableManager.GetData<TableHeader.TableHeader_ItemBase>(TableManager.TableType.ItemBase, data.ItemTableID);
                if (element == null)
                    continue;

                if( element.ItemType == TableHeader.Enum_ItemType.SinglePlayArrowCountAdd )
                {
                    m_list_store.Add(data);
                }
                else if (element.ItemType == TableHeader.Enum_ItemType.SinglePlayTimeCountAdd )
                {
                    m_list_store.Add(data);
                }
            }
        }
    }

    protected override void OnFocus()
    {
        base.OnFocus();

        labelMyCash.text = Singleton<UserManager>.Instance.LocalUser.playerData.GetDisplayCash();
    }

    protected override void OnOut()
    {
        base.OnOut();

        m_list_store.Clear();
    }

    protected override void OnEventEscape()
    {
        if (btnClose.activeInHierarchy)
        {
            OnClickBtn(btnClose);
        }
    }

    public void SetData(TableHeader.Enum_ConstraintType type, CallbackLastItem callback)
    {
        m_price = 0;
        m_value = 0;
        m_store_id = 0;
        m_callback = callback;

        // Any other constraint type leaves m_type and the two item panels as the previous call set
        // them.
        if (type == TableHeader.Enum_ConstraintType.Count)
        {
            m_type = TableHeader.Enum_ItemType.SinglePlayArrowCountAdd;
            objItemArrow.SetActive(true);
            objItemTime.SetActive(false);
        }
        else if (type == TableHeader.Enum_ConstraintType.Time)
        {
            m_type = TableHeader.Enum_ItemType.SinglePlayTimeCountAdd;
            objItemArrow.SetActive(false);
            objItemTime.SetActive(true);
        }

        // Every matching entry overwrites price, amount and store id, so with several matches the
        // last one in the list is used.
        for (int i = 0, max = m_list_store.Count; i < max; i++)
        {
            var store = m_list_store[i];
            var itemData = Singleton<TableManager>.Instance.GetItemDetailData<TableHeader.TableHeader_ItemBase>(m_list_store[i].ItemTableID);
            if (itemData.ItemType != m_type)
                continue;

            // Cash price wins over chip price; an entry with neither but an in-app id shows its
            // store price text and keeps m_price at 0. {0:#,0} groups thousands, e.g. 1500 shows
            // as 1,500.
            if (store.Cash > 0)
            {
                m_price = store.Cash;
                labelCash.text = string.Format("{0:#,0}", m_price);
            }
            else if (store.Chip > 0)
            {
                m_price = store.Chip;
                labelCash.text = string.Format("{0:#,0}", m_price);
            }
            else if (NetworkCommon.StaticUtil.IsIAP(store.ID))
            {
                labelCash.text = TableManager.GetIAPValue(store);
            }

            m_value = store.Amount;
            m_store_id = store.ID;

            if (m_type == TableHeader.Enum_ItemType.SinglePlayArrowCountAdd)
            {
                labelArrowCount.text = string.Format("+{0}", m_list_store[i].Amount);
            }
            else if (m_type == TableHeader.Enum_ItemType.SinglePlayTimeCountAdd)
            {
                labelTime.text = string.Format("+{0}", m_list_store[i].Amount);
            }
        }

        labelMyCash.text = Singleton<UserManager>.Instance.LocalUser.playerData.GetDisplayCash();
    }

    private void OnClickBtn(GameObject btn)
    {
        if (btn == btnBuy)
        {
            // The player's Cash is compared with m_price. With enough, the request is sent and the
            // server's PurchaseItemResult for this store id is handled in OnPurchaseItemResult;
            // otherwise the cash shop popup opens on top.
            if (Singleton<UserManager>.Instance.LocalUser.playerData.Cash >= m_price)
            {
                InAppManager.Instance.IsBuySoundDisable = true;
                Singleton<GameObjectNetworkFrame>.Instance.RequestPurchaseItem(m_store_id, string.Empty, 0L);
            }
            else
            {
                MonoSingleton<SoundManager>.Instance.PlayBtnSE(btn);
                PanelPopupShopCashIngame popup = Singleton<PopupUI>.Instance.GetPanel<PanelPopupShopCashIngame>("PanelShopCashIngame");
                UIPopupPanelManager.PlayPopup(popup);
            }
        }
        else if (btn == btnClose)
        {
            MonoSingleton<SoundManager>.Instance.PlayBtnSE(btn);
            ExecuteCallback(false);
        }
        else if (btn == btnShop)
        {
            MonoSingleton<SoundManager>.Instance.PlayBtnSE(btn);
            PanelPopupShopCashIngame popup = Singleton<PopupUI>.Instance.GetPanel<PanelPopupShopCashIngame>("PanelShopCashIngame");
            UIPopupPanelManager.PlayPopup(popup);
        }
    }

    /// <summary>
    /// Fires the callback at most once, as it is cleared after use; the continue count is raised
    /// for both a purchase and a decline, but only when a callback was set, and the popup closes
    /// either way.
    /// </summary>
    private void ExecuteCallback(bool enabled)
    {
        if (m_callback != null)
        {
            if (enabled == true)
                MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_BUYTIMEARROW);
            m_callback.Invoke(enabled, m_type, m_value);
            m_callback = null;

            MonoSingleton<MCGoliathManager>.Instance.AddSagaContinueCount();

            Out();
        }
        else
        {
            Out();
        }
    }

    /// <summary>
    /// Success for a different store id is ignored, so other purchases completing meanwhile do not
    /// trigger this offer's callback.
    /// </summary>
    [ProtocolMethod(GS2CProtocol.PurchaseItemResult, eMethodSequence.Third)]
    void OnPurchaseItemResult(Pack_PurchaseItems packet)
    {
        if (packet.errCode == ErrCode.Success && packet.shopID == m_store_id)
        {
            ExecuteCallback(true);

            MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.SE_COUNTINUE, 0.5f);
        }
    }
}
