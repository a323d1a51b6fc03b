/*
 * Shows Package-type store entries in a scrolling wrap view, sorted by ID. Data is loaded only in
 * OnIn, which appends to m_listData, and OnOut clears it. Each showing therefore depends on the
 * previous OnOut having emptied the list. OnUpdateItem binds each visible cell through a wrapped
 * index.
 */
using TableHeader;
using UnityEngine;
using System.Collections.Generic;
using System;

public class PanelPopupShopSpecial : PanelPopupShopCommon
{
    [SerializeField]
    private CustomUIWrapContent wrapContent;

    private List<TableHeader_Store> m_listData = new List<TableHeader_Store>();

    protected override void OnAwake()
    {
        base.OnAwake();

        wrapContent.onInitializeItem = OnUpdateItem;
    }

    protected override void OnIn(bool IsFirstCall)
    {
        base.OnIn(IsFirstCall);

        // Entries are appended without clearing first; only Clear in OnOut empties the list.
        var list = Singleton<TableManager>.Instance.GetStoreItems(Enum_ItemType.Package);
        if (null != list)
        {
            for (int i = 0, size = list.Count; (i < size); i++)
            {
                m_listData.Add(list[i].Key);
            }
        }

        m_listData.Sort(delegate(TableHeader_Store left, TableHeader_Store right)
        {
            return left.ID.CompareTo(right.ID);
        });

        wrapContent.ResetContents(m_listData.Count);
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

        // Wraps negative indices from the end: with 4 entries, realIndex -1 gives 1 % 4 = 1, then
        // (4 - 1) % 4 = 3, the last entry.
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

}
