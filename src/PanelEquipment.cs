/*
 * Runs the equipment screen, where the player browses bows, arrows, crosshairs and arms, sees an
 * item's effects and durability or amount, and equips, buys or repairs it. LoadData builds
 * per-type ID lists from store rows and the user's items, filtered by the Standard, Premium or
 * Owned category. SetData turns those lists into table rows, and each wrap list is reset to its
 * row count so OnUpdateItem fills rows as they scroll. m_menu, m_selectedItemID and the category
 * flags are shared state: tab, button and row clicks update them, then LoadData runs before
 * SetItemDetail, because LoadData's Clear wipes the detail area. Purchases and repairs go out as
 * network requests, and the result handlers show a message whose OK callback reloads everything,
 * while equip changes stay in local player data until OnClickBottomMenu sends them.
 */
using NetworkCommon;
using Nettention.Proud;
using System.Collections.Generic;
using TableHeader;
using UnityEngine;
using MIMEDOR.Client.Lobby.UI;

public class PanelEquipment : UIPopupPanelAttach
{
    /// <summary>
    /// Name of the Resources asset loaded into texItemView each time the panel opens in OnIn.
    /// </summary>
    const string TEX_NAME = "UIRenderTex";

    /// <summary>
    /// One wrap list per equipment type, indexed 0 Bow, 1 Arrow, 2 Crosshair, 3 Arm as GetEquipType
    /// maps them; btnItem and tabEquip follow the same index order.
    /// </summary>
    [SerializeField] CustomUIWrapContent[] wrapContent;
    [SerializeField] GameObject[] objScrollView;
    [SerializeField] GameObject[] objItem;
    [SerializeField] GameObject[] btnItem;
    [SerializeField] GameObject btnShop;
    [SerializeField] GameObject btnPremium;
    [SerializeField] GameObject btnOwned;
    [SerializeField] UIToggle[] tabEquip;
    /// <summary>
    /// Category tabs, indexed 0 Standard, 1 Premium, 2 Owned as SetScrollView sets them; OnIn and
    /// SetItemId only touch the first two.
    /// </summary>
    [SerializeField] UIToggle[] tabCategory;
    [SerializeField] UITexture texItemView; //장비 고유 사용
    [SerializeField] GameObject objLoading;//로딩
    [SerializeField] UILabel labelItemName;
    /// <summary>
    /// labelEffect1, labelEffect2, objEffectStat and sprGauge are parallel per effect slot;
    /// SetItemDetail walks objEffectStat's length, and Clear resets slots 0 and 1 directly.
    /// </summary>
    [SerializeField] UILabel[] labelEffect1;
    [SerializeField] UILabel[] labelEffect2;
    [SerializeField] GameObject[] objEffectStat;
    [SerializeField] UISprite[] sprGauge;
    [SerializeField] UILabel labelDurability;
    [SerializeField] GameObject objButtonNormal;
    [SerializeField] GameObject objButtonAmount;
    [SerializeField] GameObject objButtonDurability;
    [SerializeField] GameObject btnEquipmentInfo;
    [SerializeField] GameObject btnEquipmentInfoClose;
    [SerializeField] GameObject objEquipmentInfo;
    [SerializeField] ObjectEquipmentInfo scriptEquipmentInfo;
    [SerializeField] GameObject objBtnNormalLock;
    [SerializeField] UILabel labelBtnNoramlLocklevel;
    [SerializeField] GameObject btnNormalBuy;
    [SerializeField] UILabel labelBtnNormalBuy;
    [SerializeField] UISprite sprBtnNormalBuy;
    [SerializeField] GameObject btnLock;
    [SerializeField] UILabel labelBtnLock;
    [SerializeField] GameObject btnAmountEquip; // 화살만
    [SerializeField] GameObject btnAmountEquipDefault; //기본지급형 장비만 
    [SerializeField] GameObject objAmountEquip;//화살만,기본지급형 비활성 스프라이트 리소스 보유색상
    [SerializeField] GameObject objAmountEquipDefault;//기본지급형 비활성 스프라이트 회색색상
    [SerializeField] GameObject btnAmountBuy;
    [SerializeField] UILabel labelBtnAmountBuy;
    [SerializeField] UISprite sprBtnAmountBuy;
    [SerializeField] GameObject btnDurabilityEquip;
    [SerializeField] GameObject objDurabilityEquip;
    [SerializeField] GameObject btnDurabilityAutoRepair;
    [SerializeField] GameObject objDurabilityAutoCheck;
    [SerializeField] GameObject objDurabilityAutoDisable;
    [SerializeField] GameObject btnDurabilityRepair;
    [SerializeField] GameObject objDurabilityRepairDisable;

    [SerializeField] UIObjectEquipmentIngame inGameItems;

    /// <summary>
    /// Item table IDs per equipment type, rebuilt by LoadData in display order: store rows first,
    /// then owned items not already listed.
    /// </summary>
    Dictionary<Enum_EquipType, List<int>> m_dicItem = new Dictionary<Enum_EquipType, List<int>>();
    /// <summary>
    /// Table rows matching m_dicItem one to one, in the same order; the wrap lists size themselves
    /// from these and OnUpdateItem reads them.
    /// </summary>
    Dictionary<Enum_EquipType, List<TableHeader_ItemBase>> m_dicData = new Dictionary<Enum_EquipType, List<TableHeader_ItemBase>>();
    /// <summary>
    /// Row transforms of each wrap list, gathered in OnAwake and emptied by Clear.
    /// </summary>
    Dictionary<Enum_EquipType, List<Transform>> m_dicTrans = new Dictionary<Enum_EquipType, List<Transform>>();

    /// <summary>
    /// Equipment type of the active tab; it decides which wrap list OnClickItem and EquipItem walk
    /// and which sound PlayEquipSound plays.
    /// </summary>
    Enum_EquipType m_menu;

    /// <summary>
    /// Owned category: LoadData skips store rows and lists every owned item, whatever its class.
    /// </summary>
    bool m_bOwned;
    /// <summary>
    /// Premium or Standard filter applied by LoadData to both store rows and owned items when not
    /// in owned mode.
    /// </summary>
    bool m_bPrimium;

    Enum_EquipClass m_class;

    /// <summary>
    /// Table ID shown in the detail area; OnUpdateItem highlights the row with this ID, and the
    /// buy, repair and equip buttons act on it.
    /// </summary>
    int m_selectedItemID;

    /// <summary>
    /// Set by SetItemDetail: the user's item with the selected table ID, null when it is not owned.
    /// m_equipItem holds the same item only when it is also the one equipped for its type,
    /// otherwise null.
    /// </summary>
    GameItem m_myItem;
    GameItem m_equipItem;

