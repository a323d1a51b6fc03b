/*
 * Holds an item's id, table id, durability and auto-recover flag. Its table row and effect list
 * are looked up through TableDataManager only on first access and then cached.
 */
using System.Collections.Generic;
using System.Collections;
using NetworkCommon;
using UnityEngine;
using System;

public class GameItem : Packable
{
    [IsDefaultLayer]        protected long _id;
    [IsSimpleLayer]         protected int _tableId;
    [IsDetailLayer]         protected int _durablePoint;
    [IsDetailLayer]         protected bool _isAutoRecover;
    
    private TableHeader.TableHeader_ItemBase _tableInfo;
    private List<TableHeader.TableHeader_ItemEffect> _itemEffectList;

    /// <summary>
    /// Builds a placeholder with only a table ID, zero id and zero durability; table info and
    /// effects still resolve lazily from that ID.
    /// </summary>
    public void MakeCompetitorDummy(int tableId)
    {
        _id = 0;
        _durablePoint = 0;
        _tableId = tableId;
    }

    /// <summary>
    /// Lowers durability by one, never below zero, and returns true once it is 0. Items whose table
    /// durability is 0 never wear and return false. E.g. 1 becomes 0 and returns true, and a later
    /// call stays at 0 and returns true again.
    /// </summary>
    public bool ReduceDurablility()
    {
        if (_tableInfo == null) SetTableInfo();

        if (_tableInfo.DefaultDurability == 0) return false;

        _durablePoint = Mathf.Max(_durablePoint - 1, 0);
        return _durablePoint == 0;
    }

    public long ID
    {
        get { return _id; }
    }

    public int TableID
    {
        get { return _tableId; }
    }

    public int DurablePoint
    {
        get { return _durablePoint; }
    }

    public bool IsAutoRecover
    {
        get { return _isAutoRecover; }
    }

    public TableHeader.TableHeader_ItemBase TableInfo
    {
        get
        {
            if (_tableInfo == null) SetTableInfo();
            return _tableInfo;
        }
    }

    public IEnumerable<TableHeader.TableHeader_ItemEffect> Effects
    {
        get
        {
            if (_itemEffectList == null) SetItemEffect();
            return _itemEffectList;
        }
    }

    private void SetTableInfo()
    {
        Singleton<TableHeader.TableDataManager>.Instance.Key2Item(_tableId,out _tableInfo);
    }

    private void SetItemEffect()
    {
        if (_tableInfo == null) SetTableInfo();
        // Rebuilding throws; Effects only calls this while the list is still null.
        if (_itemEffectList != null) throw new InvalidOperationException();
        
        _itemEffectList = new List<TableHeader.TableHeader_ItemEffect>();
        StaticUtil.StringToItemEffect(_tableInfo.EffectID, _itemEffectList);
    }
}
