/*
 * Hosts the lobby shop: a profile bar and a bottom menu attached to this panel, plus one category
 * sub-panel stacked on top of it. Show picks a category, and ShowMenu closes the previous
 * sub-panel, fetches the new one and plays both together; a category chosen on the main page comes
 * back through OnClickMainMenu. While the panel is in, the Timer coroutine updates the stamina
 * countdown every frame, and OnOut stops it and resets the current type. Two network handlers
 * refresh the profile bar and the gift badge.
 */
using System;
using System.Collections;
using NetworkCommon;
using TableHeader;
using MIMEDOR.Client.Lobby.UI;

public class PanelPopupShop : UIPopupPanelAttach
{
    /// <summary>
    /// MAX means no category is showing; OnOut resets to it so the next Show is never skipped.
    /// </summary>
    private Enum_ShopCategoryType m_type = Enum_ShopCategoryType.MAX;
    /// <summary>
    /// A one-element array holding the active category panel, passed whole to PlayPopup.
    /// </summary>
    private PanelPopupShopCommon[] _popup_shop = new PanelPopupShopCommon[1];


    protected override void OnAwake()
    {
        base.OnAwake();

        GetAttachedScript<UIObjectProfile>("ItemBarMain").SetVisualSet(UIObjectProfile.VisualSet.TicketSet);
        GetAttachedScript<UIObjectMenu>("ItemBarBottom").SetActType(UIObjectMenu.ActType.Shop);
        GetAttachedScript<UIObjectMenu>("ItemBarBottom").SetMenuClickEvent(ClickBottomMenu);
    }

    protected override void OnIn(bool isFirstCall)
    {
        base.OnIn(isFirstCall);

        GetAttachedScript<UIObjectProfile>("ItemBarMain").SetData(Singleton<UserManager>.Instance.LocalUser);
        GetAttachedScript<UIObjectMenu>("ItemBarBottom").SetGiftboxBadge();

        // Started by name so Clear can stop it with the same string; renaming one without the
        // other leaves the loop running.
        StartCoroutine("Timer");
    }

    protected override void OnFocus()
    {
        base.OnFocus();

        GetAttachedScript<UIObjectMenu>("ItemBarBottom").SetGiftboxBadge();
    }

    public void Show(Enum_ShopCategoryType type, bool call_from_shortcut)
    {
        // Asking for the category already on screen does nothing.
        if (UIPopupPanelManager.CurrentMainPopupPanel == this && m_type == type)
        {
            return;
        }

        // When called from a shortcut while the menu is open, the current level is closed first.
        if (UIObjectMenu.IsMenuActivated() && call_from_shortcut)
        {
            UIPopupPanelManager.CloseCurrLevel();
        }
        ShowMenu(type);

        m_type = type;
    }

    private IEnumerator Timer()
    {
        while (true)
        {
            // Checked every frame; asks the server for stamina whenever player data says an update
            // is needed.
            if (Singleton<UserManager>.Instance_noneCreate.LocalUser.playerData.NeedStaminaUpdate())
            {
                Singleton<GameObjectNetworkFrame>.Instance.RequestStamina();
            }

            if (Singleton<UserManager>.Instance_noneCreate.LocalUser.playerData.StaminaTime != default(System.DateTime))
            {
                var stamina_cycle_time = TableManager.GetData<TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "Stamina_Cycle_Time");
                TimeSpan recoverTime = NetworkCommon.StaticUtil.StringToTimeSpan(stamina_cycle_time.Value1);
                // Remaining time is the cycle length minus the time since StaminaTime. For
                // example, a 10-minute cycle with 3 minutes passed by server time shows 7 minutes;
                // the value goes negative once a full cycle has passed.
                TimeSpan staminaTime = new TimeSpan(recoverTime.Ticks - (Singleton<GlobalData>.Instance.GetServerTime().Ticks - Singleton<UserManager>.Instance_noneCreate.LocalUser.playerData.StaminaTime.Ticks));

                var max_stamina = TableManager.GetData<TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "Stamina_Max");

                // The countdown shows only while a recovery time is set and stamina is below the
                // configured maximum.
                if (Singleton<UserManager>.Instance_noneCreate.LocalUser.playerData.StaminaTime.Ticks > 0 &&
                    Singleton<UserManager>.Instance_noneCreate.LocalUser.playerData.Stamina < int.Parse(max_stamina.Value1))
                {
                    GetAttachedScript<UIObjectProfile>("ItemBarMain").SetStaminaTimer(true, staminaTime);
                }
                else
                {
                    GetAttachedScript<UIObjectProfile>("ItemBarMain").SetStaminaTimer(false);
                }

            }
            else
            {
                GetAttachedScript<UIObjectProfile>("ItemBarMain").SetStaminaTimer(false);
            }

