/*
 * Runs the in-game HUD for two consumable item slots, the equipment shortcut, the pause button and
 * the arrow counter. SetData reads store ids from FieldManager and resolves them through
 * TableManager into item rows and popup labels. It keeps the rows in m_item1/m_item2, and every
 * later method compares incoming table item ids against them. SetItemButton then reads the local
 * inventory counts, while UpdateData, SetItemEffect, SetUseBtn and SetReserveBtn react to turn
 * changes and match results. All clicks go into OnClickBtn, which either toggles a buy popup when
 * a slot has no stock or sends a use or cancel request through MatchNetworkFrame and locks the
 * slot buttons until SetUseBtn or SetReserveBtn unlocks them.
 */
using UnityEngine;
using System.Linq;
using TableHeader;

/// <summary>
/// Every widget is a serialized scene reference. Only the five-pack buttons and labels, the profile
/// icons and the use-effect object are null-checked before use; the rest are used directly.
/// </summary>
public class UIObjectIngameItem : MonoBehaviour
{
    [SerializeField] GameObject btnEquip;
    [SerializeField] GameObject btnPause;

    [SerializeField] GameObject btnItem1;
    [SerializeField] GameObject btnItem2;

    [SerializeField] GameObject btnEquipNotiBow;
    [SerializeField] GameObject btnEquipNotiArrow;

    [SerializeField] GameObject objEmoticon;
    [SerializeField] GameObject objEquipTutorial;
    [SerializeField] GameObject objItem1Tutorial;
    [SerializeField] GameObject objItem2Tutorial;

    [SerializeField] GameObject btnPopup1Buy;
    [SerializeField] GameObject btnPopup2Buy;

    /// <summary>
    /// Five-pack buy buttons are bound to the Sub id list. Awake registers btnPopup2Buy5 only when
    /// btnPopup1Buy5 is set, so the two are expected to be assigned together.
    /// </summary>
    [SerializeField] GameObject btnPopup1Buy5;
    [SerializeField] GameObject btnPopup2Buy5;

    [SerializeField] GameObject objItem1Badge;
    [SerializeField] UILabel labelItem1Amount;
    [SerializeField] GameObject objUseItem1;
    [SerializeField] GameObject objPopupItem1;
    [SerializeField] UILabel labelPopup1Name;
    [SerializeField] UILabel labelPopup1Info;
    [SerializeField] UILabel labelPopup1Amount;
    [SerializeField] UILabel labelPopup1Cash;
    [SerializeField] UILabel labelPopup1Amount5;
    [SerializeField] UILabel labelPopup1Cash5;

    [SerializeField] GameObject objItem2Badge;
    [SerializeField] UILabel labelItem2Amount;
    [SerializeField] GameObject objUseItem2;
    [SerializeField] GameObject objPopupItem2;
    [SerializeField] UILabel labelPopup2Name;
    [SerializeField] UILabel labelPopup2Info;
    [SerializeField] UILabel labelPopup2Amount;
    [SerializeField] UILabel labelPopup2Cash;
    [SerializeField] UILabel labelPopup2Amount5;
    [SerializeField] UILabel labelPopup2Cash5;

    [SerializeField] GameObject objProfileMeIcon1;
    [SerializeField] GameObject objProfileMeIcon2;
    [SerializeField] GameObject objProfileRivalIcon1;
    [SerializeField] GameObject objProfileRivalIcon2;

    [SerializeField] GameObject objBowIcon;
    [SerializeField] GameObject objArrowIcon;
    [SerializeField] GameObject objArrowCount;
    [SerializeField] UILabel labelArrowCount;
    [SerializeField] GameObject objInfinity;
    [SerializeField] GameObject objArrowWarning;
    [SerializeField] GameObject objArrowCountRoot;

    [SerializeField] GameObject objItemUseEffect;
    [SerializeField] UILabel labelItemUseEffect;
    
    /// <summary>
    /// Item rows for slot 1 and slot 2, set by SetData. A slot stays null when its store id entry
    /// is empty, and SetItemButton then clears that slot's button flag.
    /// </summary>
    TableHeader_ItemBase m_item1 = null;
    TableHeader_ItemBase m_item2 = null;

    /// <summary>
    /// Intended visibility of each slot button. SetPull(true) restores the buttons from these
    /// flags, so a slot hidden by SetUseBtn or SetItemEffect stays hidden until UpdateData sets
    /// both flags back to true.
    /// </summary>
    bool m_activeBtn1;
    bool m_activeBtn2;
    /// <summary>
    /// Click lock shared by both slots. A use or cancel request sets it to false, and Clear,
    /// SetUseBtn or SetReserveBtn set it back to true. While it is false, slot clicks do nothing.
    /// </summary>
    bool m_enableBtn;

    /// <summary>
    /// Stock counts taken from each item's DurablePoint in SetItemButton. At zero or less, a slot
    /// click toggles the buy popup instead of sending a use request.
    /// </summary>
    int m_item1Count;
    int m_item2Count;

    /// <summary>
    /// Open state of each buy popup. At most one is true, because every path that opens one closes
    /// the other.
    /// </summary>
    bool m_usePopup1;
    bool m_usePopup2;