    /// <summary>
    /// Runs once. It wires the bottom bar and in-game bar callbacks, hooks every wrap-list row and
    /// every button to the shared click handlers, then builds the lists with the default flags,
    /// which are shop mode and Standard.
    /// </summary>
    protected override void OnAwake()
    {
        base.OnAwake();

        #region ItemBar
        if (inGameItems != null)
        {
            inGameItems.SetBackButton(OnClickBottomMenu);
        }

        // Both bars are optional; each one is configured only when a script is found under that
        // name.
        var profile = GetAttachedScript<UIObjectProfile>("ItemBarMain");
        if (profile != null)
        {
            profile.SetVisualSet(UIObjectProfile.VisualSet.DefaultSet);
        }
        var items = GetAttachedScript<UIObjectMenu>("ItemBarBottom");
        if (items != null)
        {
            items.SetActType(UIObjectMenu.ActType.Equipment);
            items.SetMenuClickEvent(ClickBottomMenu);
        }
        #endregion

        // Every child under wrap list i becomes a clickable row of type GetEquipType(i);
        // OnUpdateItem later fills these same rows with data as the list scrolls.
        for (int i = 0, max = wrapContent.Length; i < max; i++)
        {
            wrapContent[i].onInitializeItem = OnUpdateItem;

            Transform parent = wrapContent[i].transform;

            for (int j = 0, max2 = parent.childCount; j < max2; j++)
            {
                Transform child = parent.GetChild(j);
                if (!m_dicTrans.ContainsKey(GetEquipType(i)))
                {
                    m_dicTrans.Add(GetEquipType(i), new List<Transform>());
                }

                m_dicTrans[GetEquipType(i)].Add(child);

                UIEventListener.Get(child.gameObject).onClick = OnClickItem;
            }
        }

        for (int i = 0, max = btnItem.Length; i < max; i++)
            UIEventListener.Get(btnItem[i]).onClick = OnClickBtn;
        UIEventListener.Get(btnShop).onClick = OnClickBtn;
        UIEventListener.Get(btnPremium).onClick = OnClickBtn;
        UIEventListener.Get(btnOwned).onClick = OnClickBtn;

        UIEventListener.Get(btnNormalBuy).onClick = OnClickBtn;
        UIEventListener.Get(btnLock).onClick = OnClickBtn;
        UIEventListener.Get(btnAmountEquip).onClick = OnClickBtn;
        UIEventListener.Get(btnAmountEquipDefault).onClick = OnClickBtn;
        UIEventListener.Get(btnAmountBuy).onClick = OnClickBtn;
        UIEventListener.Get(btnDurabilityEquip).onClick = OnClickBtn;
        UIEventListener.Get(btnDurabilityAutoRepair).onClick = OnClickBtn;
        UIEventListener.Get(btnDurabilityRepair).onClick = OnClickBtn;
        UIEventListener.Get(btnEquipmentInfo).onClick = OnClickBtn;
        UIEventListener.Get(btnEquipmentInfoClose).onClick = OnClickBtn;

        LoadData();
    }

    /// <summary>
    /// Maps a wrap-list index to its type; any index outside 0..3 yields none.
    /// </summary>
    Enum_EquipType GetEquipType(int index)
    {
        if (index == 0)
            return Enum_EquipType.Bow;
        else if (index == 1)
            return Enum_EquipType.Arrow;
        else if (index == 2)
            return Enum_EquipType.Crosshair;
        else if (index == 3)
            return Enum_EquipType.Arm;
        else
            return Enum_EquipType.none;
    }

    /// <summary>
    /// Reverse of the mapping above; a type other than the four gives -1, which is not a valid
    /// wrapContent index.
    /// </summary>
    int GetEquipType(Enum_EquipType type)
    {
        if (type == Enum_EquipType.Bow)
            return 0;
        else if (type == Enum_EquipType.Arrow)
            return 1;
        else if (type == Enum_EquipType.Crosshair)
            return 2;
        else if (type == Enum_EquipType.Arm)
            return 3;
        else
            return -1;
    }

    /// <summary>
    /// Each time the panel opens it resets to the Bow tab and the Standard category, selects the
    /// equipped bow, and moves to Premium when that bow is premium. It then reloads the lists and
    /// may start the equipment tutorial.
    /// </summary>
    protected override void OnIn(bool isFirstCall)
    {
        base.OnIn(isFirstCall);

        // Subscribes OnEquipLoaded so objLoading follows the loaded state this event reports;
        // OnOut unsubscribes with false.
        EventManager.SetLoadedObject(OnEquipLoaded, true);

        #region ItemBar
        var profile = GetAttachedScript<UIObjectProfile>("ItemBarMain");
        if (profile != null)
        {
            profile.SetData(Singleton<UserManager>.Instance.LocalUser);
        }

        var items = GetAttachedScript<UIObjectMenu>("ItemBarBottom");
        if (items != null)
        {
            items.SetGiftboxBadge();
        }

        if (inGameItems != null)
        {
            inGameItems.SetLabel();
        }
        #endregion
        texItemView.mainTexture = Resources.Load(TEX_NAME) as Texture; //장비 고유 사용
        // m_menu is set directly, so a later SetScrollView(Bow) call without force returns at
        // once.
        m_menu = Enum_EquipType.Bow;
        tabEquip[0].value = true;

        tabCategory[0].value = true;

        //애널리틱스
        GoogleAnalytics.SendEvent(new string[] { AnalyticsDefine.Category.EquipShop.ToString(), Enum_EquipType.Bow.ToString() });

        m_bOwned = false;
        m_bPrimium = false;

        // The selection starts on the bow that is currently equipped, not on the first listed row.
        m_selectedItemID = Singleton<UserManager>.Instance.LocalUser.playerData.GetEquipGameItem(m_menu).TableID;
        var equipedData = Singleton<TableManager>.Instance.GetItemDetailData<TableHeader_ItemBase>(m_selectedItemID);
        if (equipedData.EquipClass == Enum_EquipClass.Premium)
        {
            m_bPrimium = true;
            tabCategory[0].value = false;
            tabCategory[1].value = true;
        }

        LoadData();

        // 튜토리얼
        if (inGameItems == null && Singleton<TutorialManager>.Instance.IsNeedPlayTutorial(TutorialManager.Type.Equipment))
        {
            List<GameObject> tutoTargets = GetTutorialTargetObjects();

            if (tutoTargets.Count > 0)
            {
                var panel = Singleton<PopupUI>.Instance.GetPanel<PanelPopupEquipTutorial>("TutorialEquipment");
                panel.SetData(tutoTargets.ToArray());

                var popup = panel as UIPopupPanel;
                UIPopupPanelManager.PlayPopup(popup, false);
            }
        }
    }

    /// <summary>
    /// Collects the objects the equipment tutorial highlights: the normal buy button, plus the bow
    /// row whose GameObject name equals the target's index in the bow list. For example, a target
    /// at index 2 matches a row named 2. When the target ID is not among the listed bows, an empty
    /// list is returned before anything is added.
    /// </summary>
    List<GameObject> GetTutorialTargetObjects()
    {
        List<GameObject> objList = new List<GameObject>();
        int _target_id = Singleton<TutorialManager>.Instance.GetEquipTutorialTargetID();

        var index = m_dicData[Enum_EquipType.Bow].FindIndex((TableHeader_ItemBase r) =>
        {
            return r.ID == _target_id;
        });

        if (index < 0)
            return objList;

        objList.Add(btnNormalBuy);

        // Row objects must be named by their data index for this match to work; only active rows
        // are searched, because GetComponentsInChildren is called without includeInactive.
        var findObjList = wrapContent[GetEquipType(Enum_EquipType.Bow)].GetComponentsInChildren<UIObjectEquipment>();
        for (int i = 0, max = findObjList.Length; i < max; i++)
            if (findObjList[i].name == index.ToString())
                objList.Add(findObjList[i].gameObject);

        return objList;
    }

    /// <summary>
    /// Points the panel at a given item. It stores the ID, sets m_menu and the equip tab from the
    /// item's type, and sets the category tab and premium flag from its class; m_bOwned is left
    /// untouched. Nothing is rebuilt here: SetItemDetailData does that using the state set here.
    /// </summary>
    public void SetItemId(int id)
    {
        m_selectedItemID = id;
        TableHeader_ItemBase data = Singleton<TableManager>.Instance.GetItemDetailData<TableHeader_ItemBase>(m_selectedItemID);
        m_menu = data.EquipType;

        if (m_menu == Enum_EquipType.Bow)
        {
            tabEquip[0].value = true;
            tabEquip[1].value = false;
            tabEquip[2].value = false;
            tabEquip[3].value = false;
        }
        else if (m_menu == Enum_EquipType.Arrow)
        {
            tabEquip[0].value = false;
            tabEquip[1].value = true;
            tabEquip[2].value = false;
            tabEquip[3].value = false;
        }
        else if (m_menu == Enum_EquipType.Crosshair)
        {
            tabEquip[0].value = false;
            tabEquip[1].value = false;
            tabEquip[2].value = true;
            tabEquip[3].value = false;
        }
        else if (m_menu == Enum_EquipType.Arm)
        {
            tabEquip[0].value = false;
            tabEquip[1].value = false;
            tabEquip[2].value = false;
            tabEquip[3].value = true;
        }

        if (data.EquipClass == Enum_EquipClass.Standard)
        {
            m_bPrimium = false;
            tabCategory[0].value = true;
            tabCategory[1].value = false;
        }
        else if (data.EquipClass == Enum_EquipClass.Premium)
        {
            m_bPrimium = true;
            tabCategory[0].value = false;
            tabCategory[1].value = true;
        }
    }