            // Waits one frame per loop.
            yield return null;
        }
    }

    private void ShowMenu(Enum_ShopCategoryType type)
    {
        // 이전 뷰 닫기
        if (_popup_shop[0] != null)
        {
            // Sends the previous category panel out before the new one replaces it.
            _popup_shop[0].Out();
        }

        switch (type)
        {
            case Enum_ShopCategoryType.Special:
                _popup_shop[0] = Singleton<PopupUI>.Instance.GetPanel<PanelPopupShopSpecial>("PanelShopSpecial");
                break;
            case Enum_ShopCategoryType.Item:
                _popup_shop[0] = Singleton<PopupUI>.Instance.GetPanel<PanelPopupShopItems>("PanelShopItem");
                break;
            case Enum_ShopCategoryType.Stamina:
                _popup_shop[0] = Singleton<PopupUI>.Instance.GetPanel<PanelPopupShopStamina>("PanelShopStamina");
                break;
            case Enum_ShopCategoryType.Cash:
                _popup_shop[0] = Singleton<PopupUI>.Instance.GetPanel<PanelPopupShopCash>("PanelShopCash");
                break;
            case Enum_ShopCategoryType.Chip:
                _popup_shop[0] = Singleton<PopupUI>.Instance.GetPanel<PanelPopupShopChip>("PanelShopChip");
                break;
            // Any other type, MAX included, opens the main page, and its category clicks come back
            // to OnClickMainMenu.
            default:
                _popup_shop[0] = Singleton<PopupUI>.Instance.GetPanel<PanelPopupShopMain>("PanelShopMain");
                PanelPopupShopMain main_pop = _popup_shop[0] as PanelPopupShopMain;
                main_pop.SetCallback(new Action<TableHeader_StoreCategory>(OnClickMainMenu));
                break;
        }

        // 쌓기
        UIPopupPanelManager.PlayPopup(this, _popup_shop, true);
    }

    protected override void OnOut()
    {
        Clear();
        base.OnOut();

        m_type = Enum_ShopCategoryType.MAX;
    }

    protected override void OnEventEscape()
    {
        GetAttachedScript<UIObjectMenu>("ItemBarBottom").SetBackState();
    }

    private void Clear()
    {
        StopCoroutine("Timer");
    }

    private bool ClickBottomMenu(UIObjectMenu.ActType type)
    {
        UIPopupPanelManager.CloseCurrLevel();
        // Closes the current level and returns true only when the active sub-panel is the main
        // page.
        return _popup_shop[0] as PanelPopupShopMain != null;
    }

    private void OnClickMainMenu(TableHeader_StoreCategory category)
    {
        UIPopupPanelManager.CloseCurrLevel();

        switch (category.ShopCategoryType)
        {
            // Equipment does not open a shop page: it switches the bottom menu's base state
            // instead.
            case Enum_ShopCategoryType.Equipment:
                UIObjectMenu.ChangeBaseState(UIObjectMenu.ActType.Equipment);
                break;
            default:
                Show(category.ShopCategoryType, false);
                break;
        }
    }

    #region NetworkResponse
    [ProtocolMethod((Nettention.Proud.RmiID)1301, eMethodSequence.Third)]
    private void OnLocalPlayerData()
    {
        // Refreshes the profile bar from the local user when the attributed response arrives.
        GetAttachedScript<UIObjectProfile>("ItemBarMain").SetData(Singleton<UserManager>.Instance.LocalUser);
    }

    [ProtocolMethod((Nettention.Proud.RmiID)1501, eMethodSequence.Second)]
    private void OnRewardGiftInfos(Pack_Gift packet)
    {
        // Updates the gift box badge when gift info arrives; the packet itself is not read.
        GetAttachedScript<UIObjectMenu>("ItemBarBottom").SetGiftboxBadge();
    }
    #endregion
}