    /// <summary>
    /// Equipment tab opened by btnEquip. SetArrowCount sets it to Arrow while the arrow warning is
    /// shown, otherwise to Bow.
    /// </summary>
    Enum_EquipType m_equipType = Enum_EquipType.Bow;

    Player m_player = null;

    public bool m_playing_noti;

    /// <summary>
    /// Last panels opened from the equipment and pause buttons, kept so CloseAllPopup can call Out
    /// on them. They stay null until first opened.
    /// </summary>
    PanelEquipment equip_popup = null;
    PanelPopupPause pause_popup = null;

    /// <summary>
    /// Every button is routed to OnClickBtn, which dispatches by comparing the clicked GameObject.
    /// A new button needs both a registration here and a branch there.
    /// </summary>
    void Awake()
    {
        UIEventListener.Get(btnEquip).onClick = OnClickBtn;
        UIEventListener.Get(btnPause).onClick = OnClickBtn;

        UIEventListener.Get(btnItem1).onClick = OnClickBtn;
        UIEventListener.Get(btnItem2).onClick = OnClickBtn;

        UIEventListener.Get(btnPopup1Buy).onClick = OnClickBtn;
        UIEventListener.Get(btnPopup2Buy).onClick = OnClickBtn;

        if (btnPopup1Buy5 != null)
        {
            UIEventListener.Get(btnPopup1Buy5).onClick = OnClickBtn;
            UIEventListener.Get(btnPopup2Buy5).onClick = OnClickBtn;
        }

        UIEventListener.Get(btnEquipNotiBow).onClick = OnClickBtn;
        UIEventListener.Get(btnEquipNotiArrow).onClick = OnClickBtn;
    }

    /// <summary>
    /// Must run before SetItemButton, because it fills the item rows that the inventory lookup
    /// uses. The comma list from GetConsumableItemIds maps entry 0 to slot 1 and entry 1 to slot 2.
    /// StringSplitOptions.None keeps empty entries, so "3," splits into ["3", ""] and only slot 1
    /// is filled. Entry 1 is always indexed, so the list must contain a comma.
    /// </summary>
    public void SetData()
    {
        // Resetting first means a slot whose entry is now empty ends up null instead of keeping
        // the previous round's item.
        m_item1 = null;
        m_item2 = null;

        Clear();
        SetArrowCount();

        // 상점 정보 가져옴
        string[] items = VolatileMonoSingleton<FieldManager>.Instance_noneCreate.GetConsumableItemIds().Split(new[] { "," }, System.StringSplitOptions.None);

        // A non-empty entry is a store table id. The store row gives the pack amount and price,
        // and its ItemTableID leads to the item row whose name and description terms are
        // localized. Amount gets group separators, e.g. 1500 shows as X1,500. Cash keeps up to two
        // decimals, e.g. 1200.5 shows as 1,200.5 and 300 as 300.
        if (CommonDefines.IsEmptyString(items[0]) == false)
        {
            // 소모품 정보 가져옴
            var store_data = Singleton<TableManager>.Instance.GetItemDetailData<TableHeader_Store>(int.Parse(items[0]));
            // 아이템 정보 가져옴
            var item_data = Singleton<TableManager>.Instance.GetItemDetailData<TableHeader_ItemBase>(store_data.ItemTableID);

            labelPopup1Name.text = I2.Loc.LocalizationManager.GetTermTranslation(item_data.ItemDisplayName);
            labelPopup1Info.text = I2.Loc.LocalizationManager.GetTermTranslation(item_data.ItemDisplayDesc);
            labelPopup1Amount.text = string.Format("X{0:#,0}", store_data.Amount);
            labelPopup1Cash.text = string.Format("{0:#,0.##}", store_data.Cash);
            m_item1 = item_data;
        }

        if (CommonDefines.IsEmptyString(items[1]) == false)
        {
            // 소모품 정보 가져옴
            var store_data = Singleton<TableManager>.Instance.GetItemDetailData<TableHeader_Store>(int.Parse(items[1]));
            // 아이템 정보 가져옴
            var item_data = Singleton<TableManager>.Instance.GetItemDetailData<TableHeader_ItemBase>(store_data.ItemTableID);

            labelPopup2Name.text = I2.Loc.LocalizationManager.GetTermTranslation(item_data.ItemDisplayName);
            labelPopup2Info.text = I2.Loc.LocalizationManager.GetTermTranslation(item_data.ItemDisplayDesc);
            labelPopup2Amount.text = string.Format("X{0:#,0}", store_data.Amount);
            labelPopup2Cash.text = string.Format("{0:#,0.##}", store_data.Cash);
            m_item2 = item_data;
        }

        // The Sub list is read only when the five-pack labels exist. It fills the second amount
        // and price pair of each popup, and it also replaces m_item1/m_item2 with the Sub entry's
        // item row, so the slot then tracks that item.
        if (labelPopup1Amount5 != null)
        {
            string[] items_sub = VolatileMonoSingleton<FieldManager>.Instance_noneCreate.GetConsumableItemIdsSub().Split(new[] { "," }, System.StringSplitOptions.None);

            if (CommonDefines.IsEmptyString(items_sub[0]) == false)
            {
                // 소모품 정보 가져옴
                var store_data = Singleton<TableManager>.Instance.GetItemDetailData<TableHeader_Store>(int.Parse(items_sub[0]));
                // 아이템 정보 가져옴
                var item_data = Singleton<TableManager>.Instance.GetItemDetailData<TableHeader_ItemBase>(store_data.ItemTableID);

                labelPopup1Amount5.text = string.Format("X{0:#,0}", store_data.Amount);
                labelPopup1Cash5.text = string.Format("{0:#,0.##}", store_data.Cash);
                m_item1 = item_data;
            }

            if (CommonDefines.IsEmptyString(items_sub[1]) == false)
            {
                // 소모품 정보 가져옴
                var store_data = Singleton<TableManager>.Instance.GetItemDetailData<TableHeader_Store>(int.Parse(items_sub[1]));
                // 아이템 정보 가져옴
                var item_data = Singleton<TableManager>.Instance.GetItemDetailData<TableHeader_ItemBase>(store_data.ItemTableID);

                labelPopup2Amount5.text = string.Format("X{0:#,0}", store_data.Amount);
                labelPopup2Cash5.text = string.Format("{0:#,0.##}", store_data.Cash);
                m_item2 = item_data;
            }
        }
    }

