/*
 * Stamina popup for the challenge mode. On open it shows current stamina, the time until the next
 * recovery and the price of the fixed full-refill store item, and picks one of three state objects
 * from network play and stamina. Buy starts an in-app purchase, sends the player to the chip or
 * cash shop if the price is out of reach, or requests the purchase from the game server. A
 * successful PurchaseItemResult fills stamina to the configured maximum, clears the recovery
 * timer, saves locally and sends the saga. Other buttons close the popup, reset the application or
 * switch to PvP select.
 */
using UnityEngine;
using NetworkCommon;
using I2.Loc;
using TableHeader;
using System;

public class PanelPopupStamina : UINetPopupPanel
{
    [SerializeField]
    private GameObject btnClose;

    [SerializeField]
    private GameObject btnBuy;

    [SerializeField]
    private GameObject btnOk;

    [SerializeField]
    private GameObject btnConnect;

    [SerializeField]
    private GameObject btnPvpSet;

    [SerializeField]
    private UILabel labelPrice;

    [SerializeField]
    private UILabel labelStamina;

    [SerializeField]
    private UILabel labelTime; //충전 시간 표시

    [SerializeField]
    private GameObject objDisable;

    [SerializeField]
    private GameObject objOnline;

    [SerializeField]
    private GameObject objOffline;

    private void Awake()
    {
        UIEventListener.Get(btnClose).onClick = OnClickBtn;
        UIEventListener.Get(btnBuy).onClick = OnClickBtn;
        UIEventListener.Get(btnOk).onClick = OnClickBtn;
        UIEventListener.Get(btnConnect).onClick = OnClickBtn;
        UIEventListener.Get(btnPvpSet).onClick = OnClickBtn;
    }

    protected override void OnIn(bool isFirstCall)
    {
        base.OnIn(isFirstCall);

        // All three state objects are hidden first so only the one chosen below shows; all stay
        // hidden when there is no local saga data.
        objDisable.SetActive(false);
        objOnline.SetActive(false);
        objOffline.SetActive(false);

        JSONSaga saga = Singleton<GlobalData>.Instance.GetSagaDataInLocal();
        if (null != saga)
        {
            TableHeader_CommonConfig dataMax = TableManager.GetData<TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "ChallengeSaga_Stamina_Max");
            TableHeader_CommonConfig dataCycle = TableManager.GetData<TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "ChallengeSaga_Stamina_Cycle_Time");
            // In network play, positive stamina shows objDisable and zero shows objOnline; outside
            // network play objOffline shows regardless of stamina.
            if (true == VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsNetPlay())
            {
                if (0 < saga.stamina)
                {
                    objDisable.SetActive(true);
                }
                else
                {
                    objOnline.SetActive(true);
                }
            }
            else
            {
                objOffline.SetActive(true);
            }

            //충전 시간 표시

            TimeSpan cycleTime = StaticUtil.StringToTimeSpan(dataCycle.Value1);
            // Remaining time is the cycle length minus the time since recovertime, in ticks. For
            // example, with a 30-minute cycle and recovertime 10 minutes ago, 20 minutes remain.
            TimeSpan remainTime = new TimeSpan(cycleTime.Ticks - (DateTime.UtcNow.Ticks - saga.recovertime));

            //충전 회복 시간이 있으면서, 충전량이 MAX 가 아니면 충전시간을 표시한다.
            if (saga.recovertime > 0 && saga.stamina < int.Parse(dataMax.Value1))
            {
                // A time is shown only while a recovery is running (recovertime above 0, the value
                // the purchase handler resets to) and stamina is below the parsed max. Only the
                // largest nonzero unit is shown, truncated: 1h 20min shows 1h, 5min 30s shows
                // 5min, and 40s shows 40s.
                if (remainTime.Hours > 0)
                {
                    labelTime.text = string.Format("{0} {1}h", LocalizationManager.GetTermTranslation("Stamina_PurchaseOnline_Time"), remainTime.Hours);
                }
                else if (remainTime.Minutes > 0)
                {
                    labelTime.text = string.Format("{0} {1}min", LocalizationManager.GetTermTranslation("Stamina_PurchaseOnline_Time"), remainTime.Minutes);
                }
                else if (remainTime.Seconds >= 0)
                {
                    labelTime.text = string.Format("{0} {1}s", LocalizationManager.GetTermTranslation("Stamina_PurchaseOnline_Time"), remainTime.Seconds);
                }
            }
            else
            {
                labelTime.text = string.Empty;
            }

