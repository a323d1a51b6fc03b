/*
 * Displays one shop entry for an equippable item and handles its buy and equip buttons. Activate
 * fills the name, up to two effect rows, the ownership state, the price, a level lock and the
 * icon, and stores the row for the click handlers. A buy click first checks capacity, then asks
 * for confirmation; CallbackBuyOk checks the balance and sends the purchase request. A select
 * click equips the item and asks the shared parent popup to reload, so SetParentTransform must
 * have been called beforehand.
 */
using UnityEngine;
using NetworkCommon;

public class UIObjectItemArrow : MonoBehaviour
{
    [SerializeField] UILabel labelItemName;

    [SerializeField] UISprite sprCash;
    [SerializeField] UILabel labelCash;

    [SerializeField] UITexture texItem;

    [SerializeField] UILabel labelDesc1;
    [SerializeField] GameObject objStat1;
    [SerializeField] UISprite sprStat1;

    [SerializeField] UILabel labelDesc2;
    [SerializeField] GameObject objStat2;
    [SerializeField] UISprite sprStat2;

    [SerializeField] UILabel labelAmount;
    [SerializeField] GameObject objCash;
    
    [SerializeField] GameObject objLock;
    [SerializeField] GameObject btnBuy;
    [SerializeField] GameObject btnBuySelect;
    [SerializeField] GameObject btnBuyEquiped;
    [SerializeField] GameObject btnSelect;
    [SerializeField] GameObject objSelect;
    [SerializeField] GameObject objEquiped;

    [SerializeField] GameObject btnSelectBasic;
    [SerializeField] GameObject objEquipedBasic;

    [SerializeField] UILabel labelLock;

    /// <summary>
    /// Static and shared by every instance, so the last SetParentTransform call sets the popup that
    /// every entry reloads.
    /// </summary>
    static PanelPopupShopCommon s_parentPopup = null;
    
    /// <summary>
    /// Set by Activate and read by every click handler and by ValidPurchaseItem, so Activate must
    /// run before any button is used.
    /// </summary>
    TableHeader.TableHeader_ItemBase m_targetData = null;
    
    void Awake()
    {
        UIEventListener.Get(btnBuy).onClick = OnClickBtn;
        UIEventListener.Get(btnBuySelect).onClick = OnClickBtn;
        UIEventListener.Get(btnBuyEquiped).onClick = OnClickBtn;
        UIEventListener.Get(btnSelect).onClick = OnClickBtn;
        UIEventListener.Get(btnSelectBasic).onClick = OnClickBtn;
    }

    public static void SetParentTransform(Transform parent, PanelPopupShopCommon parentPopup)
    {
        s_parentPopup = parentPopup;
    }