    /// <summary>
    /// Resets transient item UI only: popup flags and objects, in-use markers, slot buttons and the
    /// use effect. Counts, badges and m_activeBtn1/2 are left alone, so a later SetPull(true) can
    /// show the buttons again from those flags.
    /// </summary>
    void ClearUIs()
    {
        m_usePopup1 = false;
        m_usePopup2 = false;

        btnItem1.SetActive(false);
        btnItem2.SetActive(false);

        objUseItem1.SetActive(false);
        objUseItem2.SetActive(false);

        objPopupItem1.SetActive(false);
        objPopupItem2.SetActive(false);

        if (objItemUseEffect != null)
        {
            objItemUseEffect.SetActive(false);
        }
    }

    /// <summary>
    /// Round reset: drops the stored player, unlocks clicks, zeroes counts, hides badges and
    /// profile icons, then runs ClearUIs. It does not touch m_item1/m_item2; SetData nulls those
    /// itself before calling this.
    /// </summary>
    public void Clear()
    {
        m_activeBtn1 = false;
        m_activeBtn2 = false;

        m_enableBtn = true;

        m_item1Count = 0;
        m_item2Count = 0;

        btnItem1.SetActive(false);
        btnItem2.SetActive(false);

        objItem1Badge.SetActive(false);
        objItem2Badge.SetActive(false);

        if (objItemUseEffect != null)
        {
            objItemUseEffect.SetActive(false);
        }

        m_player = null;

        m_playing_noti = false;

        if (objProfileRivalIcon1 != null)
        {
            objProfileMeIcon1.SetActive(false);
            objProfileMeIcon2.SetActive(false);
        }

        if (objProfileRivalIcon1 != null)
        {
            objProfileRivalIcon1.SetActive(false);
            objProfileRivalIcon2.SetActive(false);
        }

        ClearUIs();
    }

    /// <summary>
    /// Puts the arrow area in its base look: bow icon on, with count, warning and both equip
    /// notices off. SetArrowCount calls this first and then hides the bow icon again before
    /// choosing which icon to show.
    /// </summary>
    void ArrowClear()
    {
        labelArrowCount.text = string.Empty;

        objArrowWarning.SetActive(false);
        objArrowCountRoot.SetActive(false);

        objBowIcon.SetActive(true);
        objArrowIcon.SetActive(false);
        objArrowCount.SetActive(false);

        btnEquipNotiArrow.SetActive(false);
        btnEquipNotiBow.SetActive(false);
    }

    /// <summary>
    /// Back-key handling, in priority order. An open buy popup is closed by replaying its slot
    /// click. Only when neither popup is open and the game is playing does it open pause. The
    /// replayed click also plays the sound and completes that slot's tutorial. It closes the popup
    /// only while m_enableBtn is true and the slot count is still zero.
    /// </summary>
    public void SetBackState(bool is_game_playing)
    {
        if (objPopupItem1.activeInHierarchy == true)
        {
            OnClickBtn(btnItem1);
        }
        else if (objPopupItem2.activeInHierarchy == true)
        {
            OnClickBtn(btnItem2);
        }
        else if (is_game_playing == true)
        {
            if (btnPause.activeInHierarchy == true)
            {
                OnClickBtn(btnPause);
            }
        }
    }