            //가격 표시
            labelStamina.text = saga.stamina.ToString();
            // The refill item's store ID comes from the ChallengeSaga_Stamina_Full_Item_ID config
            // entry, parsed as an int.
            int itemStoreID = int.Parse(TableManager.GetData<TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "ChallengeSaga_Stamina_Full_Item_ID").Value1);
            TableHeader_Store store = TableManager.GetData<TableHeader_Store>(TableManager.TableType.Store, itemStoreID);

            // A cash price takes precedence over a chip price. An item with neither that is
            // registered as IAP shows the GetIAPValue text; otherwise labelPrice keeps its earlier
            // text.
            if (store.Cash > 0)
            {
                labelPrice.text = store.Cash.ToString();
            }
            else if (store.Chip > 0)
            {
                labelPrice.text = store.Chip.ToString();
            }
            else if (StaticUtil.IsIAP(store.ID))
            {
                labelPrice.text = TableManager.GetIAPValue(store);
            }
        }
        
    }

    protected override void OnOut()
    {
        base.OnOut();
    }

    protected override void OnEventEscape()
    {
        if (true == btnClose.activeInHierarchy)
        {
            OnClickBtn(btnClose);
        }
    }

    private void OnClickBtn(GameObject btn)
    {
        // Every click plays the button sound first, even one matching no branch.
        MonoSingleton<SoundManager>.Instance.PlayBtnSE(btn);

        if (btnClose == btn)
        {
            Out();
        }
        else if (btnBuy == btn)
        {
            // 스태미나 풀 충전용으로 정해진 아이템이 하나 있음. 고정
            int itemStoreID = int.Parse(TableManager.GetData<TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "ChallengeSaga_Stamina_Full_Item_ID").Value1);

            // IAP items go through InAppManager behind an INAPP touch-defence overlay, and an
            // analytics purchase event with the product ID and amount is sent right after the
            // request.
            if (true == StaticUtil.IsIAP(itemStoreID))
            {
                Singleton<PopupUI>.Instance.PlayTouchDefence(PopupUI.TOUCH_DEFENCE_TYPE.INAPP);
                TableHeader_Store store = TableManager.GetData<TableHeader_Store>(TableManager.TableType.Store, itemStoreID);
                InAppManager.Instance.PurchaseItem(store.ProductID, "", "lobby");

                GoogleAnalytics.SendEventPurchase(store.ProductID, store.Amount);
            }
            else
            {
                TableHeader_Store store = TableManager.GetData<TableHeader_Store>(TableManager.TableType.Store, itemStoreID);

                // Max here means affordable: type only changes when a price is positive and above
                // the player's balance, with cash checked before chips.
                Enum_ItemType type = Enum_ItemType.Max;

                // For example, a cash price of 50 with 30 held selects Cash and opens the cash
                // shop. Cash 0 and Chip 1000 with 5000 displayed chips leaves Max and sends the
                // purchase request.
                if ((0 < store.Cash) && (store.Cash > Singleton<UserManager>.Instance.LocalUser.playerData.Cash))
                {
                    type = Enum_ItemType.Cash;
                }
                else if ((0 < store.Chip) && (store.Chip > Singleton<UserManager>.Instance.LocalUser.playerData.GetDisplayChipValue()))
                {
                    type = Enum_ItemType.Chip;
                }

                if (Enum_ItemType.Chip == type)
                {
                    PanelPopupShop panelShop = Singleton<PopupUI>.Instance.GetPanel<PanelPopupShop>("PanelShopBack");
                    panelShop.Show(Enum_ShopCategoryType.Chip, true);
                }
                else if (Enum_ItemType.Cash == type)
                {
                    PanelPopupShop panelShop = Singleton<PopupUI>.Instance.GetPanel<PanelPopupShop>("PanelShopBack");
                    panelShop.Show(Enum_ShopCategoryType.Cash, true);
                }
                else
                {
                    Singleton<GameObjectNetworkFrame>.Instance.RequestPurchaseItem(itemStoreID, "", 0);
                }
            }
        }
        else if (btnOk == btn)
        {
            Out();
        }
        else if(btnConnect == btn)
        {
            // Connect resets the whole application through BasePhase.
            BasePhase.ResetApplication();
        }
        else if(btnPvpSet == btn)
        {
            Singleton<GlobalData>.Instance.game_mode = CommonDefines.GameMode.PvP_Match;
            VolatileMonoSingleton<PhaseManager>.Instance_noneCreate.ChangePhase(CommonDefines.Phase.PvPSelect, null);
        }
    }

    /// <summary>
    /// Handles the same PurchaseItemResult protocol that PanelPopupShopItems and PanelPopupTicket
    /// bind, with sequence Third where they use Fifth. The PACKET touch defence is stopped on every
    /// result; only Err_Success refills stamina and closes the popup.
    /// </summary>
    [ProtocolMethod(GS2CProtocol.PurchaseItemResult, eMethodSequence.Third)]
    private void OnPurchaseItemResult(Pack_PurchaseItems packet)
    {
        Singleton<PopupUI>.Instance.StopTouchDefence(PopupUI.TOUCH_DEFENCE_TYPE.PACKET);

        if (ErrCode.Err_Success == packet.errCode)
        {
            Singleton<GlobalData>.Instance.PanelPopupPurchaseComplete(null);

            JSONSaga saga = Singleton<GlobalData>.Instance.GetSagaDataInLocal();
            if (null != saga)
            {
                TableHeader_CommonConfig data = TableManager.GetData<TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "ChallengeSaga_Stamina_Max");

                // A purchase sets stamina straight to the configured max rather than adding to it,
                // zeroes recovertime so no recovery time is shown, and stamps time with the
                // current UTC ticks.
                saga.stamina = int.Parse(data.Value1);
                saga.recovertime = 0;
                saga.time = DateTime.UtcNow.Ticks;

                // Saved locally first, then sent to the server with the player's session ID.
                Singleton<GlobalData>.Instance.SaveSagaDataInLocal(saga);
                MonoSingleton<WWWManager>.Instance.RequestUpdateSaga(Singleton<UserManager>.Instance.LocalUser.playerData.SessionID, saga);
            }

            Out();
        }
    }
}
