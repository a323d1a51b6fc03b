/*
 * Static helpers shared by network and UI code: turning comma-separated table keys into lists of
 * table rows, parsing compact duration strings such as "1d12h", computing durability repair cost,
 * and reading prices from store rows. StringToTimeSpan is an extension method on string.
 */
using System;
using System.Globalization;
using System.Linq;
using TableHeader;

namespace NetworkCommon {
public static class StaticUtil
{
	public static void StringToItemEffect(string effects, System.Collections.Generic.List<TableHeader_ItemEffect> list)
	{
		// Appends to the caller's list without clearing it; "none" in any letter case is skipped
		// and keys that resolve to no row are dropped silently.
		string[] tokens = effects.Split(',');
		TableHeader_ItemEffect effect;
		foreach (string value in tokens)
		{
			if (value.ToLower() == "none")
			{
				continue;
			}

			effect = null;
			TableDataManager.Instance.Key2Item<TableHeader_ItemEffect>(value, out effect);
			if (effect != null)
			{
				list.Add(effect);
			}
		}
	}

	public static void StringToItemBase(string items, System.Collections.Generic.List<TableHeader_ItemBase> list)
	{
		// Same rules as StringToItemEffect, applied to item rows.
		string[] tokens = items.Split(',');
		TableHeader_ItemBase item;
		foreach (string value in tokens)
		{
			if (value.ToLower() == "none")
			{
				continue;
			}

			item = null;
			TableDataManager.Instance.Key2Item<TableHeader_ItemBase>(value, out item);
			if (item != null)
			{
				list.Add(item);
			}
		}
	}

	/// <summary>
	/// Cost to restore lost durability: lost points times a tenth of chips per durability point.
	/// Example: durability 100, 60 left, ChipsPerUnit 200 gives 40 * 0.2 = 8. Zero or negative
	/// durability returns 0 to avoid dividing by zero.
	/// </summary>
	public static int GetRecoverValue(GameItem item, int useCount = 0)
	{
		if (item.TableInfo.DefaultDurability <= 0)
		{
			return 0;
		}
		// useCount is taken off the remaining points, counting uses not yet applied. Example:
		// durability 100, 60 left, useCount 10, ChipsPerUnit 200 gives 50 * 0.2 = 10.
		// Convert.ToInt32 rounds halves to even, so 2.5 becomes 2.
		return Convert.ToInt32((item.TableInfo.DefaultDurability - (item.DurablePoint - useCount)) * ((float)item.TableInfo.ChipsPerUnit / item.TableInfo.DefaultDurability * 0.1f));
	}
    // math, utility -------------------------------------------------------------
    #region MathUtil

    public static TimeSpan StringToTimeSpan(this string str)
    {
        str = str.ToLower();
        // A space after each unit letter splits "1d12h" into "1d", "12h" and an empty token,
        // totalling 1.5 days. Letters are checked in the order d, h, m, w, s, and tokens with none
        // of them, such as the "in" left from "5min", add nothing.
        str = str.Replace("d", "d "); 
        str = str.Replace("h", "h ");
        str = str.Replace("m", "m ");
        str = str.Replace("w", "w ");
        str = str.Replace("s", "s ");

        TimeSpan totalValue;
        totalValue = new TimeSpan();
        String[] tokens = str.Split(' ');
        foreach (string t in tokens)
        {
            if (t.Contains('d'))
            {
                // Invariant culture keeps the decimal point fixed, so "1.5h" is 90 minutes on any
                // device locale.
                totalValue += TimeSpan.FromDays(Convert.ToDouble(t.Trim('d'), CultureInfo.InvariantCulture));
            }
            else if (t.Contains('h'))
            {
                totalValue += TimeSpan.FromHours(Convert.ToDouble(t.Trim('h'), CultureInfo.InvariantCulture));
            }
            else if (t.Contains('m'))
            {
                totalValue += TimeSpan.FromMinutes(Convert.ToDouble(t.Trim('m'), CultureInfo.InvariantCulture));
            }
            else if (t.Contains('w'))
            {
                totalValue += TimeSpan.FromDays(Convert.ToDouble(t.Trim('w'), CultureInfo.InvariantCulture) * 7);
            }
            else if (t.Contains('s'))
            {
                totalValue += TimeSpan.FromSeconds(Convert.ToDouble(t.Trim('s'), CultureInfo.InvariantCulture));
            }
        }

        return totalValue;
    }

	#endregion

	public static bool IsIAP(int storeID)
	{
		var StoreData = TableManager.GetData<TableHeader.TableHeader_Store>(TableManager.TableType.Store, storeID);
		// A price on either platform marks the row as an in-app purchase.
		if (StoreData.IAPforGoogle > 0 || StoreData.IAPforIOS > 0)
		{
			return true;
		}
		return false;
	}
	public static float GetPrice(TableHeader_Store data)
	{
		float _n = 0f;
		// Priority is IAP, then Cash, then Chip, with 0 when none is set; for any IAP row the
		// Google price is returned.
		if (IsIAP(data.ID))
		{
			_n = data.IAPforGoogle;
		}
		else if (data.Cash > 0)
		{
			_n = data.Cash;
		}
		else if (data.Chip > 0)
		{
			_n = data.Chip;
		}
		return _n;
	}
	public static Enum_ItemType GetPriceType(TableHeader_Store data)
	{
		// IAP is not considered here; Cash wins over Chip, and Max means neither is set.
		if (data.Cash > 0)
		{
			return Enum_ItemType.Cash;
		}
		else if (data.Chip > 0)
		{
			return Enum_ItemType.Chip;
		}
		return Enum_ItemType.Max;
	}
}
}