    /// <summary>
    /// Single dispatcher for every button; each click plays the button sound first. The three
    /// equipment buttons share the same tutorial reporting and open PanelEquipmentIngame. btnEquip
    /// opens it on m_equipType, while the two notices open it on Bow or Arrow with the equipped
    /// item preselected.
    /// </summary>
    void OnClickBtn(GameObject obj)
    {
        MonoSingleton<SoundManager>.Instance.PlayBtnSE(null);

        if (obj == btnEquip)
        {
            // GA tutorial - 10 : 인게임 빨간 헤드팔 마크 | 11 : 인게임 빨간 헤드팔 마크_스킵
            if (Singleton<TutorialManager>.Instance.IsNeedPlayTutorial(TutorialManager.Type.IngameEquip))
            {
                // Event 10 is sent while the equip tutorial is pending. Event 11 is sent only when
                // it is not pending and the local tutorial_ingame_Equip flag is not set.
                // CompleteTutorial runs in both cases.
                MonoSingleton<MCGoliathManager>.Instance.EventTutorial("consumable", 10, 0);
            }
            else
            {
                if (Singleton<LocalData>.Instance.LoadBool(LocalData.DataType.tutorial_ingame_Equip, false) != true)
                {
                    MonoSingleton<MCGoliathManager>.Instance.EventTutorial("consumable", 11, 0);
                }
            }

            objEquipTutorial.SetActive(false);
            Singleton<TutorialManager>.Instance.CompleteTutorial(TutorialManager.Type.IngameEquip);

            equip_popup = Singleton<PopupUI>.Instance.GetPanel<PanelEquipment>("PanelEquipmentIngame");
            UIPopupPanelManager.PlayPopup(equip_popup);
            equip_popup.SetScrollView(m_equipType, true);
        }
        else if (obj == btnEquipNotiBow)
        {
            // GA tutorial - 10 : 인게임 빨간 헤드팔 마크 | 11 : 인게임 빨간 헤드팔 마크_스킵
            if (Singleton<TutorialManager>.Instance.IsNeedPlayTutorial(TutorialManager.Type.IngameEquip))
            {
                MonoSingleton<MCGoliathManager>.Instance.EventTutorial("consumable", 10, 0);
            }
            else
            {
                if (Singleton<LocalData>.Instance.LoadBool(LocalData.DataType.tutorial_ingame_Equip, false) != true)
                {
                    MonoSingleton<MCGoliathManager>.Instance.EventTutorial("consumable", 11, 0);
                }
            }

            objEquipTutorial.SetActive(false);
            Singleton<TutorialManager>.Instance.CompleteTutorial(TutorialManager.Type.IngameEquip);

            equip_popup = Singleton<PopupUI>.Instance.GetPanel<PanelEquipment>("PanelEquipmentIngame");
            UIPopupPanelManager.PlayPopup(equip_popup);
            // The equipped bow is read without a null check, so a bow must be equipped when this
            // notice is clicked; the Arrow branch below needs an equipped arrow the same way.
            equip_popup.SetItemId(Singleton<UserManager>.Instance.LocalUser.playerData.GetEquipGameItem(Enum_EquipType.Bow).TableID);
            equip_popup.SetScrollView(Enum_EquipType.Bow, true);
        }
        else if (obj == btnEquipNotiArrow)
        {
            // GA tutorial - 10 : 인게임 빨간 헤드팔 마크 | 11 : 인게임 빨간 헤드팔 마크_스킵
            if (Singleton<TutorialManager>.Instance.IsNeedPlayTutorial(TutorialManager.Type.IngameEquip))
            {
                MonoSingleton<MCGoliathManager>.Instance.EventTutorial("consumable", 10, 0);
            }
            else
            {
                if (Singleton<LocalData>.Instance.LoadBool(LocalData.DataType.tutorial_ingame_Equip, false) != true)
                {
                    MonoSingleton<MCGoliathManager>.Instance.EventTutorial("consumable", 11, 0);
                }
            }

            objEquipTutorial.SetActive(false);
            Singleton<TutorialManager>.Instance.CompleteTutorial(TutorialManager.Type.IngameEquip);

            equip_popup = Singleton<PopupUI>.Instance.GetPanel<PanelEquipment>("PanelEquipmentIngame");
            UIPopupPanelManager.PlayPopup(equip_popup);
            equip_popup.SetItemId(Singleton<UserManager>.Instance.LocalUser.playerData.GetEquipGameItem(Enum_EquipType.Arrow).TableID);
            equip_popup.SetScrollView(Enum_EquipType.Arrow, true);
        }
        else if (obj == btnPause)
        {
            pause_popup = Singleton<PopupUI>.Instance.GetPanel<PanelPopupPause>("PanelPopupPause");
            UIPopupPanelManager.PlayPopup(pause_popup);
        }
        else if (obj == btnItem1)
        {
            // While a previous use or cancel request is pending, the whole click, including
            // tutorial reporting, is ignored.
            if (m_enableBtn == true)
            {
                // GA tutorial - 20 : 인게임 왼쪽 소비템_버프시전 등장 | 21 : 인게임 왼쪽 소비템_버프시전 등장_스킵
                if (Singleton<TutorialManager>.Instance.IsNeedPlayTutorial(TutorialManager.Type.IngameConsumableItem1))
                {
                    MonoSingleton<MCGoliathManager>.Instance.EventTutorial("consumable", 20, 0);
                }
                else
                {
                    if (Singleton<LocalData>.Instance.LoadBool(LocalData.DataType.tutorial_ingame_Item1, false) != true)
                    {
                        MonoSingleton<MCGoliathManager>.Instance.EventTutorial("consumable", 21, 0);
                    }
                }

                objItem1Tutorial.SetActive(false);
                Singleton<TutorialManager>.Instance.CompleteTutorial(TutorialManager.Type.IngameConsumableItem1);

                // With no stock, the click toggles this slot's buy popup and closes the other one,
                // e.g. a second click closes it again. With stock, it locks clicks, closes both
                // popups and sends a request.
                if (m_item1Count <= 0)
                {
                    m_usePopup1 = !m_usePopup1;
                    m_usePopup2 = false;

                    objPopupItem1.SetActive(m_usePopup1);
                    objPopupItem2.SetActive(false);
                }
                else
                {
                    m_enableBtn = false;

                    m_usePopup1 = false;
                    m_usePopup2 = false;

                    objPopupItem1.SetActive(false);
                    objPopupItem2.SetActive(false);

                    if (m_item1 != null)
                    {
                        // If a use is already reserved for this item, the click cancels it. Only a
                        // fresh use request shows the use effect.
                        if (Singleton<UserManager>.Instance.LocalUser.playerData.GetConsumeItemState(m_item1.ID) == Enum_ConsumeItemState.Reserve)
                        {
                            Singleton<MatchNetworkFrame>.Instance.RequestUseItemCancel(m_item1.ID);
                        }
                        else
                        {        
                            Singleton<MatchNetworkFrame>.Instance.RequestUseItem(m_item1.ID);

                            if (objItemUseEffect != null)
                            {
                                // The effect is deactivated before the text is set and then
                                // reactivated, so its enable-time behaviour runs again even if it
                                // was already showing.
                                objItemUseEffect.SetActive(false);
                                labelItemUseEffect.text = I2.Loc.LocalizationManager.GetTermTranslation("ItemWindBreak");
                                objItemUseEffect.SetActive(true);
                            }
                        }
                    }
                }
            }
        }
        else if (obj == btnItem2)
        {
            // Same flow as slot 1, using slot 2's tutorial type, count, popup, item row and effect
            // term.
            if (m_enableBtn == true)
            {
                // GA tutorial - 20 : 인게임 왼쪽 소비템_버프시전 등장 | 21 : 인게임 왼쪽 소비템_버프시전 등장_스킵
                if (Singleton<TutorialManager>.Instance.IsNeedPlayTutorial(TutorialManager.Type.IngameConsumableItem2))
                {
                    MonoSingleton<MCGoliathManager>.Instance.EventTutorial("consumable", 20, 0);
                }
                else
                {
                    if (Singleton<LocalData>.Instance.LoadBool(LocalData.DataType.tutorial_ingame_Item2, false) != true)
                    {
                        MonoSingleton<MCGoliathManager>.Instance.EventTutorial("consumable", 21, 0);
                    }
                }

                objItem2Tutorial.SetActive(false);
                Singleton<TutorialManager>.Instance.CompleteTutorial(TutorialManager.Type.IngameConsumableItem2);

                if (m_item2Count <= 0)
                {
                    m_usePopup1 = false;
                    m_usePopup2 = !m_usePopup2;

                    objPopupItem1.SetActive(false);
                    objPopupItem2.SetActive(m_usePopup2);
                }
                else
                {
                    m_enableBtn = false;

                    m_usePopup1 = false;
                    m_usePopup2 = false;

                    objPopupItem1.SetActive(false);
                    objPopupItem2.SetActive(false);

                    if (m_item2 != null)
                    {
                        if (Singleton<UserManager>.Instance.LocalUser.playerData.GetConsumeItemState(m_item2.ID) == Enum_ConsumeItemState.Reserve)
                        {
                            Singleton<MatchNetworkFrame>.Instance.RequestUseItemCancel(m_item2.ID);
                        }
                        else
                        {
                            Singleton<MatchNetworkFrame>.Instance.RequestUseItem(m_item2.ID);

                            if (objItemUseEffect != null)
                            {
                                objItemUseEffect.SetActive(false);
                                labelItemUseEffect.text = I2.Loc.LocalizationManager.GetTermTranslation("ItemZoom");
                                objItemUseEffect.SetActive(true);
                            }
                        }
                    }
                }
            }
        }
        else if (obj == btnPopup1Buy)
        {
            // Each buy click re-reads and re-splits the id list instead of using cached rows. The
            // store id is sent, not the item id. int.Parse needs a numeric entry, which holds for
            // entries SetData found non-empty.
            string[] items = VolatileMonoSingleton<FieldManager>.Instance_noneCreate.GetConsumableItemIds().Split(new[] { "," }, System.StringSplitOptions.None);

            if (IsItemEnabled(int.Parse(items[0])) == true)
            {
                Singleton<GameObjectNetworkFrame>.Instance.RequestPurchaseItem(int.Parse(items[0]), string.Empty, 0L);
            }
        }
        else if (obj == btnPopup2Buy)
        {
            string[] items = VolatileMonoSingleton<FieldManager>.Instance_noneCreate.GetConsumableItemIds().Split(new[] { "," }, System.StringSplitOptions.None);

            if (IsItemEnabled(int.Parse(items[1])) == true)
            {
                Singleton<GameObjectNetworkFrame>.Instance.RequestPurchaseItem(int.Parse(items[1]), string.Empty, 0L);
            }
        }
        else if (btnPopup1Buy5 != null)
        {
            // This branch is reached only when the five-pack buttons exist and the click matched
            // none of the earlier buttons. It buys from the Sub id list using the same
            // index-to-slot mapping.
            if (obj == btnPopup1Buy5)
            {
                string[] items = VolatileMonoSingleton<FieldManager>.Instance_noneCreate.GetConsumableItemIdsSub().Split(new[] { "," }, System.StringSplitOptions.None);

                if (IsItemEnabled(int.Parse(items[0])) == true)
                {
                    Singleton<GameObjectNetworkFrame>.Instance.RequestPurchaseItem(int.Parse(items[0]), string.Empty, 0L);
                }
            }
            else if (obj == btnPopup2Buy5)
            {
                string[] items = VolatileMonoSingleton<FieldManager>.Instance_noneCreate.GetConsumableItemIdsSub().Split(new[] { "," }, System.StringSplitOptions.None);

                if (IsItemEnabled(int.Parse(items[1])) == true)
                {
                    Singleton<GameObjectNetworkFrame>.Instance.RequestPurchaseItem(int.Parse(items[1]), string.Empty, 0L);
                }
            }
        }
    }

