/*
 * Fills the store's main menu buttons from the StoreCategory table each time the panel opens, and
 * forwards a clicked category to the callback given through SetCallback.
 */
using UnityEngine;
using TableHeader;
using System;

public class PanelPopupShopMain : PanelPopupShopCommon
{
    [SerializeField]
    private UIObjectShopMainMenu[] menuData;

    private Action<TableHeader_StoreCategory> m_callback;

    protected override void OnIn(bool IsFirstCall)
    {
        base.OnIn(IsFirstCall);

        int usedCount = 0;
        for (int i = 0, size = menuData.Length; (i < size); i++)
        {
            // Button i is bound to the category row with ID i + 1; an ID with no row is skipped
            // and not counted.
            TableHeader_StoreCategory category = TableManager.GetData<TableHeader_StoreCategory>(TableManager.TableType.StoreCategory, (i + 1));
            if (null == category)
            {
                continue;
            }

            menuData[i].SetData(OnEventClick, category);
            usedCount++;
        }

        // Buttons from usedCount onward are cleared. For example, with 3 buttons and rows only for
        // IDs 1 and 2, buttons 0 and 1 are bound and button 2 is cleared.
        for (int i = usedCount, size = menuData.Length; (i < size); i++)
        {
            menuData[i].Clear();
        }

        GoogleAnalytics.SendEvent(AnalyticsDefine.Category.Store.ToString(), AnalyticsDefine.Action.Open.ToString());
    }

    public void SetCallback(Action<TableHeader_StoreCategory> action)
    {
        m_callback = action;
    }

    protected override void OnOut()
    {
        base.OnOut();

        Clear();
    }

    private void Clear()
    {

    }

    private void OnEventClick(TableHeader_StoreCategory category)
    {
        if (null == category)
        {
            return;
        }

        MonoSingleton<SoundManager>.Instance.PlayBtnSE(null);
        // m_callback stays null until SetCallback is called.
        Utility.SafeInvoke<TableHeader_StoreCategory>(m_callback, category);
    }
}
