/*
 * Wraps Unity PlayerPrefs as string storage. Typed Save and Load helpers convert values to and
 * from text under keys built from the DataType name, while the string overloads use raw keys.
 * Typed loads pass the default through as text and parse it back, falling back to the default when
 * parsing fails. SaveRecord and RemoveRecord keep a comma-terminated list of values under one key,
 * which InAppManager uses for purchase keys.
 */
using System;

public class LocalData : Singleton<LocalData>
{
	/// <summary>
	/// Member names become key suffixes, so renaming a member loses the value stored under its old
	/// name.
	/// </summary>
	public enum DataType
	{
		None,
		PlayerID,
		PlayerKey,
		PurchaseKeys,
		SoundVoiceEffects,
		InGameMusic,
		LobbyMusic,
		TutorialComplete,
		TutorialEquipComplete,
		tutorial_ingame_Equip,
		tutorial_ingame_Item1,
		tutorial_ingame_Item2,
		UsingResourceRevision,
		UsingAssetRevision,
		IsLiveUser
	}

	public LocalData()
		: base()
	{
	}

	public void SaveBool(LocalData.DataType type, bool value)
	{
		this.Save(this.TypeToKey(type), value.ToString());
	}

	public void SaveInt(LocalData.DataType type, int value)
	{
		this.Save(this.TypeToKey(type), value.ToString());
	}

	public void SaveInt64(LocalData.DataType type, long value)
	{
		this.Save(this.TypeToKey(type), value.ToString());
	}

	public void SaveFloat(LocalData.DataType type, float value)
	{
		this.Save(this.TypeToKey(type), value.ToString());
	}

	public void SaveString(LocalData.DataType type, string value)
	{
		this.Save(this.TypeToKey(type), value);
	}

	public bool LoadBool(LocalData.DataType type)
	{
		return this.LoadBool(type, false);
	}

	public bool LoadBool(LocalData.DataType type, bool defaultValue)
	{
		string value = this.Load(this.TypeToKey(type), defaultValue.ToString());
		// Convert.ToBoolean throws FormatException for text that is not a boolean, unlike the
		// TryParse fallbacks in the other loaders.
		return Convert.ToBoolean(value);
	}

	public int LoadInt(LocalData.DataType type)
	{
		return this.LoadInt(type, 0);
	}

	public int LoadInt(LocalData.DataType type, int defaultValue)
	{
		string value = this.Load(this.TypeToKey(type), defaultValue.ToString());
		int result;
		if (!int.TryParse(value, out result))
		{
			// Unparsable stored text, such as abc, returns the default instead of throwing.
			return defaultValue;
		}
		return result;
	}

	public long LoadInt64(LocalData.DataType type)
	{
		return this.LoadInt64(type, 0L);
	}

	public long LoadInt64(LocalData.DataType type, long defaultValue)
	{
		string value = this.Load(this.TypeToKey(type), defaultValue.ToString());
		long result;
		if (!long.TryParse(value, out result))
		{
			return defaultValue;
		}
		return result;
	}

	public float LoadFloat(LocalData.DataType type)
	{
		return this.LoadFloat(type, 0f);
	}

	public float LoadFloat(LocalData.DataType type, float defaultValue)
	{
		string value = this.Load(this.TypeToKey(type), defaultValue.ToString());
		float result;
		// Parsing uses the current culture, as float.ToString in SaveFloat does, so the two
		// round-trip only while the culture stays the same.
		if (!float.TryParse(value, out result))
		{
			return defaultValue;
		}
		return result;
	}

	public string LoadString(LocalData.DataType type)
	{
		return this.Load(this.TypeToKey(type), string.Empty);
	}

	public string LoadString(LocalData.DataType type, string defaultValue)
	{
		return this.Load(this.TypeToKey(type), defaultValue);
	}

	public void Save(string key, string value)
	{
		UnityEngine.PlayerPrefs.SetString(key, value);
	}

	private string Load(string key)
	{
		return UnityEngine.PlayerPrefs.GetString(key, string.Empty);
	}

	public string Load(string key, string defaultValue)
	{
		return UnityEngine.PlayerPrefs.GetString(key, defaultValue);
	}

	private string TypeToKey(LocalData.DataType type)
	{
		// For example, PlayerID is stored under LocalData_PlayerID.
		return "LocalData_" + Enum.GetName(typeof(LocalData.DataType), type);
	}

	public void SaveRecord(string record_key, object data)
	{
		string text = UnityEngine.PlayerPrefs.GetString(record_key, string.Empty);
		if (string.IsNullOrEmpty(record_key))
		{
			text = string.Format("{0},", data);
			UnityEngine.PlayerPrefs.SetString(record_key, text);
			return;
		}
		// The leading comma makes the lookup match whole entries. For example, with "12,345,"
		// stored, ",12,345," does not contain ",34,", so 34 is appended even though 345 contains
		// it.
		if (!("," + text).Contains(string.Format(",{0},", data)))
		{
			text += string.Format("{0},", data);
			UnityEngine.PlayerPrefs.SetString(record_key, text);
			return;
		}
	}

	public void RemoveRecord(string record_key, object data)
	{
		string text = UnityEngine.PlayerPrefs.GetString(record_key, string.Empty);
		if (string.IsNullOrEmpty(text))
		{
			return;
		}
		string text2 = string.Format(",{0},", data);
		if (!("," + text).Contains(text2))
		{
			return;
		}
		// For example, "12,34," becomes ",12,34,"; replacing ",12," with a comma gives ",34,", and
		// dropping the first character leaves "34,".
		text = ("," + text).Replace(text2, ",").Substring(1);
		UnityEngine.PlayerPrefs.SetString(record_key, text);
	}

	public void RemoveKey(LocalData.DataType type)
	{
		UnityEngine.PlayerPrefs.DeleteKey(this.TypeToKey(type));
	}

	public void RemoveKey(string key)
	{
		UnityEngine.PlayerPrefs.DeleteKey(key);
	}
}