    /// <summary>
    /// Looks up the store row and compares the local player's Cash with its price. When cash is
    /// short, it opens the in-game cash shop panel and returns false, e.g. 80 against a price of
    /// 100 opens the shop. Equal cash, e.g. 100 against 100, counts as enough.
    /// </summary>
    bool IsItemEnabled(int itemId)  // 가격 비교하여 기다리는지 띄움
    {
        var store_item = TableManager.GetData<TableHeader_Store>(TableManager.TableType.Store, itemId);

        // 소지금이 없을 경우
        if (Singleton<UserManager>.Instance.LocalUser.playerData.Cash < store_item.Cash)
        {
            PanelPopupShopCashIngame popup = Singleton<PopupUI>.Instance.GetPanel<PanelPopupShopCashIngame>("PanelShopCashIngame");
            UIPopupPanelManager.PlayPopup(popup);

            return false;
        }

        return true;
    }

    /// <summary>
    /// Called with the player whose turn comes next. It marks both slots available, forces the pull
    /// controls on, resets transient UI and rebuilds the arrow count from a cleared display value.
    /// The new player is stored last, for SetItemEffect to read.
    /// </summary>
    public void UpdateData(Player next_player)
    {
        m_activeBtn1 = true;
        m_activeBtn2 = true;

        btnItem1.SetActive(m_activeBtn1);
        btnItem2.SetActive(m_activeBtn2);

        SetPull(true); // 먼저 호출된 adjust 때문에 무조건 true로

        // ClearUIs runs after SetPull(true), so the slot buttons end up hidden while
        // m_activeBtn1/2 stay true. The next SetPull(true) shows them.
        ClearUIs();

        Singleton<UserManager>.Instance.LocalUser.playerData.ClearDisplayUIArrowCount();
        SetArrowCount();

        m_player = next_player;
    }