    /// <summary>
    /// Rebuilds the lists with the current flags, then shows the selection. The order matters:
    /// LoadData begins with Clear, which would wipe anything SetItemDetail had already written.
    /// </summary>
    public void SetItemDetailData()
    {
        LoadData();
        SetItemDetail();
    }

    /// <summary>
    /// Refreshes the profile and the gift badge on focus, without reloading the lists.
    /// </summary>
    protected override void OnFocus()
    {
        base.OnFocus();

        #region ItemBar
        var profile = GetAttachedScript<UIObjectProfile>("ItemBarMain");
        if (profile != null)
        {
            profile.SetData(Singleton<UserManager>.Instance.LocalUser);
        }

        var items = GetAttachedScript<UIObjectMenu>("ItemBarBottom");
        if (items != null)
        {
            items.SetGiftboxBadge();
        }
        #endregion
    }

    /// <summary>
    /// Unsubscribes from the loaded event, then Clear releases the render texture, empties the
    /// dictionaries and blanks the detail area.
    /// </summary>
    protected override void OnOut()
    {
        base.OnOut();

        EventManager.SetLoadedObject(OnEquipLoaded, false);

        Clear();
    }

    /// <summary>
    /// Escape first closes the info overlay if it is showing. Otherwise it acts as back: the lobby
    /// bar handles it, or on the in-game variant OnClickBottomMenu sends any pending equip changes
    /// and closes.
    /// </summary>
    protected override void OnEventEscape()
    {
        if (objEquipmentInfo.activeInHierarchy)
        {
            OnClickBtn(btnEquipmentInfoClose);
        }
        else
        {
            #region ItemBar
            var items = GetAttachedScript<UIObjectMenu>("ItemBarBottom");
            if (items != null)
            {
                items.SetBackState();
            }
            else if (inGameItems != null)
            {
                OnClickBottomMenu(UIObjectMenu.ActType.All);
            }
            #endregion
        }
    }

    /// <summary>
    /// Turns each type's ID list into table rows through SetItemData. It reads m_dicItem by
    /// indexer, so each of the four types needs a list there from LoadData before this runs.
    /// </summary>
    void SetData()
    {
        for (int i = 0, max = wrapContent.Length; i < max; i++)
        {
            if (!m_dicData.ContainsKey(GetEquipType(i)))
            {
                m_dicData.Add(GetEquipType(i), new List<TableHeader_ItemBase>());
            }

            m_dicData[GetEquipType(i)] = SetItemData(m_dicItem[GetEquipType(i)]);
        }
    }

    /// <summary>
    /// Switches the equipment tab. Nothing happens when the type is already active unless force is
    /// set, and force also suppresses the analytics event. The category resets to Standard, becomes
    /// Premium when the equipped item of the new type is premium, and shows Owned while m_bOwned
    /// stays set; the selection becomes the equipped item.
    /// </summary>
    public void SetScrollView(Enum_EquipType type, bool force = false)
    {
        if (m_menu == type && !force)
            return;

        m_menu = type;

        // Indexes wrapContent by the enum's numeric value minus one, which lines up with
        // GetEquipType only when Bow to Arm are numbered 1 to 4 in that order.
        wrapContent[(int)type - 1].ResetContents(m_dicData[m_menu].Count);

        m_bPrimium = false;
        tabCategory[0].value = true;
        tabCategory[1].value = false;
        tabCategory[2].value = false;

        m_selectedItemID = Singleton<UserManager>.Instance.LocalUser.playerData.GetEquipGameItem(m_menu).TableID;
        var equipedData = Singleton<TableManager>.Instance.GetItemDetailData<TableHeader_ItemBase>(m_selectedItemID);

        if (equipedData.EquipClass == Enum_EquipClass.Premium)
        {
            m_bPrimium = true;
            tabCategory[0].value = false;
            tabCategory[1].value = true;
            tabCategory[2].value = false;
        }

        // m_bOwned itself is left as is, so switching type keeps the Owned view; only the tab
        // toggles change here.
        if (m_bOwned)
        {
            tabCategory[0].value = false;
            tabCategory[1].value = false;
            tabCategory[2].value = true;
        }

        // LoadData before SetItemDetail, since LoadData's Clear resets the detail area.
        LoadData();

        SetItemDetail();

        #region Toggle Items
        // Same numeric-minus-one mapping as above: for Arrow, tab 1 turns on and every other tab
        // turns off.
        for (int i = 0, max = tabEquip.Length; i < max; i++)
        {
            if (i == (int)type - 1)
                tabEquip[i].value = true;
            else
                tabEquip[i].value = false;
        }
        #endregion

        //애널리틱스
        if (!force)
        {
            GoogleAnalytics.SendEvent(new string[] { AnalyticsDefine.Category.EquipShop.ToString(), type.ToString() });
        }
    }

    /// <summary>
    /// Looks up each ID in turn and keeps its table row, so the result has the same length and
    /// order as the input.
    /// </summary>
    List<TableHeader_ItemBase> SetItemData(List<int> dicItem)
    {
        List<TableHeader_ItemBase> list = new List<TableHeader_ItemBase>();
        for (int i = 0, max = dicItem.Count; i < max; i++)
        {
            TableHeader_ItemBase _data = Singleton<TableManager>.Instance.GetItemDetailData<TableHeader_ItemBase>(dicItem[i]);

            list.Add(_data);
        }

        return list;
    }