    public void Activate(TableHeader.TableHeader_ItemBase data)
    {
        Clear();

        m_targetData = data;

        labelItemName.text = I2.Loc.LocalizationManager.GetTermTranslation(data.ItemDisplayName);
        labelDesc1.text = string.Empty;
        objStat1.SetActive(false);
        labelDesc2.text = string.Empty;
        objStat2.SetActive(false);

        // EffectID is split on commas, and only positions 0 and 1 reach a row. Entries that are
        // "none" or have Gauge -1 leave their row empty. The rows are matched by position, so a
        // "none" first entry leaves row 1 empty while the second effect still fills row 2.
        string[] efficts = data.EffectID.Split(',');
        for (int i = 0, max = efficts.Length; i < max; ++i)
        {
            if (efficts[i] == "none")
            {
                continue;
            }

            TableHeader.TableHeader_ItemEffect effect = Singleton<TableManager>.Instance.GetItemDetailData<TableHeader.TableHeader_ItemEffect>(efficts[i]);
            if (effect.Gauge == -1)
            {
                continue;
            }

            if (i == 0)
            {
                // Gauge 0 shows the value as a percentage with no bar. A positive gauge shows only
                // the effect name and fills the bar at gauge/6; for example, Gauge 3 gives 0.5.
                if (effect.Gauge == 0)
                {
                    labelDesc1.text = string.Format("{0} {1}%", effect.EffectType.ToString(), effect.Value);
                    objStat1.SetActive(false);
                }
                else
                {
                    labelDesc1.text = string.Format("{0}", effect.EffectType.ToString());
                    objStat1.SetActive(true);
                    sprStat1.fillAmount = effect.Gauge / 6.0f;
                }
            }
            else if (i == 1)
            {
                if (effect.Gauge == 0)
                {
                    labelDesc2.text = string.Format("{0} {1}%", effect.EffectType.ToString(), effect.Value);
                    objStat2.SetActive(false);
                }
                else
                {
                    labelDesc2.text = string.Format("{0}", effect.EffectType.ToString());
                    objStat2.SetActive(true);
                    sprStat2.fillAmount = effect.Gauge / 6.0f;
                }
            }           
        }

        bool isGet = false;
        GameItem game_item = null;
        // The loop has no break, so if several owned items share this table ID, the last one is
        // used.
        for (int i = 0, max = Singleton<UserManager>.Instance.LocalUser.Items.Count; i < max; ++i)
        {
            if (Singleton<UserManager>.Instance.LocalUser.Items[i].TableID == data.ID)
            {
                isGet = true;
                game_item = Singleton<UserManager>.Instance.LocalUser.Items[i];
            }
        }

        // Every state marker is hidden first, so at most one of the equipped, select or buy states
        // is switched on below.
        objCash.SetActive(false);
        btnBuy.SetActive(false);
        objLock.SetActive(false);
        objSelect.SetActive(false);
        objEquiped.SetActive(false);
        btnSelectBasic.SetActive(false);
        objEquipedBasic.SetActive(false);
                
        TableHeader.TableHeader_Store store_data = Singleton<TableHeader.TableDataManager>.Instance.GetShopDataForRecover(data.ID);

        if (isGet == true)
        {
            // An owned item with no default durability reads "Free" and offers only the basic
            // equip or select controls.
            if (data.DefaultDurability == 0)
            {
                labelAmount.text = "Free";

                if (Singleton<UserManager>.Instance.LocalUser.playerData.GetEquipGameItem(data.EquipType).TableID == data.ID)
                {
                    objEquipedBasic.SetActive(true);
                }
                else
                {
                    btnSelectBasic.SetActive(true);
                }
            }
            else
            {
                labelAmount.text = string.Format("AMOUNT : {0}", game_item.DurablePoint);

                // The amount text is black above 5 and red at 5 or below; for example, 5 turns
                // red.
                if (game_item.DurablePoint > 5)
                {
                    labelAmount.color = new Color32(0, 0, 0, 255);
                }
                else
                {
                    labelAmount.color = new Color32(178, 12, 12, 255);
                }

                // Being equipped takes priority over the empty case, so an equipped item with 0
                // points shows the equipped marker rather than buy.
                if (Singleton<UserManager>.Instance.LocalUser.playerData.GetEquipGameItem(data.EquipType).TableID == data.ID)
                {
                    objEquiped.SetActive(true);
                }
                else if (game_item.DurablePoint == 0)
                {
                    btnBuy.SetActive(true);
                }
                else
                {
                    objSelect.SetActive(true);
                }
            }
        }
        else
        {
            // An item the player does not own always shows the buy button, unless the level lock
            // below hides it.
            labelAmount.text = string.Format("");
            btnBuy.SetActive(true);
        }

        // A price is shown only for durable items. Chips are preferred over cash here, the reverse
        // of the order used when charging in CallbackBuyOk. If neither price is positive, the IAP
        // text is used.
        if (data.DefaultDurability > 0)
        {
            objCash.SetActive(true);

            if (store_data.Chip > 0)
            {
                sprCash.spriteName = CommonDefines.GetDefaultItemIconName(TableHeader.Enum_ItemType.Chip, TableHeader.Enum_EquipType.none);
                labelCash.text = string.Format("{0:#,0}", store_data.Chip);
            }
            else if (store_data.Cash > 0)
            {
                sprCash.spriteName = CommonDefines.GetDefaultItemIconName(TableHeader.Enum_ItemType.Cash, TableHeader.Enum_EquipType.none);
                labelCash.text = string.Format("{0:#,0}", store_data.Cash);
            }
            else if (StaticUtil.IsIAP(store_data.ID))
            {
                sprCash.spriteName = CommonDefines.GetDefaultItemIconName(TableHeader.Enum_ItemType.Cash, TableHeader.Enum_EquipType.none);
                labelCash.text = TableManager.GetIAPValue(store_data);
            }
        }

        // The level lock runs last and overrides the buy and select buttons, but leaves the
        // equipped markers visible.
        if (Singleton<UserManager>.Instance.LocalUser.playerData.Level < data.RequiredLevel)
        {
            objLock.SetActive(true);
            labelLock.text = string.Format("LV. {0}", data.RequiredLevel);
            
            btnBuy.SetActive(false);
            objSelect.SetActive(false);
            btnSelectBasic.SetActive(false);
        }
        
        // The texture is loaded from Resources under "Textures/" plus IconID; the as-cast gives
        // null if nothing suitable is found.
        texItem.mainTexture = Resources.Load("Textures/" + data.IconID) as Texture;
        texItem.MakePixelPerfect();
    }

    void Clear()
    {
    }