    public void SetItemButton()
    {
        if (VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsNetPlay() == false)
        {
            btnEquip.SetActive(false);
            btnItem1.SetActive(false);
            btnItem2.SetActive(false);

            if (objItemUseEffect != null)
            {
                objItemUseEffect.SetActive(false);
            }

            return;
        }

        // Each slot's item is found in the local inventory by table id. A missing item or
        // DurablePoint of zero or less sets the count to 0 and hides the badge. For example,
        // DurablePoint 3 shows badge "3", and clicks then send use requests. A null row only
        // clears that slot's active flag.
        if (m_item1 != null)
        {
            GameItem result = Singleton<UserManager>.Instance.LocalUser.Items.Find(r => r.TableID == m_item1.ID);

            if (result == null || result.DurablePoint <= 0)
            {
                m_item1Count = 0;
                objItem1Badge.SetActive(false);
            }
            else
            {
                objItem1Badge.SetActive(true);

                m_item1Count = result.DurablePoint;
                labelItem1Amount.text = m_item1Count.ToString();
            }
        }
        else
        {
            m_activeBtn1 = false;
        }

        if (m_item2 != null)
        {
            GameItem result = Singleton<UserManager>.Instance.LocalUser.Items.Find(r => r.TableID == m_item2.ID);

            if (result == null || result.DurablePoint <= 0)
            {
                m_item2Count = 0;
                objItem2Badge.SetActive(false);
            }
            else
            {
                objItem2Badge.SetActive(true);

                m_item2Count = result.DurablePoint;
                labelItem2Amount.text = m_item2Count.ToString();
            }
        }
        else
        {
            m_activeBtn2 = false;
        }

        // Both buttons follow the flags, which are still true from UpdateData unless a row was
        // null or a slot was already used.
        btnItem1.SetActive(m_activeBtn1);
        btnItem2.SetActive(m_activeBtn2);

        m_usePopup1 = false;
        m_usePopup2 = false;

        objPopupItem1.SetActive(false);
        objPopupItem2.SetActive(false);

        objEquipTutorial.SetActive(false);
        objItem1Tutorial.SetActive(false);
        objItem2Tutorial.SetActive(false);

        // Each tutorial marker is shown only while its tutorial is pending. Clicking the related
        // button completes the tutorial and hides the marker.
        if (Singleton<TutorialManager>.Instance.IsNeedPlayTutorial(TutorialManager.Type.IngameEquip) == true)
        {
            objEquipTutorial.SetActive(true);
        }

        if (Singleton<TutorialManager>.Instance.IsNeedPlayTutorial(TutorialManager.Type.IngameConsumableItem1) == true)
        {
            objItem1Tutorial.SetActive(true);
        }

        if (Singleton<TutorialManager>.Instance.IsNeedPlayTutorial(TutorialManager.Type.IngameConsumableItem2) == true)
        {
            objItem2Tutorial.SetActive(true);
        }
    }