    /// <summary>
    /// Rebuilds m_dicItem and m_dicData from scratch for all four types, then resets every wrap
    /// list. In shop mode, store rows with a nonzero DisplayOption whose item class matches the
    /// premium flag come first, ordered by DisplayOption. Owned items of the same class that are
    /// not already listed follow in inventory order. Example: the store shows standard bows 101
    /// with option 2 and 102 with option 1, and the user owns 102 and 105; the bow list becomes
    /// 102, 101, 105.
    /// </summary>
    void LoadData(bool reflesh = false)
    {
        Clear();

        #region Shop
        var shopData = Singleton<TableDataManager>.Instance.GetEnumerable<int, TableHeader_Store>();

        if (shopData != null && !m_bOwned)
        {
            List<TableHeader_Store> sortedList = new List<TableHeader_Store>();
            var iterator = shopData.GetEnumerator();
            while (iterator.MoveNext())
            {
                // A DisplayOption of 0 keeps a store row out of the list entirely.
                if (iterator.Current.Value.DisplayOption == 0)
                    continue;

                var data = iterator.Current.Value;
                var item = Singleton<TableManager>.Instance.GetItemDetailData<TableHeader_ItemBase>(data.ItemTableID);

                if (m_bPrimium && item.EquipClass == Enum_EquipClass.Premium)
                    sortedList.Add(data);
                else if (!m_bPrimium && item.EquipClass == Enum_EquipClass.Standard)
                    sortedList.Add(data);

                // Sorted ascending by DisplayOption, so lower values show first; the list only
                // ever holds rows of the current class.
                sortedList.Sort((left, right) => { return left.DisplayOption.CompareTo(right.DisplayOption); });
            }

            for (int i = 0, max = sortedList.Count; i < max; i++)
            {
                var _data = Singleton<TableManager>.Instance.GetItemDetailData<TableHeader_ItemBase>(sortedList[i].ItemTableID);

                if (!m_dicItem.ContainsKey(_data.EquipType))
                {
                    m_dicItem.Add(_data.EquipType, new List<int>());
                }

                m_dicItem[_data.EquipType].Add(_data.ID);
            }
        }
        #endregion

        #region Owned List
        for (int i = 0, max = Singleton<UserManager>.Instance.LocalUser.Items.Count; i < max; i++)
        {
            // 시즌 테이블 리로드 예외처리
            TableHeader_ItemBase _data = Singleton<TableManager>.Instance.GetItemDetailData<TableHeader_ItemBase>(Singleton<UserManager>.Instance.LocalUser.Items[i].TableID);

            if (_data == null)
                continue;

            if (!m_dicItem.ContainsKey(_data.EquipType))
            {
                m_dicItem.Add(_data.EquipType, new List<int>());
            }

            // Skips IDs already placed from the store, so an owned store item is not listed twice
            // and keeps its store position.
            if (!m_dicItem[_data.EquipType].Exists(r => r == _data.ID))
            {
                if (m_bOwned)
                    m_dicItem[_data.EquipType].Add(_data.ID);
                else if (m_bPrimium && _data.EquipClass == Enum_EquipClass.Premium)
                    m_dicItem[_data.EquipType].Add(_data.ID);
                else if (!m_bPrimium && _data.EquipClass == Enum_EquipClass.Standard)
                    m_dicItem[_data.EquipType].Add(_data.ID);
            }
        }
        #endregion

        SetData();

        // Every wrap list gets an m_dicData entry, empty if needed, and is reset to its row count
        // so OnUpdateItem repopulates the visible rows.
        for (int i = 0, max = wrapContent.Length; i < max; i++)
        {
            if (!m_dicData.ContainsKey(GetEquipType(i)))
            {
                m_dicData.Add(GetEquipType(i), new List<TableHeader_ItemBase>());
            }

            wrapContent[i].ResetContents(m_dicData[GetEquipType(i)].Count);
        }
    }

    /// <summary>
    /// Returns the position of the equipped item of the given type within m_dicData. With no match
    /// it returns 0; if the ID appears more than once, the last match wins.
    /// </summary>
    int MyItemIndex(Enum_EquipType type)
    {
        int index = 0;
        int tempIndex = 0;
        foreach (var data in m_dicData[type])
        {
            if (data.ID == Singleton<UserManager>.Instance.LocalUser.playerData.GetEquipGameItem(type).TableID)
                index = tempIndex;

            tempIndex++;
        }
        return index;
    }

