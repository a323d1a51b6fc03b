/*
 * Loads the game's data tables from an encrypted bundle (bytes or a file) and answers lookups
 * against them. LoadTables decrypts the bundle into one stream per table name, hands each stream
 * to TableHeader.StreamComposer in TableType order, then builds the grouped caches held in the
 * m_dic fields. Most getters read those caches or ask the shared TableDataManager singleton for a
 * row by table name and key. Clear empties the caches and the TableDataManager, and it must run
 * before a second LoadTables, because loading only appends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class TableManager : Singleton<TableManager>
{
	/// <summary>
	/// Table names used both as stream keys in the decrypted bundle and as table names for
	/// TableDataManager lookups; the enum order is the load order, and Max marks the end.
	/// </summary>
	public enum TableType
	{
		/// <summary>
		/// Relationship is index 0, so it loads first and its rows are available when
		/// LoadFromStream classifies every later table.
		/// </summary>
		Relationship,
		PvPStageInfo,
		PvPStageDisplayData,
		FieldData,
		FieldShapeData,
		RoundFactorGroup,
		TargetGroup,
		TargetData,
		TargetShapeData,
		TargetEffectData,
		TargetScoreAreaGroup,
		// Derived tables come before their base: composing the base fills the derived rows.
		ItemDetail_Package,
		ItemBase,
		BowResource,
		ArrowResource,
		CrosshairResource,
		ArmResource,
		UserLevel,
		AccountCreateReward,
		ItemEffect,
		ItemEffectDesc,
		Store,
		StoreCategory,
		EmoticonData,
		ChallengePreset,
		ChallengeData,
		ChallengeSagaData,
		Reward,
		RewardCenter,
		RankingProperty,
		DetailInfoAndReward,
		CommonConfig,
		SettingLocalPush,
		Roulette,
		RoulettePannel,
		Hotdeal,
		ModeUnlockLevel,
		DummyAIData,
		Max
	}

	/// <summary>
	/// Target group ID mapped to its TargetIDs, in the order the TargetGroup rows were enumerated.
	/// </summary>
	private Dictionary<int, List<int>> m_dicTargetGroup = new Dictionary<int, List<int>>();
	/// <summary>
	/// Score-area group ID mapped to its Score values; a score's position in the list is the index
	/// that GetScore and GetScoreIndex use.
	/// </summary>
	private Dictionary<int, List<int>> m_dicScoreAreaGroup = new Dictionary<int, List<int>>();
	private Dictionary<int, List<TableHeader.TableHeader_RoundFactorGroup>> m_dicRoundFactorGroup = new Dictionary<int, List<TableHeader.TableHeader_RoundFactorGroup>>();
	private Dictionary<TableHeader.Enum_Emoticon, TableHeader.TableHeader_EmoticonData> m_dicEmoticons = new Dictionary<TableHeader.Enum_Emoticon, TableHeader.TableHeader_EmoticonData>();
	/// <summary>
	/// Only Store rows with a nonzero DisplayOption and an existing ItemBase row, grouped by that
	/// item's ItemType and paired with it.
	/// </summary>
	private Dictionary<TableHeader.Enum_ItemType, List<KeyValuePair<TableHeader.TableHeader_Store, TableHeader.TableHeader_ItemBase>>> m_dicStoreData = new Dictionary<TableHeader.Enum_ItemType, List<KeyValuePair<TableHeader.TableHeader_Store, TableHeader.TableHeader_ItemBase>>>();

	/// <summary>
	/// Each inner list is cleared before its dictionary, so lists already returned by GetTargetIDs,
	/// GetRoundsFactors or GetStoreItems also become empty for their holders.
	/// </summary>
	public void Clear()
	{
		this.ClearDictionary(this.m_dicTargetGroup);
		this.ClearDictionary(this.m_dicScoreAreaGroup);
		foreach (KeyValuePair<int, List<TableHeader.TableHeader_RoundFactorGroup>> current in this.m_dicRoundFactorGroup)
		{
			current.Value.Clear();
		}
		this.m_dicRoundFactorGroup.Clear();
		this.m_dicEmoticons.Clear();
		foreach (KeyValuePair<TableHeader.Enum_ItemType, List<KeyValuePair<TableHeader.TableHeader_Store, TableHeader.TableHeader_ItemBase>>> current2 in this.m_dicStoreData)
		{
			current2.Value.Clear();
		}
		this.m_dicStoreData.Clear();
		Singleton<TableHeader.TableDataManager>.Instance.Clear();
	}

	private void ClearDictionary(Dictionary<int, List<int>> dic)
	{
		foreach (KeyValuePair<int, List<int>> current in dic)
		{
			current.Value.Clear();
		}
		dic.Clear();
	}

	public void LoadTables(byte[] data)
	{
		Dictionary<string, MemoryStream> dictionary = Encryption.ProcessDecryption(data, "password");
		// The bound 38 matches the number of TableType members before Max, so each table name is
		// tried once, in enum order; names missing from the bundle are skipped.
		for (int i = 0; i < 38; i++)
		{
			string text = ((TableManager.TableType)i).ToString();
			if (dictionary.ContainsKey(text))
			{
				this.LoadFromStream(text, dictionary[text]);
			}
		}
		// Streams are disposed only after every table has been composed; the group caches are then
		// built from the loaded tables.
		if (dictionary != null)
		{
			foreach (KeyValuePair<string, MemoryStream> current in dictionary)
			{
				current.Value.Dispose();
			}
			dictionary.Clear();
		}
		this.LoadDataFromTables();
	}

	public void LoadTables(string filePath)
	{
		// Same flow as the byte-array overload, reading the encrypted bundle from a file path
		// instead.
		Dictionary<string, MemoryStream> dictionary = Encryption.ProcessDecryption(filePath, "password");
		for (int i = 0; i < 38; i++)
		{
			string text = ((TableManager.TableType)i).ToString();
			if (dictionary.ContainsKey(text))
			{
				this.LoadFromStream(text, dictionary[text]);
			}
		}
		if (dictionary != null)
		{
			foreach (KeyValuePair<string, MemoryStream> current in dictionary)
			{
				current.Value.Dispose();
			}
			dictionary.Clear();
		}
		this.LoadDataFromTables();
	}

	/// <summary>
	/// The stream's kind is chosen from the Relationship rows: the first row whose DetailClass
	/// occurs in the key as a substring makes it an inheritance child, and otherwise the first row
	/// whose BaseClass occurs in it makes it an inheritance mother. DetailClass is tested before
	/// BaseClass on each row. With no matching row, or no Relationship table yet, the stream is
	/// composed as a plain table.
	/// </summary>
	private void LoadFromStream(string key, MemoryStream stream)
	{
		IEnumerable<KeyValuePair<string, TableHeader.TableHeader_Relationship>> enumerable = Singleton<TableHeader.TableDataManager>.Instance.GetEnumerable<string, TableHeader.TableHeader_Relationship>();
		if (enumerable != null)
		{
			using (IEnumerator<KeyValuePair<string, TableHeader.TableHeader_Relationship>> enumerator = enumerable.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					if (key.Contains(enumerator.Current.Value.DetailClass))
					{
						TableHeader.StreamComposer.Compose(key, stream, TableHeader.eClassType.InheritanceChild);
						return;
					}
					if (key.Contains(enumerator.Current.Value.BaseClass))
					{
						TableHeader.StreamComposer.Compose(key, stream, TableHeader.eClassType.InheritanceMother);
						return;
					}
				}
			}
		}
		TableHeader.StreamComposer.Compose(key, stream, TableHeader.eClassType.NoInheritance);
	}

	/// <summary>
	/// ItemBase must already be composed, because the Store pass looks up each row's item. Running
	/// this twice without Clear would append duplicates to the group lists.
	/// </summary>
	private void LoadDataFromTables()
	{
		IEnumerable<KeyValuePair<int, TableHeader.TableHeader_TargetGroup>> enumerable = Singleton<TableHeader.TableDataManager>.Instance.GetEnumerable<int, TableHeader.TableHeader_TargetGroup>();
		if (enumerable != null)
		{
			using (IEnumerator<KeyValuePair<int, TableHeader.TableHeader_TargetGroup>> enumerator = enumerable.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					TableHeader.TableHeader_TargetGroup value = enumerator.Current.Value;
					if (!this.m_dicTargetGroup.ContainsKey(value.GroupID))
					{
						this.m_dicTargetGroup.Add(value.GroupID, new List<int>());
					}
					this.m_dicTargetGroup[value.GroupID].Add(value.TargetID);
				}
			}
		}
		IEnumerable<KeyValuePair<int, TableHeader.TableHeader_TargetScoreAreaGroup>> enumerable2 = Singleton<TableHeader.TableDataManager>.Instance.GetEnumerable<int, TableHeader.TableHeader_TargetScoreAreaGroup>();
		if (enumerable2 != null)
		{
			using (IEnumerator<KeyValuePair<int, TableHeader.TableHeader_TargetScoreAreaGroup>> enumerator2 = enumerable2.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					TableHeader.TableHeader_TargetScoreAreaGroup value2 = enumerator2.Current.Value;
					if (!this.m_dicScoreAreaGroup.ContainsKey(value2.GroupID))
					{
						this.m_dicScoreAreaGroup.Add(value2.GroupID, new List<int>());
					}
					this.m_dicScoreAreaGroup[value2.GroupID].Add(value2.Score);
				}
			}
		}
		IEnumerable<KeyValuePair<int, TableHeader.TableHeader_RoundFactorGroup>> enumerable3 = Singleton<TableHeader.TableDataManager>.Instance.GetEnumerable<int, TableHeader.TableHeader_RoundFactorGroup>();
		if (enumerable3 != null)
		{
			using (IEnumerator<KeyValuePair<int, TableHeader.TableHeader_RoundFactorGroup>> enumerator3 = enumerable3.GetEnumerator())
			{
				while (enumerator3.MoveNext())
				{
					TableHeader.TableHeader_RoundFactorGroup value3 = enumerator3.Current.Value;
					if (!this.m_dicRoundFactorGroup.ContainsKey(value3.GroupID))
					{
						this.m_dicRoundFactorGroup.Add(value3.GroupID, new List<TableHeader.TableHeader_RoundFactorGroup>());
					}
					this.m_dicRoundFactorGroup[value3.GroupID].Add(value3);
				}
			}
		}
		IEnumerable<KeyValuePair<int, TableHeader.TableHeader_EmoticonData>> enumerable4 = Singleton<TableHeader.TableDataManager>.Instance.GetEnumerable<int, TableHeader.TableHeader_EmoticonData>();
		if (enumerable4 != null)
		{
			using (IEnumerator<KeyValuePair<int, TableHeader.TableHeader_EmoticonData>> enumerator4 = enumerable4.GetEnumerator())
			{
				while (enumerator4.MoveNext())
				{
					TableHeader.TableHeader_EmoticonData value4 = enumerator4.Current.Value;
					// Dictionary.Add throws on a repeated key, so each emoticon Type may appear in
					// only one EmoticonData row.
					this.m_dicEmoticons.Add(value4.Type, value4);
				}
			}
		}
		IEnumerable<KeyValuePair<int, TableHeader.TableHeader_Store>> enumerable5 = Singleton<TableHeader.TableDataManager>.Instance.GetEnumerable<int, TableHeader.TableHeader_Store>();
		if (enumerable5 != null)
		{
			using (IEnumerator<KeyValuePair<int, TableHeader.TableHeader_Store>> enumerator5 = enumerable5.GetEnumerator())
			{
				while (enumerator5.MoveNext())
				{
					TableHeader.TableHeader_Store value5 = enumerator5.Current.Value;
					// Rows with DisplayOption 0, or whose ItemTableID has no ItemBase row, are
					// left out of the store cache.
					if (value5.DisplayOption != 0)
					{
						TableHeader.TableHeader_ItemBase data = TableManager.GetData<TableHeader.TableHeader_ItemBase>(TableManager.TableType.ItemBase, value5.ItemTableID);
						if (data != null)
						{
							List<KeyValuePair<TableHeader.TableHeader_Store, TableHeader.TableHeader_ItemBase>> list = null;
							if (!this.m_dicStoreData.ContainsKey(data.ItemType))
							{
								list = new List<KeyValuePair<TableHeader.TableHeader_Store, TableHeader.TableHeader_ItemBase>>();
								this.m_dicStoreData.Add(data.ItemType, list);
							}
							else
							{
								list = this.m_dicStoreData[data.ItemType];
							}
							list.Add(new KeyValuePair<TableHeader.TableHeader_Store, TableHeader.TableHeader_ItemBase>(value5, data));
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// The enum name is used as the table name; "as T" gives null when the row is missing or of
	/// another type.
	/// </summary>
	private T GetTableData<T>(TableManager.TableType type, int id) where T : class
	{
		return Singleton<TableHeader.TableDataManager>.Instance.Key2Item(type.ToString(), id) as T;
	}

	public static T GetData<T>(TableManager.TableType type, int id) where T : class
	{
		return Singleton<TableManager>.Instance.GetTableData<T>(type, id);
	}

	private T GetTableData<T>(TableManager.TableType type, string id) where T : class
	{
		return Singleton<TableHeader.TableDataManager>.Instance.Key2Item(type.ToString(), id) as T;
	}

	public static T GetData<T>(TableManager.TableType type, string id) where T : class
	{
		return Singleton<TableManager>.Instance.GetTableData<T>(type, id);
	}

	/// <summary>
	/// Returns 0 for an unknown group or an index outside 0..Count-1, so 0 cannot be told apart
	/// from a real score of 0.
	/// </summary>
	public int GetScore(int group_id, int index)
	{
		return (this.m_dicScoreAreaGroup.ContainsKey(group_id) && index >= 0 && index < this.m_dicScoreAreaGroup[group_id].Count) ? this.m_dicScoreAreaGroup[group_id][index] : 0;
	}

	/// <summary>
	/// Only narrows the caller's min and max and never resets them, so the caller seeds them first.
	/// Example: scores [10,5,8] with min=100, max=0 give min=5, max=10. An unknown group leaves
	/// both untouched.
	/// </summary>
	public void GetScoreRange(int group_id, ref int min, ref int max)
	{
		if (!this.m_dicScoreAreaGroup.ContainsKey(group_id))
		{
			return;
		}
		List<int> list = this.m_dicScoreAreaGroup[group_id];
		for (int i = 0; i < list.Count; i++)
		{
			min = Mathf.Min(min, list[i]);
			max = Mathf.Max(max, list[i]);
		}
	}

	/// <summary>
	/// Appends to list_result without clearing it. Example: scores [10,5,10] with target 10 add
	/// indices 0 and 2.
	/// </summary>
	public void GetScoreIndex(List<int> list_result, int group_id, int target_score)
	{
		if (!this.m_dicScoreAreaGroup.ContainsKey(group_id))
		{
			return;
		}
		List<int> list = this.m_dicScoreAreaGroup[group_id];
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i] == target_score)
			{
				list_result.Add(i);
			}
		}
	}

	/// <summary>
	/// strGroupId is a comma-separated list of group IDs. A single entry is used directly;
	/// otherwise random_gen picks one, e.g. "3,7" yields group 3 or 7. Returns null on an empty
	/// string, a non-numeric entry or an unknown group; otherwise it returns the cached list
	/// itself.
	/// </summary>
	public List<int> GetTargetIDs(string strGroupId, RandomGenerator random_gen, int index)
	{
		if (string.IsNullOrEmpty(strGroupId))
		{
			return null;
		}
		string text;
		string[] array = strGroupId.Split(new char[]
		{
			','
		});
		if (array.Length == 1)
		{
			text = array[0];
		}
		else
		{
			text = array[random_gen.GetRange(index, 0, array.Length)];
		}
		int key = 0;
		return (!int.TryParse(text, out key) || !this.m_dicTargetGroup.ContainsKey(key)) ? null : this.m_dicTargetGroup[key];
	}

	public List<TableHeader.TableHeader_RoundFactorGroup> GetRoundsFactors(int group_id)
	{
		return this.m_dicRoundFactorGroup.ContainsKey(group_id) ? this.m_dicRoundFactorGroup[group_id] : null;
	}

	public TableHeader.TableHeader_EmoticonData GetEmoticonData(TableHeader.Enum_Emoticon type)
	{
		return this.m_dicEmoticons.ContainsKey(type) ? this.m_dicEmoticons[type] : null;
	}

	/// <summary>
	/// Two-step lookup: the FieldData row supplies FieldShapeID, which keys the FieldShapeData
	/// table; null if the field row is missing.
	/// </summary>
	public TableHeader.TableHeader_FieldShapeData GetFieldShapeData(int field_id)
	{
		TableHeader.TableHeader_FieldData data = TableManager.GetData<TableHeader.TableHeader_FieldData>(TableManager.TableType.FieldData, field_id);
		return (data == null) ? null : TableManager.GetData<TableHeader.TableHeader_FieldShapeData>(TableManager.TableType.FieldShapeData, data.FieldShapeID);
	}

	/// <summary>
	/// Linear scan of the Store table; the first row whose ProductID equals product_id wins, and 0
	/// means no match or no Store table.
	/// </summary>
	public int GetInAppItemID(string product_id)
	{
		IEnumerable<KeyValuePair<int, TableHeader.TableHeader_Store>> enumerable = Singleton<TableHeader.TableDataManager>.Instance.GetEnumerable<int, TableHeader.TableHeader_Store>();
		if (enumerable == null)
		{
			return 0;
		}
		foreach (KeyValuePair<int, TableHeader.TableHeader_Store> current in enumerable)
		{
			if (current.Value.ProductID == product_id)
			{
				return current.Value.ID;
			}
		}
		return 0;
	}

	/// <summary>
	/// Store rows count as in-app items when their ProductID is not empty by
	/// CommonDefines.IsEmptyString; the result is a new list and is empty rather than null when
	/// nothing is found.
	/// </summary>
	public List<TableHeader.TableHeader_Store> GetInAppItems()
	{
		List<TableHeader.TableHeader_Store> list = new List<TableHeader.TableHeader_Store>();
		IEnumerable<KeyValuePair<int, TableHeader.TableHeader_Store>> enumerable = Singleton<TableHeader.TableDataManager>.Instance.GetEnumerable<int, TableHeader.TableHeader_Store>();
		if (enumerable == null)
		{
			return list;
		}
		foreach (KeyValuePair<int, TableHeader.TableHeader_Store> current in enumerable)
		{
			if (!CommonDefines.IsEmptyString(current.Value.ProductID))
			{
				list.Add(current.Value);
			}
		}
		return list;
	}

	/// <summary>
	/// Prefers the formatted price from InAppManager; when that is null or empty it formats
	/// IAPforGoogle with a dollar sign and two decimals, e.g. 4.5 becomes "$4.50". A null row gives
	/// "-".
	/// </summary>
	public static string GetIAPValue(TableHeader.TableHeader_Store store_data)
	{
		if (store_data == null)
		{
			return "-";
		}
		string storeProductFormatedPrice = InAppManager.Instance.GetStoreProductFormatedPrice(store_data.ProductID);
		if (string.IsNullOrEmpty(storeProductFormatedPrice))
		{
			float iAPforGoogle = store_data.IAPforGoogle;
			return string.Format("${0:0.00}", iAPforGoogle);
		}
		return storeProductFormatedPrice;
	}

	/// <summary>
	/// Returns the cached list built in LoadDataFromTables, not a copy, or null when no displayed
	/// item has this ItemType.
	/// </summary>
	public List<KeyValuePair<TableHeader.TableHeader_Store, TableHeader.TableHeader_ItemBase>> GetStoreItems(TableHeader.Enum_ItemType type)
	{
		if (!this.m_dicStoreData.ContainsKey(type))
		{
			return null;
		}
		return this.m_dicStoreData[type];
	}

	public TableHeader.TableHeader_ItemBase GetItemData(int store_id)
	{
		TableHeader.TableHeader_Store data = TableManager.GetData<TableHeader.TableHeader_Store>(TableManager.TableType.Store, store_id);
		return (data == null) ? null : TableManager.GetData<TableHeader.TableHeader_ItemBase>(TableManager.TableType.ItemBase, data.ItemTableID);
	}

	/// <summary>
	/// Unlike GetData, no table name is passed; TableDataManager resolves the row from T and the
	/// key.
	/// </summary>
	public T GetItemDetailData<T>(int item_base_id) where T : class
	{
		T result = null;
		Singleton<TableHeader.TableDataManager>.Instance.Key2Item<T>(item_base_id, out result);
		return result;
	}

	public T GetItemDetailData<T>(string item_base_id) where T : class
	{
		T result = null;
		Singleton<TableHeader.TableDataManager>.Instance.Key2Item<T>(item_base_id, out result);
		return result;
	}

	/// <summary>
	/// The item's EquipType selects the resource table and its ResourceID keys the row; any other
	/// EquipType yields null.
	/// </summary>
	public T GetItemShapeData<T>(int item_id) where T : class
	{
		TableHeader.TableHeader_ItemBase tableHeader_ItemBase;
		Singleton<TableHeader.TableDataManager>.Instance.Key2Item<TableHeader.TableHeader_ItemBase>(item_id, out tableHeader_ItemBase);
		T result = null;
		switch (tableHeader_ItemBase.EquipType)
		{
		case TableHeader.Enum_EquipType.Bow:
			result = TableManager.GetData<T>(TableManager.TableType.BowResource, tableHeader_ItemBase.ResourceID);
			break;
		case TableHeader.Enum_EquipType.Arrow:
			result = TableManager.GetData<T>(TableManager.TableType.ArrowResource, tableHeader_ItemBase.ResourceID);
			break;
		case TableHeader.Enum_EquipType.Arm:
			result = TableManager.GetData<T>(TableManager.TableType.ArmResource, tableHeader_ItemBase.ResourceID);
			break;
		case TableHeader.Enum_EquipType.Crosshair:
			result = TableManager.GetData<T>(TableManager.TableType.CrosshairResource, tableHeader_ItemBase.ResourceID);
			break;
		}
		return result;
	}

	/// <summary>
	/// DetailInfoAndRewardIDs holds either one ID or a "first~last" range. Example: "101~105"
	/// matches league_id 101 through 105 inclusive, and "7" matches only 7. The first matching row
	/// in enumeration order wins; Max means no row matched. Convert.ToInt32 throws on a non-numeric
	/// part.
	/// </summary>
	public TableHeader.Enum_RankingType GetRankingType(int league_id)
	{
		IEnumerable<KeyValuePair<int, TableHeader.TableHeader_RankingProperty>> enumerable = Singleton<TableHeader.TableDataManager>.Instance.GetEnumerable<int, TableHeader.TableHeader_RankingProperty>();
		if (enumerable != null)
		{
			using (IEnumerator<KeyValuePair<int, TableHeader.TableHeader_RankingProperty>> enumerator = enumerable.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					TableHeader.TableHeader_RankingProperty value = enumerator.Current.Value;
					string[] array = value.DetailInfoAndRewardIDs.Split(new char[]
					{
						'~'
					});
					if (array.Length != 0)
					{
						if (array.Length > 1)
						{
							int num = Convert.ToInt32(array[0]);
							int num2 = Convert.ToInt32(array[array.Length - 1]);
							if (num <= league_id && num2 >= league_id)
							{
								return value.RankingType;
							}
						}
						else if (Convert.ToInt32(array[0]) == league_id)
						{
							return value.RankingType;
						}
					}
				}
			}
		}
		return TableHeader.Enum_RankingType.Max;
	}

	/// <summary>
	/// Picks the row with the lowest Priority. List.Sort is not stable, so rows that share that
	/// priority may come back in any order.
	/// </summary>
	public TableHeader.TableHeader_Hotdeal GetHotdealData(int[] purchased_ids)
	{
		IEnumerable<KeyValuePair<int, TableHeader.TableHeader_Hotdeal>> enumerable = Singleton<TableHeader.TableDataManager>.Instance.GetEnumerable<int, TableHeader.TableHeader_Hotdeal>();
		if (enumerable == null)
		{
			return null;
		}
		List<TableHeader.TableHeader_Hotdeal> list = new List<TableHeader.TableHeader_Hotdeal>();
		using (IEnumerator<KeyValuePair<int, TableHeader.TableHeader_Hotdeal>> enumerator = enumerable.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				list.Add(enumerator.Current.Value);
			}
		}
		if (list.Count == 0)
		{
			return null;
		}
		list.Sort((TableHeader.TableHeader_Hotdeal left, TableHeader.TableHeader_Hotdeal right) => left.Priority.CompareTo(right.Priority));
		return list[0];
	}

	/// <summary>
	/// With a positive item_id, the icon name comes from the item's ItemType and EquipType; if that
	/// is empty, the item's effects are tried in order and the first non-empty effect icon is used.
	/// A missing ItemBase row gives an empty string. With item_id 0 or below, only the passed type
	/// is used, with EquipType none.
	/// </summary>
	public static string GetItemSprIcon(TableHeader.Enum_ItemType type, int item_id, bool is_big = true)
	{
		if (item_id > 0)
		{
			TableHeader.TableHeader_ItemBase tableHeader_ItemBase = TableManager.GetData<TableHeader.TableHeader_ItemBase>(TableManager.TableType.ItemBase, item_id);
			if (tableHeader_ItemBase == null)
			{
				return string.Empty;
			}
			string text;
			if (is_big)
			{
				text = CommonDefines.GetDefaultItemIconName(tableHeader_ItemBase.ItemType, tableHeader_ItemBase.EquipType);
			}
			else
			{
				text = CommonDefines.GetDefaultItemSmallIconName(tableHeader_ItemBase.ItemType, tableHeader_ItemBase.EquipType);
			}
			if (string.IsNullOrEmpty(text))
			{
				List<TableHeader.TableHeader_ItemEffect> list = new List<TableHeader.TableHeader_ItemEffect>();
				NetworkCommon.StaticUtil.StringToItemEffect(tableHeader_ItemBase.EffectID, list);
				for (int i = 0; i < list.Count; i++)
				{
					if (is_big)
					{
						text = CommonDefines.GetDefaultItemIconName(list[i].EffectType);
					}
					else
					{
						text = CommonDefines.GetDefaultItemSmallIconName(list[i].EffectType);
					}
					if (!string.IsNullOrEmpty(text))
					{
						break;
					}
				}
			}
			return text;
		}
		if (is_big)
		{
			return CommonDefines.GetDefaultItemIconName(type, TableHeader.Enum_EquipType.none);
		}
		return CommonDefines.GetDefaultItemSmallIconName(type, TableHeader.Enum_EquipType.none);
	}

	/// <summary>
	/// Returns the ProfileURL of the first DummyAIData row whose Name matches exactly, or an empty
	/// string.
	/// </summary>
	public string GetAIProfileImgName(string name)
	{
		IEnumerable<KeyValuePair<int, TableHeader.TableHeader_DummyAIData>> enumerable = Singleton<TableHeader.TableDataManager>.Instance.GetEnumerable<int, TableHeader.TableHeader_DummyAIData>();
		if (enumerable != null)
		{
			using (IEnumerator<KeyValuePair<int, TableHeader.TableHeader_DummyAIData>> enumerator = enumerable.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					TableHeader.TableHeader_DummyAIData value = enumerator.Current.Value;
					if (value.Name == name)
					{
						return value.ProfileURL;
					}
				}
			}
		}
		return string.Empty;
	}

	public static int GetEntyFee(TableHeader.TableHeader_PvPStageInfo _targetData)
	{
		return (_targetData == null) ? 0 : _targetData.EntryFee;
	}

	/// <summary>
	/// Twice the sum of the entry and rent fees, e.g. EntryFee 100 and RentFee 20 give 240; a null
	/// stage gives 0.
	/// </summary>
	public static int GetRewardChip(TableHeader.TableHeader_PvPStageInfo _targetData)
	{
		return (_targetData == null) ? 0 : ((_targetData.EntryFee + _targetData.RentFee) * 2);
	}

	public static int GetRentFee(TableHeader.TableHeader_PvPStageInfo _targetData)
	{
		return (_targetData == null) ? 0 : _targetData.RentFee;
	}

	public static int GetDataID(TableHeader.TableHeader_PvPStageInfo _targetData)
	{
		return (_targetData == null) ? 0 : _targetData.ID;
	}
}