    /// <summary>
    /// Applies reserved item uses for the player stored by UpdateData. Nothing happens before
    /// UpdateData has run, and outside network play the buttons are hidden instead. It works on
    /// that player's own UserData, so the profile icon it sets can be the rival's.
    /// </summary>
    public void SetItemEffect()
    {
        if (m_player == null)
        {
            return;
        }

        if (VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsNetPlay() == false)
        {
            btnEquip.SetActive(false);
            btnItem1.SetActive(false);
            btnItem2.SetActive(false);

            if (objItemUseEffect != null)
            {
                objItemUseEffect.SetActive(false);
            }

            return;
        }

        UserData rUserData = Singleton<UserManager>.Instance.GetUserData(m_player.SessionID);

        // A reserved item found in that player's inventory is consumed: its state returns to None,
        // the marker and slot button are hidden, UseItem is applied, then the profile icon is
        // shown. A reserved item missing from the inventory keeps its Reserve state.
        if (m_item1 != null && rUserData.playerData.GetConsumeItemState(m_item1.ID) == Enum_ConsumeItemState.Reserve)
        {
            GameItem result = rUserData.Items.Find(r => r.TableID == m_item1.ID);

            if (result != null)
            {
                rUserData.playerData.SetConsumeItemState(m_item1.ID, Enum_ConsumeItemState.None);

                objUseItem1.SetActive(false);
                m_activeBtn1 = false;

                btnItem1.SetActive(m_activeBtn1);

                rUserData.playerData.UseItem(result);

                // 아이템 사용 연출
                SetProfileIcon(m_player.SessionID, m_item1.ID, true);
            }
        }

        if (m_item2 != null && rUserData.playerData.GetConsumeItemState(m_item2.ID) == Enum_ConsumeItemState.Reserve)
        {
            GameItem result = rUserData.Items.Find(r => r.TableID == m_item2.ID);

            if (result != null)
            {
                rUserData.playerData.SetConsumeItemState(m_item2.ID, Enum_ConsumeItemState.None);

                objUseItem2.SetActive(false);
                m_activeBtn2 = false;

                btnItem2.SetActive(m_activeBtn2);

                rUserData.playerData.UseItem(result);

                // 아이템 사용 연출
                SetProfileIcon(m_player.SessionID, m_item2.ID, true);
            }
        }
    }

    /// <summary>
    /// Rebuilds the arrow area from the equipped arrow. Only arrows with DefaultDurability above
    /// zero get a count. With no arrow equipped, or an unlimited one, the bow icon shows with no
    /// count and m_equipType returns to Bow.
    /// </summary>
    public void SetArrowCount()
    {
        ArrowClear();

        objBowIcon.SetActive(false);
        objArrowIcon.SetActive(false);
        objArrowCount.SetActive(false);

        GameItem arrow = Singleton<UserManager>.Instance.LocalUser.playerData.GetEquipGameItem(Enum_EquipType.Arrow);

        if (arrow != null && arrow.TableInfo.DefaultDurability > 0)
        {
            // With the equipped arrows used up, the first arrow item in the inventory is equipped
            // in their place and the change is sent to the server. Only arrows that are unlimited
            // or still have durability are picked.
            if (arrow.DurablePoint <= 0)
            {
                // 0개 일 경우 화살 교체
                var item = Singleton<UserManager>.Instance.LocalUser.Items
                                                .FirstOrDefault(r => r.TableInfo.EquipType == Enum_EquipType.Arrow &&
                                                                     (r.TableInfo.DefaultDurability <= 0 || r.DurablePoint > 0));

                if(item != null)
                {
                    var data = Singleton<TableManager>.Instance.GetItemDetailData<TableHeader_ItemBase>(item.TableID);
                    Singleton<UserManager>.Instance.LocalUser.playerData.ChangeEquipItem(data);
                    Singleton<GameObjectNetworkFrame>.Instance.RequestEquipItemChange(Singleton<UserManager>.Instance.LocalUser.playerData.GetEquipGameItemIds());
                }
            }

            // The count comes from GetDisplayUIArrowCount, which UpdateData clears just before
            // calling this. It is shown even right after the swap above.
            objArrowIcon.SetActive(true);
            objArrowCount.SetActive(true);
            labelArrowCount.text = string.Format("{0}", Singleton<UserManager>.Instance.LocalUser.playerData.GetDisplayUIArrowCount());
            objArrowCountRoot.SetActive(true);

            if (Singleton<UserManager>.Instance.LocalUser.playerData.GetDurableEquipItem(Enum_EquipType.Arrow) == true)
            {
                // 장비 화살 없을 경우 -> 헤드팔렛트 아래 경고표시, 오른쪽 느낌표 표시
                m_equipType = Enum_EquipType.Arrow;
                objArrowWarning.SetActive(true);
                btnEquipNotiArrow.SetActive(true);
            }
            else
            {
                m_equipType = Enum_EquipType.Bow;
            }
        }
        else
        {
            objBowIcon.SetActive(true);
            labelArrowCount.text = string.Empty;
            objArrowCountRoot.SetActive(false);
            m_equipType = Enum_EquipType.Bow;
        }

        // The bow notice is decided separately from the arrows. A limited bow with DurablePoint
        // zero or less shows it, e.g. DefaultDurability 50 with DurablePoint 0. A bow with
        // DefaultDurability 0 never does.
        GameItem bow = Singleton<UserManager>.Instance.LocalUser.playerData.GetEquipGameItem(Enum_EquipType.Bow);

        if (bow != null && bow.TableInfo.DefaultDurability > 0 && bow.DurablePoint <= 0)
        {
            // 활 내구가 0 이하일 경우
            btnEquipNotiBow.SetActive(true);
        }
    }