    /// <summary>
    /// Fills the detail area for m_selectedItemID: the name, the 3D preview, the effect rows, the
    /// durability or amount text, and exactly one of three button groups, chosen by ownership and
    /// type. It also sets m_myItem and m_equipItem, which the button handlers read afterwards.
    /// </summary>
    void SetItemDetail()
    {
        PlayEquipSound();

        var _item = TableManager.GetData<TableHeader_ItemBase>(TableManager.TableType.ItemBase, m_selectedItemID);

        labelItemName.text = I2.Loc.LocalizationManager.GetTermTranslation(_item.ItemDisplayName);

        VolatileMonoSingleton<RenderTextureManager>.Instance_noneCreate.Activate(_item);

        // EffectID is a comma-separated list; slot i shows entry i, and a slot is hidden when it
        // lies past the list's end or its entry is empty or none.
        var itemEffectArray = _item.EffectID.Split(',');
        for (int i = 0, max = objEffectStat.Length; i < max; i++)
        {
            if (i >= itemEffectArray.Length || string.IsNullOrEmpty(itemEffectArray[i]) || itemEffectArray[i] == "none")
            {
                objEffectStat[i].SetActive(false);

                labelEffect1[i].text = string.Empty;
                labelEffect2[i].text = string.Empty;
            }
            else
            {
                var itemEffect = TableManager.GetData<TableHeader_ItemEffect>(TableManager.TableType.ItemEffect, itemEffectArray[i]);

                // A Gauge above 0 shows a bar filled in sixths, so Gauge 3 gives 0.5. A Gauge of 0
                // shows the effect text formatted with Value instead, and a negative Gauge shows
                // nothing.
                if (itemEffect.Gauge > 0)
                {
                    objEffectStat[i].SetActive(true);
                    sprGauge[i].fillAmount = (float)itemEffect.Gauge / 6f;

                    labelEffect1[i].text = I2.Loc.LocalizationManager.GetTermTranslation(itemEffect.EffectDisplayDesc);
                    labelEffect2[i].text = string.Empty;
                }
                else if (itemEffect.Gauge > -1)
                {
                    objEffectStat[i].SetActive(false);

                    labelEffect1[i].text = string.Empty;
                    labelEffect2[i].text = string.Format(I2.Loc.LocalizationManager.GetTermTranslation(itemEffect.EffectDisplayDesc), itemEffect.Value);
                }
                else
                {
                    objEffectStat[i].SetActive(false);

                    labelEffect1[i].text = string.Empty;
                    labelEffect2[i].text = string.Empty;
                }
            }
        }

        // Walks all of the user's items; if several share the selected table ID, the last one
        // becomes m_myItem.
        bool bPossession = false;
        m_equipItem = null;
        m_myItem = null;
        for (int i = 0, max = Singleton<UserManager>.Instance.LocalUser.Items.Count; i < max; i++)
        {
            if (Singleton<UserManager>.Instance.LocalUser.Items[i].TableID == m_selectedItemID)
            {
                bPossession = true;
                m_myItem = Singleton<UserManager>.Instance.LocalUser.Items[i];
                GameItem item = Singleton<UserManager>.Instance.LocalUser.playerData.GetEquipGameItem(_item.EquipType);
                if (item.TableID == m_selectedItemID)
                {
                    m_equipItem = Singleton<UserManager>.Instance.LocalUser.Items[i];
                }
            }
        }

        // Store row for the selected item, used for the buy prices and price icons below.
        var shopData = Singleton<TableDataManager>.Instance.GetShopDataForRecover(_item.ID);

        // Green by default; it turns red for owned arrows or bows with 5 or fewer points left.
        labelDurability.color = new Color32(165, 206, 40, 255);
        if (_item.EquipType == Enum_EquipType.Arrow)
        {
            if (m_myItem != null)
            {
                if (_item.DefaultDurability == 0) //기본지급장착필
                {
                    labelDurability.text = I2.Loc.LocalizationManager.GetTermTranslation("Equip_AmountFree");
                }
                else
                {
                    // Owned arrows show the held count; for example, a DurablePoint of 4 is
                    // printed as 4 and turns the label red.
                    labelDurability.text = string.Format(I2.Loc.LocalizationManager.GetTermTranslation("Equip_Amount"), m_myItem.DurablePoint);
                    if (m_myItem.DurablePoint <= 5)
                    {
                        labelDurability.color = new Color32(238, 39, 39, 255);
                    }
                }
            }
            else
            {
                if (_item.DefaultDurability == 0)//기본지급장착필
                {
                    labelDurability.text = I2.Loc.LocalizationManager.GetTermTranslation("Equip_AmountFree");
                }
                else
                {
                    // An unowned arrow shows DefaultDurability where an owned one shows its held
                    // count.
                    labelDurability.text = string.Format(I2.Loc.LocalizationManager.GetTermTranslation("Equip_Amount"), _item.DefaultDurability);
                }
            }
        }
        else if (_item.EquipType == Enum_EquipType.Bow)
        {
            if (m_myItem != null)
            {
                if (_item.DefaultDurability > 0)
                {
                    // Shows current over maximum durability, for example 4 and 30, and turns red
                    // at 5 or below; a DefaultDurability of 0 shows the infinity text instead.
                    labelDurability.text = string.Format(I2.Loc.LocalizationManager.GetTermTranslation("Equip_Durability"), m_myItem.DurablePoint, _item.DefaultDurability);

                    if (m_myItem.DurablePoint <= 5)
                    {
                        labelDurability.color = new Color32(238, 39, 39, 255);
                    }
                }
                else
                {
                    labelDurability.text = I2.Loc.LocalizationManager.GetTermTranslation("Equip_DurabilityInfinity");
                }
            }
            else
            {
                if (_item.DefaultDurability > 0)
                {
                    // Unowned bows show full durability, with the maximum in both places.
                    labelDurability.text = string.Format(I2.Loc.LocalizationManager.GetTermTranslation("Equip_Durability"), _item.DefaultDurability, _item.DefaultDurability);
                }
                else
                {
                    labelDurability.text = I2.Loc.LocalizationManager.GetTermTranslation("Equip_DurabilityInfinity");
                }
            }
        }
        else //크로스헤어, 캐릭터팔
        {
            labelDurability.text = string.Empty;
        }

        // Owned items pick their button group by type: Arrow uses the amount group with buying,
        // Crosshair and Arm use the amount group without buying, and any other type uses the
        // durability group.
        if (bPossession)
        {
            if (_item.EquipType == Enum_EquipType.Arrow) //화살
            {
                objButtonNormal.SetActive(false);
                objButtonAmount.SetActive(true);
                objButtonDurability.SetActive(false);

                if (m_equipItem != null && m_selectedItemID == m_equipItem.TableID) //장착중인 화살
                {
                    if (_item.DefaultDurability == 0) //장착중인 화살 기본지급형
                    {
                        btnAmountEquip.SetActive(false);
                        btnAmountEquipDefault.SetActive(false);
                        objAmountEquip.SetActive(false);
                        objAmountEquipDefault.SetActive(true);
                        btnAmountBuy.SetActive(false);
                        labelBtnAmountBuy.text = string.Empty;
                    }
                    else if (m_myItem.DurablePoint == 0) //구매해주어야
                    {
                        objButtonNormal.SetActive(true);
                        objButtonAmount.SetActive(false);
                        btnLock.SetActive(false);
                        btnNormalBuy.SetActive(true);
                        float fPrice = NetworkCommon.StaticUtil.GetPrice(shopData);
                        labelBtnNormalBuy.text = string.Format("{0:#,0}", fPrice);
                        sprBtnNormalBuy.spriteName = CommonDefines.GetDefaultItemIconName(NetworkCommon.StaticUtil.GetPriceType(shopData));
                    }
                    else //수량보유
                    {
                        btnAmountEquip.SetActive(false);
                        btnAmountEquipDefault.SetActive(false);
                        objAmountEquip.SetActive(true);
                        objAmountEquipDefault.SetActive(false);
                        btnAmountBuy.SetActive(true);
                        labelBtnAmountBuy.text = string.Format("{0:#,0}", NetworkCommon.StaticUtil.GetPrice(shopData));
                    }
                }
                else //장착중 화살이 아닌 경우
                {
                    if (_item.DefaultDurability == 0) //장착중 화살이 아닌 경우 기본지급형인 경우
                    {
                        btnAmountEquip.SetActive(false);
                        btnAmountEquipDefault.SetActive(true);
                        btnAmountBuy.SetActive(false);
                        //기본지급형 비활성 스프라이트 색상 변경 추가
                        objAmountEquip.SetActive(false);
                        objAmountEquipDefault.SetActive(false);
                        btnAmountBuy.SetActive(false);
                        labelBtnAmountBuy.text = string.Empty;
                    }
                    else if (m_myItem.DurablePoint == 0)
                    {
                        objButtonNormal.SetActive(true);
                        objButtonAmount.SetActive(false);
                        btnLock.SetActive(false);
                        btnNormalBuy.SetActive(true);
                        float fPrice = NetworkCommon.StaticUtil.GetPrice(shopData);
                        labelBtnNormalBuy.text = string.Format("{0:#,0}", fPrice);
                        sprBtnNormalBuy.spriteName = CommonDefines.GetDefaultItemIconName(NetworkCommon.StaticUtil.GetPriceType(shopData));
                    }
                    else
                    {
                        btnAmountEquip.SetActive(true);
                        btnAmountEquipDefault.SetActive(false);
                        objAmountEquip.SetActive(false);
                        objAmountEquipDefault.SetActive(false);
                        btnAmountBuy.SetActive(true);
                        labelBtnAmountBuy.text = string.Format("{0:#,0}", NetworkCommon.StaticUtil.GetPrice(shopData));
                    }
                }

                // The price icon on the amount buy button follows the store row's price type in
                // every arrow case.
                sprBtnAmountBuy.spriteName = CommonDefines.GetDefaultItemIconName(NetworkCommon.StaticUtil.GetPriceType(shopData));
            }
            else if (_item.EquipType == Enum_EquipType.Crosshair || _item.EquipType == Enum_EquipType.Arm)
            {
                objButtonNormal.SetActive(false);
                objButtonAmount.SetActive(true);
                objButtonDurability.SetActive(false);

                // The equipped one shows the grey marker; otherwise the default equip button
                // shows. No buy button is offered for an owned crosshair or arm.
                if (m_equipItem != null && m_selectedItemID == m_equipItem.TableID)
                {
                    btnAmountEquip.SetActive(false);
                    btnAmountEquipDefault.SetActive(false);
                    objAmountEquip.SetActive(false);
                    objAmountEquipDefault.SetActive(true);
                    btnAmountBuy.SetActive(false);
                    labelBtnAmountBuy.text = string.Empty;
                }
                else
                {
                    btnAmountEquip.SetActive(false);
                    btnAmountEquipDefault.SetActive(true);
                    btnAmountBuy.SetActive(false);
                    //기본지급형 비활성 스프라이트 색상 변경 추가
                    objAmountEquip.SetActive(false);
                    objAmountEquipDefault.SetActive(false);
                    btnAmountBuy.SetActive(false);
                    labelBtnAmountBuy.text = string.Empty;
                }
            }
            else
            {
                objButtonNormal.SetActive(false);
                objButtonAmount.SetActive(false);
                objButtonDurability.SetActive(true);

                // The equip button shows only when this item is not the one already equipped.
                if (m_equipItem != null && m_selectedItemID == m_equipItem.TableID)
                {
                    btnDurabilityEquip.SetActive(false);
                    objDurabilityEquip.SetActive(true);
                }
                else
                {
                    btnDurabilityEquip.SetActive(true);
                    objDurabilityEquip.SetActive(false);
                }

                // With DefaultDurability 0, both repair and auto repair are disabled. Below
                // maximum, repair and auto repair are both enabled; at maximum, repair is disabled
                // but auto repair is still offered. The check mark mirrors the item's
                // IsAutoRecover.
                if (_item.DefaultDurability == 0)
                {
                    btnDurabilityRepair.SetActive(false);
                    objDurabilityRepairDisable.SetActive(true);
                    btnDurabilityAutoRepair.SetActive(false);
                    objDurabilityAutoDisable.SetActive(true);
                    objDurabilityAutoCheck.SetActive(false);
                }
                else if (_item.DefaultDurability > 0 && Singleton<UserManager>.Instance.LocalUser.Items.Find(p => p.TableID == _item.ID).DurablePoint < _item.DefaultDurability)
                {
                    btnDurabilityRepair.SetActive(true);
                    objDurabilityRepairDisable.SetActive(false);
                    btnDurabilityAutoRepair.SetActive(true);
                    objDurabilityAutoDisable.SetActive(false);
                    objDurabilityAutoCheck.SetActive(m_myItem.IsAutoRecover);
                }
                else
                {
                    btnDurabilityRepair.SetActive(false);
                    objDurabilityRepairDisable.SetActive(true);
                    btnDurabilityAutoRepair.SetActive(true);
                    objDurabilityAutoDisable.SetActive(false);
                    objDurabilityAutoCheck.SetActive(m_myItem.IsAutoRecover);
                }
            }
        }
        else
        {
            objButtonNormal.SetActive(true);
            objButtonAmount.SetActive(false);
            objButtonDurability.SetActive(false);

            // For an unowned item, the buy button appears only when the player's level reaches
            // RequiredLevel; otherwise a lock shows the level, such as Lv.10.
            if (_item.RequiredLevel > Singleton<UserManager>.Instance_noneCreate.LocalUser.playerData.Level)
            {
                btnLock.SetActive(true);
                btnNormalBuy.SetActive(false);
                labelBtnLock.text = string.Format("Lv.{0}", _item.RequiredLevel);
            }
            else
            {
                btnLock.SetActive(false);
                btnNormalBuy.SetActive(true);
                float fPrice = NetworkCommon.StaticUtil.GetPrice(shopData);
                // Prices use grouped thousands with no decimals, so 12500 shows as 12,500 when the
                // group separator is a comma.
                labelBtnNormalBuy.text = string.Format("{0:#,0}", fPrice);
                sprBtnNormalBuy.spriteName = CommonDefines.GetDefaultItemIconName(NetworkCommon.StaticUtil.GetPriceType(shopData));
            }
        }
    }