    /// <summary>
    /// All three buy buttons behave the same: a capacity check, then an OK/CANCEL confirmation that
    /// answers through CallbackBuyOk.
    /// </summary>
    void OnClickBtn(GameObject btn)
    {
        MonoSingleton<SoundManager>.Instance.PlayBtnSE();

        if (btn == btnBuy)
        {
            if (ValidPurchaseItem() == true)
            {
                PanelPopupMessage panel = Singleton<PopupUI>.Instance.GetPanel<PanelPopupMessage>("PanelPopupMessage");
                panel.SetData(CommonDefines.MessageType.OKCANCEL, string.Format(I2.Loc.LocalizationManager.GetTermTranslation("MessageBox_BuyReconfirm"), I2.Loc.LocalizationManager.GetTermTranslation(m_targetData.ItemDisplayName)), CallbackBuyOk);

                UIPopupPanelManager.PlayPopup(panel);
            }
        }
        else if (btn == btnBuySelect)
        {
            if (ValidPurchaseItem() == true)
            {
                PanelPopupMessage panel = Singleton<PopupUI>.Instance.GetPanel<PanelPopupMessage>("PanelPopupMessage");
                panel.SetData(CommonDefines.MessageType.OKCANCEL, string.Format(I2.Loc.LocalizationManager.GetTermTranslation("MessageBox_BuyReconfirm"), I2.Loc.LocalizationManager.GetTermTranslation(m_targetData.ItemDisplayName)), CallbackBuyOk);

                UIPopupPanelManager.PlayPopup(panel);
            }
        }
        else if (btn == btnBuyEquiped)
        {
            if (ValidPurchaseItem() == true)
            {
                PanelPopupMessage panel = Singleton<PopupUI>.Instance.GetPanel<PanelPopupMessage>("PanelPopupMessage");
                panel.SetData(CommonDefines.MessageType.OKCANCEL, string.Format(I2.Loc.LocalizationManager.GetTermTranslation("MessageBox_BuyReconfirm"), I2.Loc.LocalizationManager.GetTermTranslation(m_targetData.ItemDisplayName)), CallbackBuyOk);

                UIPopupPanelManager.PlayPopup(panel);
            }
        }
        else if (btn == btnSelect)
        {
            Singleton<UserManager>.Instance.LocalUser.playerData.ChangeEquipItem(m_targetData);
            // The equip changes local player data, then the shared parent popup reloads the list
            // so every entry reflects the new equipped item.
            s_parentPopup.LoadData(false);
        }
        else if (btn == btnSelectBasic)
        {
            Singleton<UserManager>.Instance.LocalUser.playerData.ChangeEquipItem(m_targetData);
            s_parentPopup.LoadData(false);
        }
    }

    /// <summary>
    /// Acts only when the confirmation returned true. Max serves as the "enough funds" value. If
    /// cash is short, chips are not checked, and the popup's format string receives the enum name
    /// of the currency that is short.
    /// </summary>
    void CallbackBuyOk(bool enabled)
    {
        if (enabled == true)
        {
            TableHeader.TableHeader_Store shopData = Singleton<TableHeader.TableDataManager>.Instance.GetShopDataForRecover(m_targetData.ID);
            TableHeader.Enum_ItemType notEnoughType = TableHeader.Enum_ItemType.Max;

            if (shopData.Cash > 0 && shopData.Cash > Singleton<UserManager>.Instance.LocalUser.playerData.Cash)
            {
                notEnoughType = TableHeader.Enum_ItemType.Cash;
            }
            else if (shopData.Chip > 0 && shopData.Chip > Singleton<UserManager>.Instance.LocalUser.playerData.GetDisplayChipValue())
            {
                notEnoughType = TableHeader.Enum_ItemType.Chip;
            }

            if (notEnoughType != TableHeader.Enum_ItemType.Max)
            {
                PanelPopupMessage panel = Singleton<PopupUI>.Instance.GetPanel<PanelPopupMessage>("PanelPopupMessage");
                panel.SetData(CommonDefines.MessageType.OK, string.Format(I2.Loc.LocalizationManager.GetTermTranslation("MessageBox_NoEnoughCashChips"), notEnoughType, I2.Loc.LocalizationManager.GetTermTranslation(m_targetData.ItemDisplayName)));

                UIPopupPanelManager.PlayPopup(panel);
            }
            else
            {
                Singleton<GameObjectNetworkFrame>.Instance.RequestPurchaseItem(shopData.ID, string.Empty, 0);
            }
        }
    }

    /// <summary>
    /// Blocks the purchase when the owned amount plus the pack amount would exceed MaxAmount. For
    /// example, 95 owned plus 10 over a cap of 100 shows the max-out popup and returns false. Items
    /// the player does not own always pass.
    /// </summary>
    bool ValidPurchaseItem()
    {
        TableHeader.TableHeader_Store shopData = Singleton<TableHeader.TableDataManager>.Instance.GetShopDataForRecover(m_targetData.ID);

        GameItem game_item = Singleton<UserManager>.Instance.LocalUser.Items.Find(r => r.TableID == m_targetData.ID);
        if (game_item != null && game_item.DurablePoint + shopData.Amount > m_targetData.MaxAmount)
        {
            PanelPopupMessage panel = Singleton<PopupUI>.Instance.GetPanel<PanelPopupMessage>("PanelPopupMessage");
            panel.SetData(CommonDefines.MessageType.OK, string.Format(I2.Loc.LocalizationManager.GetTermTranslation("Noti_ItemMaxOut"), m_targetData.MaxAmount));

            UIPopupPanelManager.PlayPopup(panel);
            return false;
        }

        return true;
    }
}