    /// <summary>
    /// Shows or hides the per-slot profile marker for the local user or the rival, matched by ID;
    /// SetItemEffect passes a SessionID here. A player id matching neither user, or a table id
    /// matching neither slot, changes nothing.
    /// </summary>
    public void SetProfileIcon(long player_id, int table_item_id, bool enabled)
    {
        if (objProfileMeIcon1 == null || objProfileMeIcon2 == null)
        {
            return;
        }

        if (player_id == Singleton<UserManager>.Instance.LocalUser.ID)
        {
            if (m_item1 != null && m_item1.ID == table_item_id)
            {
                objProfileMeIcon1.SetActive(enabled);
            }
            else if (m_item2 != null && table_item_id == m_item2.ID)
            {
                objProfileMeIcon2.SetActive(enabled);
            }
        }
        else if (player_id == Singleton<UserManager>.Instance.RivalUser.ID)
        {
            if (m_item1 != null && m_item1.ID == table_item_id)
            {
                objProfileRivalIcon1.SetActive(enabled);
            }
            else if (m_item2 != null && table_item_id == m_item2.ID)
            {
                objProfileRivalIcon2.SetActive(enabled);
            }
        }
    }

    /// <summary>
    /// Three cases. Disabling while the intro camera flag is set ends the intro and leaves the
    /// buttons untouched. With no InGameManager or outside network play, the equip, item and
    /// emoticon controls are hidden. Otherwise equip, pause and emoticon follow enabled, and the
    /// item buttons are hidden or restored from their flags.
    /// </summary>
    public void SetPull(bool enabled)
    {
        if (!enabled && Singleton<GlobalData>.Instance.show_intro_camera)
        {
            Singleton<GlobalData>.Instance.action_pullbow = false;
            VolatileMonoSingleton<FieldManager>.Instance_noneCreate.ShowIntroFadeOut();
        }
        else if (VolatileMonoSingleton<InGameManager>.Instance_noneCreate == null ||
                 VolatileMonoSingleton<InGameManager>.Instance_noneCreate.IsNetPlay() == false)
        {
            btnEquip.SetActive(false);
            btnItem1.SetActive(false);
            btnItem2.SetActive(false);
            objEmoticon.SetActive(false);
        }
        else
        {
            btnEquip.SetActive(enabled);
            btnPause.SetActive(enabled);
            objEmoticon.SetActive(enabled);

            if (enabled == false)
            {
                btnItem1.SetActive(false);
                btnItem2.SetActive(false);
            }
            else
            {
                // A slot with no item row keeps its current visibility instead of being shown.
                if (m_item1 != null)
                    btnItem1.SetActive(m_activeBtn1);

                if (m_item2 != null)
                    btnItem2.SetActive(m_activeBtn2);
            }
        }
    }

    // 소비템을 사용했음
    public void SetUseBtn(int table_item_id)
    {
        m_enableBtn = true; // 버프 제한시간 생김

        // Unlocks clicks and hides only the slot whose row matches the used item. Its flag stays
        // false through later SetPull(true) calls until UpdateData sets both flags again.
        if (m_item1 != null && m_item1.ID == table_item_id)
        {
            m_activeBtn1 = false;

            btnItem1.SetActive(m_activeBtn1);
        }
        else if (m_item2 != null && m_item2.ID == table_item_id)
        {
            m_activeBtn2 = false;

            btnItem2.SetActive(m_activeBtn2);
        }
    }

    // 소비템 사용을 예약했음
    public void SetReserveBtn(int table_item_id, bool enabled)
    {
        // Unlocks clicks and sets the matching slot's in-use marker to enabled. An id matching
        // neither slot only unlocks clicks.
        m_enableBtn = true;

        if (m_item1 != null && m_item1.ID == table_item_id)
        {
            objUseItem1.SetActive(enabled);
        }
        else if (m_item2 != null && m_item2.ID == table_item_id)
        {
            objUseItem2.SetActive(enabled);
        }
    }

    /// <summary>
    /// Calls Out on the last equipment and pause panels opened from this HUD and skips any that
    /// were never opened.
    /// </summary>
    public void CloseAllPopup()
    {
        if (equip_popup != null)
        {
            equip_popup.Out();
        }

        if (pause_popup != null)
        {
            pause_popup.Out();
        }
    }
}