    /// <summary>
    /// Releases the preview render texture, empties all three dictionaries and hides the detail
    /// area. It writes effect slots 0 and 1 directly, so those arrays need at least two entries.
    /// </summary>
    void Clear()
    {
        VolatileMonoSingleton<RenderTextureManager>.Instance_noneCreate.Clear();

        m_dicData.Clear();
        m_dicItem.Clear();
        m_dicTrans.Clear();

        objButtonNormal.SetActive(false);
        objButtonAmount.SetActive(false);
        objButtonDurability.SetActive(false);

        labelItemName.text = string.Empty;
        labelEffect1[0].text = string.Empty;
        labelEffect1[1].text = string.Empty;
        labelEffect2[0].text = string.Empty;
        labelEffect2[1].text = string.Empty;

        labelDurability.text = string.Empty;

        objEffectStat[0].SetActive(false);
        objEffectStat[1].SetActive(false);
    }

    /// <summary>
    /// When IsChangeItem reports a change to the local equip choices, the equipped item IDs are
    /// sent to the server and the durability update event fires; only then does the current popup
    /// level close.
    /// </summary>
    void OnClickBottomMenu(UIObjectMenu.ActType type)
    {
        if (Singleton<UserManager>.Instance.LocalUser.playerData.IsChangeItem())
        {
            Singleton<GameObjectNetworkFrame>.Instance.RequestEquipItemChange(Singleton<UserManager>.Instance.LocalUser.playerData.GetEquipGameItemIds());
            EventManager.ExecuteEvent_UpdateDurability();
        }

        UIPopupPanelManager.CloseCurrLevel();
    }

    /// <summary>
    /// Adapter for the bottom menu's click event, which expects a bool; it always reports the click
    /// as handled.
    /// </summary>
    bool ClickBottomMenu(UIObjectMenu.ActType type)
    {
        OnClickBottomMenu(type);

        return true;
    }

    /// <summary>
    /// A single handler for every button; the sender is matched by reference against the serialized
    /// buttons.
    /// </summary>
    void OnClickBtn(GameObject btn)
    {
        #region btn
        // Type buttons go through SetScrollView, which ignores a click on the type that is already
        // active.
        if (btn == btnItem[0])
        {
            SetScrollView(Enum_EquipType.Bow);
        }
        else if (btn == btnItem[1])
        {
            SetScrollView(Enum_EquipType.Arrow);
        }
        else if (btn == btnItem[2])
        {
            SetScrollView(Enum_EquipType.Crosshair);
        }
        else if (btn == btnItem[3])
        {
            SetScrollView(Enum_EquipType.Arm);
        }
        else if (btn == btnShop)
        {
            // Standard category. The selection goes to the equipped item unless that item is
            // premium, in which case the default standard item for the current type is chosen, so
            // the detail matches the listed class.
            m_bOwned = false;
            m_bPrimium = false;

            m_selectedItemID = Singleton<UserManager>.Instance.LocalUser.playerData.GetEquipGameItem(m_menu).TableID;
            var equipedData = Singleton<TableManager>.Instance.GetItemDetailData<TableHeader_ItemBase>(m_selectedItemID);

            if (equipedData.EquipClass == Enum_EquipClass.Premium)
            {
                m_selectedItemID = Singleton<UserManager>.Instance.LocalUser.playerData.GetDefaultGameItem(m_menu, Enum_EquipClass.Standard);
            }

            LoadData();

            SetItemDetail();
        }
        else if (btn == btnPremium)
        {
            // Premium category, the mirror image of the standard case.
            m_bOwned = false;
            m_bPrimium = true;

            m_selectedItemID = Singleton<UserManager>.Instance.LocalUser.playerData.GetEquipGameItem(m_menu).TableID;
            var equipedData = Singleton<TableManager>.Instance.GetItemDetailData<TableHeader_ItemBase>(m_selectedItemID);

            if (equipedData.EquipClass == Enum_EquipClass.Standard)
            {
                m_selectedItemID = Singleton<UserManager>.Instance.LocalUser.playerData.GetDefaultGameItem(m_menu, Enum_EquipClass.Premium);
            }

            LoadData();

            SetItemDetail();
        }
        else if (btn == btnOwned)
        {
            // Owned category keeps the equipped item selected, and LoadData then lists every owned
            // item of any class.
            m_bOwned = true;
            m_bPrimium = false;

            m_selectedItemID = Singleton<UserManager>.Instance.LocalUser.playerData.GetEquipGameItem(m_menu).TableID;

            LoadData();

            SetItemDetail();
        }
        else if (btn == btnNormalBuy)
        {
            // The normal buy button skips ValidPurchaseItem; CallbackBuyOk checks funds and either
            // sends the purchase or opens a shop.
            CallbackBuyOk(true);
        }
        else if (btn == btnAmountEquip)
        {
            // Equipping only changes local player data and redraws the panel; no request is sent
            // here, and OnClickBottomMenu sends the change later.
            MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.UI_EQUIPMENT);
            var bowItem = TableManager.GetData<TableHeader_ItemBase>(TableManager.TableType.ItemBase, m_selectedItemID);
            Singleton<UserManager>.Instance.LocalUser.playerData.ChangeEquipItem(bowItem);

            LoadData();
            SetItemDetail();
        }
        else if (btn == btnAmountEquipDefault)
        {
            MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.UI_EQUIPMENT);
            var bowItem = TableManager.GetData<TableHeader_ItemBase>(TableManager.TableType.ItemBase, m_selectedItemID);
            Singleton<UserManager>.Instance.LocalUser.playerData.ChangeEquipItem(bowItem);

            LoadData();
            SetItemDetail();
        }
        else if (btn == btnAmountBuy)
        {
            // Buying more arrows first checks the amount cap.
            if (ValidPurchaseItem())
                CallbackBuyOk(true);
        }
        else if (btn == btnDurabilityEquip)
        {
            MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.UI_EQUIPMENT);
            var arrowItem = TableManager.GetData<TableHeader_ItemBase>(TableManager.TableType.ItemBase, m_selectedItemID);
            Singleton<UserManager>.Instance.LocalUser.playerData.ChangeEquipItem(arrowItem);

            LoadData();
            SetItemDetail();
        }
        else if (btn == btnDurabilityAutoRepair)
        {
            // Toggling auto repair needs enough chips for one recovery, as priced by
            // GetRecoverValue. Without them the chip shop opens, either the lobby shop or the
            // in-game chip popup, and nothing is toggled.
            MonoSingleton<SoundManager>.Instance.PlayBtnSE();

            if (m_myItem != null) // 구매자 자동장비 수리연장시 내구도 0개 가능 조건 추가
            {
                int iRepairPrice = NetworkCommon.StaticUtil.GetRecoverValue(m_myItem, 0);

                if (iRepairPrice > Singleton<UserManager>.Instance.LocalUser.playerData.GetDisplayChipValue())
                {
                    if (inGameItems == null)
                    {
                        var popup = Singleton<PopupUI>.Instance.GetPanel<PanelPopupShop>("PanelShopBack");
                        popup.Show(Enum_ShopCategoryType.Chip, true);
                    }
                    else
                    {
                        var popup = Singleton<PopupUI>.Instance.GetPanel<PanelPopupShopChipIngame>("PanelShopChipIngame");
                        popup.SetData(EquipIngameCallback);
                        UIPopupPanelManager.PlayPopup(popup);
                    }
                }
                else
                {
                    // The check mark and the request both use the inverse of the item's current
                    // flag.
                    objDurabilityAutoCheck.SetActive(!m_myItem.IsAutoRecover);

                    Singleton<MatchNetworkFrame>.Instance.RequestItemAutoRecoverUpdate(m_selectedItemID, !m_myItem.IsAutoRecover);

                    // While the flag still reads off, meaning this click turns it on, and no
                    // durability is left, a recovery is also requested right away.
                    if (m_myItem.IsAutoRecover == false && m_myItem.DurablePoint <= 0)
                    {
                        Singleton<GameObjectNetworkFrame>.Instance.RequestRecoverItem(m_selectedItemID);
                    }
                }
            }
        }
        else if (btn == btnDurabilityRepair)
        {
            // Opens the recharge popup with the repair price, the current and maximum durability,
            // and the in-game refresh callback only on the in-game variant. Confirming runs
            // CallbackRepairOk, which sends the recovery request.
            var popup = Singleton<PopupUI>.Instance.GetPanel<PanelPopupShopRecharge>("PanelPopupShopRecharge");
            UIPopupPanelManager.PlayPopup(popup);

            int iRepairPrice = NetworkCommon.StaticUtil.GetRecoverValue(m_myItem, 0);
            var item = TableManager.GetData<TableHeader_ItemBase>(TableManager.TableType.ItemBase, m_selectedItemID);
            popup.SetData(iRepairPrice, m_myItem.DurablePoint, item.DefaultDurability, inGameItems == null ? null : new System.Action(EquipIngameCallback));
            popup.callback = CallbackRepairOk;

            MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.UI_NOTIFICATION);
        }
        else if (btn == btnEquipmentInfo)
        {
            // Shows the info overlay for the selected item's type; Escape or the close button
            // hides it again.
            MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.UI_POPUP);
            var item = TableManager.GetData<TableHeader_ItemBase>(TableManager.TableType.ItemBase, m_selectedItemID);
            scriptEquipmentInfo.SetData(item.EquipType);
            objEquipmentInfo.SetActive(true);
        }
        else if (btn == btnEquipmentInfoClose)
        {
            MonoSingleton<SoundManager>.Instance.PlayBtnSE();
            objEquipmentInfo.SetActive(false);
        }
        #endregion
    }

    /// <summary>
    /// Fill callback for the wrap lists. The list type comes from whichever wrapContent parents the
    /// row, falling back to m_menu, and realIndex is wrapped into the data range so scrolling past
    /// either end cycles through the rows.
    /// </summary>
    void OnUpdateItem(GameObject go, int wrapIndex, int realIndex)
    {
        Enum_EquipType type = m_menu;
        for (int i = 0, max = wrapContent.Length; i < max; i++)
            if (go.transform.parent == wrapContent[i].transform)
                type = GetEquipType(i);

        if (!m_dicData.ContainsKey(type) || m_dicData[type].Count == 0)
            return;

        UIObjectEquipment item = go.GetComponent<UIObjectEquipment>();
        if (item == null)
            return;

        int index = 0;
        if (realIndex < 0)
        {
            // A negative realIndex is folded back into 0..Count-1. For example, realIndex -1 with
            // Count 5 gives 1, then (5 - 1) % 5 = 4, the last entry. Empty lists return above.
            index = (-realIndex) % m_dicData[type].Count;
            index = (m_dicData[type].Count - index) % m_dicData[type].Count;
        }
        else
        {
            // Example: a realIndex of 7 with 5 entries gives index 2.
            index = realIndex % m_dicData[type].Count;
        }

        // After the row is filled it is highlighted if its ID equals m_selectedItemID.
        item.Activate(m_dicData[type][index]);
        if (m_selectedItemID == item.GetItemID())
            item.SelectedItem();
    }

    /// <summary>
    /// Row click. It advances the tutorial if one is running, clears the highlight on every row of
    /// the active type's list, highlights the clicked row and shows its detail.
    /// </summary>
    void OnClickItem(GameObject go)
    {
        UIObjectEquipment item = go.GetComponent<UIObjectEquipment>();
        if (item == null)
            return;

        if (Singleton<TutorialManager>.Instance.IsInTutorial(TutorialManager.Type.Equipment))
        {
            PanelPopupEquipTutorial panel = Singleton<PopupUI>.Instance.GetPanel<PanelPopupEquipTutorial>("TutorialEquipment");
            panel.SetNext();
        }

        // Uses m_menu, so only rows in the active type's list are cleared, and every child there
        // must carry UIObjectEquipment.
        Transform parent = wrapContent[GetEquipType(m_menu)].transform;

        for (int i = 0, max = parent.childCount; i < max; i++)
        {
            Transform child = parent.GetChild(i);

            UIObjectEquipment child_item = child.gameObject.GetComponent<UIObjectEquipment>();

            child_item.SelectedItem(false);
        }

        item.SelectedItem();

        #region UI
        m_selectedItemID = item.GetItemID();
        SetItemDetail();
        #endregion
    }

    /// <summary>
    /// Marks the row whose ID matches the given item as equipped, and every other row of the active
    /// list as not equipped.
    /// </summary>
    void EquipItem(TableHeader_ItemBase itemBase)
    {
        Transform parent = wrapContent[GetEquipType(m_menu)].transform;

        for (int i = 0, max = parent.childCount; i < max; i++)
        {
            Transform child = parent.GetChild(i);

            UIObjectEquipment item = child.gameObject.GetComponent<UIObjectEquipment>();

            if (item.GetItemID() == itemBase.ID)
                item.EquippedItem();
            else
                item.EquippedItem(false);
        }
    }

    /// <summary>
    /// Arm, and any type not listed, falls back to the generic button sound.
    /// </summary>
    void PlayEquipSound()
    {
        if (m_menu == Enum_EquipType.Bow)
        {
            MonoSingleton<SoundManager>.Instance.PlayClip(AttachedSoundData.UI_EQUIP_BOW);
        }
        else if (m_menu == Enum_EquipType.Arrow)
        {
            MonoSingleton<SoundManager>.Instance.PlayClip(AttachedSoundData.UI_EQUIP_ARROW);
        }
        else if (m_menu == Enum_EquipType.Crosshair)
        {
            MonoSingleton<SoundManager>.Instance.PlayClip(AttachedSoundData.UI_EQUIP_CROSSHAIR);
        }
        else
        {
            MonoSingleton<SoundManager>.Instance.PlayBtnSE();
        }
    }

    /// <summary>
    /// Blocks an amount purchase that would go over the cap. For example, 90 held plus a store
    /// Amount of 20 exceeds a MaxAmount of 100, so a message shows and false is returned. An item
    /// the user does not own always passes.
    /// </summary>
    bool ValidPurchaseItem()
    {
        var shopData = Singleton<TableDataManager>.Instance.GetShopDataForRecover(m_selectedItemID);
        var item = TableManager.GetData<TableHeader_ItemBase>(TableManager.TableType.ItemBase, m_selectedItemID);
        var havingItem = Singleton<UserManager>.Instance.LocalUser.Items.Find(r => r.TableID == m_selectedItemID);

        if (havingItem != null && havingItem.DurablePoint + shopData.Amount > item.MaxAmount)
        {
            var msg = Singleton<PopupUI>.Instance.GetPanel<PanelPopupMessage>("PanelPopupMessage");
            msg.SetData(CommonDefines.MessageType.OK, string.Format(I2.Loc.LocalizationManager.GetTermTranslation("Noti_ItemMaxOut"), item.MaxAmount), (Callback)null);
            UIPopupPanelManager.PlayPopup(msg);

            return false;
        }

        return true;
    }

    /// <summary>
    /// Checks funds against the store row. A positive cash price above the player's cash opens the
    /// cash shop; otherwise, a positive chip price above the displayed chips opens the chip shop.
    /// Only when neither currency falls short is the purchase request sent; for example, Cash 0 and
    /// Chip 500 with 300 chips opens the chip shop.
    /// </summary>
    void CallbackBuyOk(bool enabled)
    {
        if (enabled)
        {
            var shopData = Singleton<TableDataManager>.Instance.GetShopDataForRecover(m_selectedItemID);
            // Max stands for the case where no currency falls short.
            Enum_ItemType purchasePriceType = Enum_ItemType.Max;

            if (shopData.Cash > 0 && shopData.Cash > Singleton<UserManager>.Instance.LocalUser.playerData.Cash)
                purchasePriceType = Enum_ItemType.Cash;
            else if (shopData.Chip > 0 && shopData.Chip > Singleton<UserManager>.Instance.LocalUser.playerData.GetDisplayChipValue())
                purchasePriceType = Enum_ItemType.Chip;

            if (purchasePriceType == Enum_ItemType.Chip)
            {
                // The lobby uses the full shop panel; in game, a popup opens that refreshes the
                // in-game bar through EquipIngameCallback.
                if (inGameItems == null)
                {
                    var popup = Singleton<PopupUI>.Instance.GetPanel<PanelPopupShop>("PanelShopBack");
                    popup.Show(Enum_ShopCategoryType.Chip, true);
                }
                else
                {
                    var popup = Singleton<PopupUI>.Instance.GetPanel<PanelPopupShopChipIngame>("PanelShopChipIngame");
                    popup.SetData(EquipIngameCallback);
                    UIPopupPanelManager.PlayPopup(popup);
                }
            }
            else if (purchasePriceType == Enum_ItemType.Cash)
            {
                if (inGameItems == null)
                {
                    var popup = Singleton<PopupUI>.Instance.GetPanel<PanelPopupShop>("PanelShopBack");
                    popup.Show(Enum_ShopCategoryType.Cash, true);
                }
                else
                {
                    var popup = Singleton<PopupUI>.Instance.GetPanel<PanelPopupShopCashIngame>("PanelShopCashIngame");
                    popup.SetData(EquipIngameCallback);
                    UIPopupPanelManager.PlayPopup(popup);
                }
            }
            else
            {
                Singleton<GameObjectNetworkFrame>.Instance.RequestPurchaseItem(shopData.ID, string.Empty, 0L);
            }
        }
    }

    /// <summary>
    /// Confirm handler for the recharge popup; a cancel sends nothing.
    /// </summary>
    void CallbackRepairOk(bool enabled)
    {
        if (enabled)
        {
            Singleton<GameObjectNetworkFrame>.Instance.RequestRecoverItem(m_selectedItemID);
        }
    }

    /// <summary>
    /// Passed to the in-game shop and recharge popups so the in-game bar labels refresh.
    /// </summary>
    void EquipIngameCallback()
    {
        if (inGameItems != null)
        {
            inGameItems.SetLabel();
        }
    }

    /// <summary>
    /// Purchase result handler, bound through the ProtocolMethod attribute. A result for a store
    /// row other than the selected item's row is ignored, and a nonzero errCode shows nothing here.
    /// On success the OK callback refreshes the panel, and during the equipment tutorial it first
    /// advances the tutorial.
    /// </summary>
    [ProtocolMethod((RmiID)1400, eMethodSequence.Fourth)]
    void OnPurchaseItemResult(NetworkCommon.Pack_PurchaseItems packet)
    {
        var shopData = Singleton<TableDataManager>.Instance.GetShopDataForRecover(m_selectedItemID);
        if (shopData == null || shopData.ID != packet.shopID)
            return;

        if ((int)packet.errCode == 0)
        {
            var popup = Singleton<PopupUI>.Instance.GetPanel<PanelPopupMessage>("PanelPopupMessage");

            if (Singleton<TutorialManager>.Instance.IsInTutorial(TutorialManager.Type.Equipment))
            {
                popup.SetData(CommonDefines.MessageType.OK, I2.Loc.LocalizationManager.GetTermTranslation("MessageBox_Completed"), OnTutoBuyEnd);
            }
            else
            {
                popup.SetData(CommonDefines.MessageType.OK, I2.Loc.LocalizationManager.GetTermTranslation("MessageBox_Completed"), CallbackSuccess);
            }

            UIPopupPanelManager.PlayPopup(popup);
        }
    }

    /// <summary>
    /// Recovery result handler; unlike the purchase handler, it does not check which item the
    /// result belongs to. On success it plays the buy sound and reloads the panel when OK is
    /// pressed.
    /// </summary>
    [ProtocolMethod((RmiID)1402, eMethodSequence.Fourth)]
    void OnRecoverItemResult(NetworkCommon.Pack_ErroCodeInt32 packet)
    {
        if ((int)packet.errCode == 0)
        {
            var popup = Singleton<PopupUI>.Instance.GetPanel<PanelPopupMessage>("PanelPopupMessage");
            popup.SetData(CommonDefines.MessageType.OK, I2.Loc.LocalizationManager.GetTermTranslation("MessageBox_Completed"), CallbackSuccess);
            UIPopupPanelManager.PlayPopup(popup);

            MonoSingleton<SoundManager>.Instance.PlaySE(AttachedSoundData.UI_BUY);
        }
    }

    /// <summary>
    /// Shared success path. It refreshes the profile and the in-game labels, then runs LoadData
    /// followed by SetItemDetail so ownership, amounts and buttons reflect the new inventory.
    /// </summary>
    void CallbackSuccess(bool enabled)
    {
        var profile = GetAttachedScript<UIObjectProfile>("ItemBarMain");
        if (profile != null)
            profile.SetData(Singleton<UserManager>.Instance.LocalUser);

        if (inGameItems != null)
        {
            inGameItems.SetLabel();
        }

        LoadData();

        SetItemDetail();
    }

    /// <summary>
    /// Tutorial version of the success callback: it advances the tutorial step, then refreshes the
    /// panel the same way.
    /// </summary>
    void OnTutoBuyEnd(bool enabled)
    {
        var panel = Singleton<PopupUI>.Instance.GetPanel<PanelPopupEquipTutorial>("TutorialEquipment");
        panel.SetNext();

        CallbackSuccess(true);
    }

    /// <summary>
    /// Shows the loading indicator while isLoaded is false, and hides it once it is true.
    /// </summary>
    void OnEquipLoaded(bool isLoaded)
    {
        if (objLoading != null)
            objLoading.SetActive(!isLoaded);
    }

    /// <summary>
    /// Gift info packets only refresh the gift badge on the bottom bar.
    /// </summary>
    [ProtocolMethod((RmiID)1501, eMethodSequence.Second)]
    void OnRewardGiftInfos(NetworkCommon.Pack_Gift packet)
    {
        var items = GetAttachedScript<UIObjectMenu>("ItemBarBottom");
        if (items != null)
        {
            items.SetGiftboxBadge();
        }
    }
}
