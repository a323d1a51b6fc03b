/*
 * Holds client-wide session state as a singleton: a gift pack created on first use, a server clock
 * offset, UI flags and temporary values passed between screens, and helpers that read game tables
 * against the local player's level. Saga progress is kept in PlayerPrefs as JSON encrypted with
 * the class key and written as comma-separated byte numbers. Unlock tracking needs
 * SetUnlockItemList to snapshot items still above the player's level before GetUnlockItemList
 * reports which of them the player has since reached. ShowPopupRate only acts after
 * SetPopupRate(true) and clears that flag on each call.
 */
using System;
using I2.Loc;
using UnityEngine;
using TableHeader;
using NetworkCommon;
using System.Collections.Generic;

public class GlobalData : Singleton<GlobalData>
{
	#region Common

	public GlobalData()
	{
		
	}

	/// <summary>
	/// Created on first read, so callers never get null; after Clear the next read starts a new
	/// empty pack.
	/// </summary>
	public NetworkCommon.Pack_Gift GiftData
	{
		get 
		{
			if (m_GiftData == null)
			{
				m_GiftData = new Pack_Gift();
			}

			return m_GiftData;
		}
	}

	public void Clear()
	{
        if (m_GiftData != null)
        {
            // The list is emptied before the reference is dropped, so any code still holding the
            // old pack sees it empty too.
            m_GiftData.list.Clear();
            m_GiftData = null;
        }
	}

	public void RemoveGift(long id)
	{
		// Removes every entry with that id, not just the first; reading GiftData here creates an
		// empty pack if none exists.
		GiftData.list.RemoveAll(r => r.id == id);
	}

	public void SetTimeDiff(DateTime utc)
	{
		// Stores server minus client ticks. Example: server 10:00:05 UTC while the device reads
		// 10:00:00 gives 50,000,000 ticks, which is 5 s.
		m_timeDiff = utc.Ticks - DateTime.UtcNow.Ticks;
	}

	public DateTime GetServerTime()
	{
		// Applies the offset to the current device clock; before SetTimeDiff the offset is 0, so
		// this returns plain device UTC.
		return new DateTime(DateTime.UtcNow.Ticks + m_timeDiff);
	}

	public bool IsAvailableRankInThisVersion 
	{
		set;
		get;
	}
	#endregion
	#region UI Data

	public DateTime session_start = DateTime.UtcNow;
	/// <summary>
	/// Read once when the singleton is built, so UserManager must already have a local user with
	/// player data at that point.
	/// </summary>
	public int pre_level = Singleton<UserManager>.Instance.LocalUser.playerData.Level;
	public bool isFpsCtrl = false;
	public int selected_pvp_id = 0;

	public bool is_login_facebook = false;

	public bool action_pullbow = true;

	//Temporary	Data
	public int reward_chip = 0;
	public int entry_fee = 0;
	public int rent_fee = 0;
	public int selected_stage_index = 0;
	public CommonDefines.GameMode game_mode = CommonDefines.GameMode.idle;

	public TableHeader.TableHeader_Store purchase_store_data = new TableHeader.TableHeader_Store();

	public TableHeader.Enum_SingleRewardType prev_single_reward_data;
	public bool receive_singleResult_packet = false;

	public bool show_popup_challenge_reset = false;

	private Pack_Gift m_GiftData;
	#endregion
	#region Challenge Mode Data
	private long m_timeDiff = 0; // 서버와 클라이언트의 Utc time diff

	public bool challenge_clear = false;
	public bool request_stamina = false;

	public bool challenge_move_event = false;

	public ScoreUpdateData pre_score;

	public bool show_intro_camera;

	public int IsChallengeABTest; // 0 : 미적용, 1 : A판, 2 : B판

	public bool show_free_roulette = false;
	#endregion
	#region Custom Data

	private byte[] key = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 };
	//0.Json 파일 1.Encrypt 2.String 

	public long saga_start_tick = 0;
	public int saga_score = 0;
	private bool m_saga_first_clear = false;
    private bool m_show_popup_rate = false;
    #endregion

	private List<TableHeader_ItemBase> _list_unlock_item = new List<TableHeader_ItemBase>();

	public JSONSaga GetSagaDataInLocal()
	{
		var serial = PlayerPrefs.GetString("SagaData");

		// A missing key reads as an empty string, so no saved data returns null.
		if (String.IsNullOrEmpty(serial))
			return null;

		JSONSaga saga = null;

		// Two stored formats are accepted: plain JSON, detected by a brace, and the encrypted form
		// written by SaveSagaDataInLocal, a comma-separated list of decimal byte values.
		if (serial.Contains("{"))
		{
			saga = JsonUtility.FromJson<JSONSaga>(serial);
		}
		else
		{
			string[] str_byte = serial.Split(',');
			byte[] en_byte = new byte[str_byte.Length];
			for (int i = 0, i_max = str_byte.Length; i < i_max; i++)
			{
				// Byte.Parse throws on any token that is not a number from 0 to 255, so a damaged
				// value is not skipped.
				en_byte[i] = Byte.Parse(str_byte[i]);
			}
			var decrptData = Utility.DecryptTextFromMemory(en_byte, key);
			saga = JsonUtility.FromJson<JSONSaga>(decrptData);
		}

		return saga;
	}

	public void SaveSagaDataInLocal(JSONSaga data)
	{
		var js = JsonUtility.ToJson(data);
		var en_byte = Utility.EncryptTextToMemory(js, key);

		var serial = string.Empty;
		// Joins the bytes as decimal text, e.g. bytes 12, 200, 7 become "12,200,7", the format the
		// else branch of GetSagaDataInLocal splits back.
		for(int i = 0, i_max = en_byte.Length; i < i_max; i++)
		{
			if(i > 0)
			{
				serial += ",";
			}
			serial += en_byte[i];
		}

		PlayerPrefs.SetString("SagaData", serial);
	}

	public void SetSagaFirstClear(int clear_value)
	{
		// Any positive value counts as cleared; zero and negatives reset the flag.
		if (clear_value > 0)
		{
			m_saga_first_clear = true;
		}
		else
		{
			m_saga_first_clear = false;
		}
	}

	public bool GetSagaFirstClear()
	{
		return m_saga_first_clear;
	}

	public string GetEndinTime(TimeSpan ts)
	{
		string ret = string.Empty;

		// Shows the two largest units only. Example: 1 day 3 h 20 min gives "1d 3h"; 2 h 5 min
		// gives "2h 5min"; 45 s gives "0min 45s". Zero or negative spans fall through to the
		// localized season message.
		if (0 < ts.Days)
		{
			ret = string.Format("{0}d {1}h", ts.Days, ts.Hours);
		}
		else if(0 < ts.Hours)
		{
			ret = string.Format("{0}h {1}min", ts.Hours, ts.Minutes);
		}
		else if(0 < ts.TotalSeconds)
		{
			ret = string.Format("{0}min {1}s", ts.Minutes, ts.Seconds);
		}
		else
		{
			ret = LocalizationManager.GetTermTranslation("PrepareNewRankingSeason");
		}

		return ret;
	}

	public string GetChallengeRecordTime(TimeSpan ts)
	{
		string ret = string.Empty;
		// Shows every unit from the largest non-zero one down. Example: 1 h 0 min 9 s gives "1h
		// 0min 9s"; a span above zero but under one second gives "0s".
		if(ts.Days > 0)
		{
			ret = string.Format("{0}d {1}h {2}min {3}s", ts.Days, ts.Hours, ts.Minutes, ts.Seconds);
		}
		else if (ts.Hours > 0) 
		{
			ret = string.Format("{0}h {1}min {2}s", ts.Hours, ts.Minutes, ts.Seconds);
		}
		else if(ts.Minutes > 0)
		{
			ret = string.Format("{0}min {1}s", ts.Minutes, ts.Seconds);
		}
		else if (ts.TotalSeconds > 0) 
		{
			ret = string.Format("{0}s", ts.Seconds);
		}
		else 
		{
			ret = LocalizationManager.GetTermTranslation("PrepareNewRankingSeason");
		}
		return ret;
	}

    public string GetRewardCenterTime(TimeSpan ts)
    {
        string ret = string.Empty;
        // TotalHours folds days into hours, so 1 day 2 h 3 min 4 s gives "26:03:04".
        ret = string.Format("{0,2:D2}:{1,2:D2}:{2,2:D2}", (int)ts.TotalHours, ts.Minutes, ts.Seconds);
        return ret;
    }

	public bool EnableMode(CommonDefines.PlayRules rule)
	{
		// Checks every unlock row for the converted mode and returns false if any requires a level
		// above the player's; a missing table or no matching row leaves the mode enabled.
		var enumeralbe = TableDataManager.Instance.GetEnumerable<int, TableHeader.TableHeader_ModeUnlockLevel>();
		if (enumeralbe != null)
		{
			using (var _enum = enumeralbe.GetEnumerator())
			{
				while (_enum.MoveNext())
				{
					var data = _enum.Current.Value;
					if (data.GameMode == ConvertType(rule))
					{
						if (data.LV > Singleton<UserManager>.Instance.LocalUser.playerData.Level)
						{
							return false;
						}
					}
				}
			}
		}
		return true;
	}

	public int ModeUnlockLevel(CommonDefines.PlayRules rule)
	{
		// Returns the level of the first matching row in enumeration order, or 0 when none matches
		// or the table is missing.
		var enumeralbe = TableDataManager.Instance.GetEnumerable<int, TableHeader.TableHeader_ModeUnlockLevel>();
		if (enumeralbe != null)
		{
			using (var _enum = enumeralbe.GetEnumerator())
			{
				while (_enum.MoveNext())
				{
					var data = _enum.Current.Value;
					if (data.GameMode == ConvertType(rule))
					{
						return data.LV;
					}
				}
			}
		}
		return 0;
	}

	public Enum_GameMode_Type ConvertType(CommonDefines.PlayRules rule)
	{
		if (rule == CommonDefines.PlayRules.ShootingRace)
		{
			return Enum_GameMode_Type.Rush;
		}
		else if (rule == CommonDefines.PlayRules.Stage)
		{
			return Enum_GameMode_Type.Timeattack;
		}
		// Every other rule maps to Max, so the lookups above then match only rows whose mode is
		// Max.
		return Enum_GameMode_Type.Max;
	}

	public void SetPopupRate(bool is_win)
	{
		m_show_popup_rate = is_win;
	}

	private bool GetPopupRate()
	{
		return m_show_popup_rate;
	}
	public void ShowPopupRate()
	{
		// The flag is consumed here, so each SetPopupRate(true) allows at most one display
		// attempt, even when a later check returns early.
		if (!GetPopupRate())
			return;
		else
			SetPopupRate(false);

		//이미 선택됨
		var RateClose = PlayerPrefs.GetString("RateClose");
		// Any non-empty RateClose value stops the popup from then on.
		if (!string.IsNullOrEmpty(RateClose))
			return;

		var today = PlayerPrefs.GetInt("RateLater");
		var now = DateTime.UtcNow.DayOfYear;
		// RateLater holds a day-of-year number; on that same day the open count is capped by the
		// RatePopUpOpenCnt config, otherwise the count restarts at 0.
		if (today == now)
		{
			var popupOpenCnt = TableManager.GetData<TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "RatePopUpOpenCnt");
			var playerOpenCnt = PlayerPrefs.GetInt("RateOpenCnt");

			// Config values are read with int.Parse, which throws if Value1 is not an integer.
			if (playerOpenCnt >= int.Parse(popupOpenCnt.Value1))
				return;
		}
		else
		{
			PlayerPrefs.SetInt("RateOpenCnt", 0);
		}

		var ver = PlayerPrefs.GetString("RateVer");
		if (string.IsNullOrEmpty(ver))
			ver = "0.0.0";

		// A stored version that differs from the running build restarts the per-version count, so
		// each new build gets a fresh allowance.
		if (string.Compare(ver, VersionValues.BuildVersion) != 0)
		{
			PlayerPrefs.SetInt("RateVerCnt", 0);
		}

		var playerVerVnt = PlayerPrefs.GetInt("RateVerCnt");
		var popupVerCnt = TableManager.GetData<TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "RatePopUpLaterCnt");

		if (playerVerVnt >= int.Parse(popupVerCnt.Value1))
			return;


		//레벨 체크
		var popupLv = TableManager.GetData<TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "RatePopUpLevel");
		if (Singleton<UserManager>.Instance.LocalUser.playerData.Level < int.Parse(popupLv.Value1)) 
		{
			return;
		}

		var popupWinCnt = TableManager.GetData<TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "RatePopUpWinCnt");
		var playerWinCnt = PlayerPrefs.GetInt("RateWinCnt");
		// Shows only on exact multiples of the configured win count. Example: RatePopUpWinCnt 3
		// with 6 recorded wins passes and 7 does not; 0 wins also passes since 0 % 3 is 0.
		if (playerWinCnt % int.Parse(popupWinCnt.Value1) != 0)
		{
			return;
		}

		var panel = Singleton<PopupUI>.Instance.GetPanel<PanelPopupRate>("PanelPopupRate");

		UIPopupPanelManager.PlayPopup(panel);
	}

	public List<TableHeader_ItemBase> GetUnlockItemList()
	{
		var result = new List<TableHeader_ItemBase>();
		for (int i = 0, i_max = _list_unlock_item.Count; i < i_max; i++)
		{
			// Keeps snapshot items whose level the player now meets. Example: a snapshot taken at
			// level 5 holds an item needing level 7; at level 8 it is kept, at level 6 it is not.
			if (_list_unlock_item[i].RequiredLevel <= Singleton<UserManager>.Instance.LocalUser.playerData.Level)
			{
				result.Add(_list_unlock_item[i]);
			}
		}


		var list = new System.Collections.Generic.List<TableHeader_Store>();
		var enumeralbe = TableDataManager.Instance.GetEnumerable<int, TableHeader.TableHeader_Store>();
		if (enumeralbe != null)
		{
			using (var _enum = enumeralbe.GetEnumerator())
			{
				while (_enum.MoveNext())
				{
					// Collects the store rows that sell one of those items; an item sold by
					// several rows is returned once per row.
					if (result.Find(p => p.ID == _enum.Current.Value.ItemTableID) != null)
					{
						list.Add(_enum.Current.Value);
					}
				}
			}
		}

		// Only the last sort sets the primary order, ascending by IAPforGoogle.
		list.Sort((left, right) => left.DisplayOption.CompareTo(right.DisplayOption));
		list.Sort((left, right) => left.Chip.CompareTo(right.Chip));
		list.Sort((left, right) => left.Cash.CompareTo(right.Cash));
		list.Sort((left, right) => left.IAPforGoogle.CompareTo(right.IAPforGoogle));



		var result2 = new List<TableHeader_ItemBase>();

		for (int i = 0, i_max = list.Count; i < i_max; i++)
		{
			// Each store row is mapped back to its item row, so the result follows the store sort
			// rather than the snapshot order.
			var item = TableManager.GetData<TableHeader_ItemBase>(TableManager.TableType.ItemBase, list[i].ItemTableID);
			result2.Add(item);
		}

		return result2;
	}
	public void SetUnlockItemList()
	{
		// Rebuilds the snapshot from scratch with items still locked at the current level; call it
		// before the level rises so GetUnlockItemList has something to compare against.
		_list_unlock_item.Clear();
		var enumeralbe = TableDataManager.Instance.GetEnumerable<int, TableHeader_ItemBase>();
		if (enumeralbe != null)
		{
			using (var _enum = enumeralbe.GetEnumerator())
			{
				while (_enum.MoveNext())
				{
					if(_enum.Current.Value.RequiredLevel > Singleton<UserManager>.Instance.LocalUser.playerData.Level)
					{
					    _list_unlock_item.Add(_enum.Current.Value);
					}
				}
			}
		}
	}

	public List<TableHeader_ItemBase> GetUnlockItem()
	{
		var result = new List<TableHeader_ItemBase>();
        var enumeralbe = TableDataManager.Instance.GetEnumerable<int, TableHeader_ItemBase>();
		if (enumeralbe != null)
		{
			using (var _enum = enumeralbe.GetEnumerator())
			{
				while (_enum.MoveNext())
				{
					// Exact match only: the items whose required level equals the current level,
					// i.e. those unlocked by reaching it.
					if(_enum.Current.Value.RequiredLevel == Singleton<UserManager>.Instance.LocalUser.playerData.Level)
					{
					    result.Add(_enum.Current.Value);
					}
				}
			}
		}

		return result;
	}
	public void PanelPopupPurchaseComplete(PanelPopupMailBox.RewardData[] rewards = null)
	{
		// Without rewards a plain OK message is shown; with rewards the item panel lists them
		// under a purchase-complete title.
		if (rewards == null) 
		{
			var popup = Singleton<PopupUI>.Instance.GetPanel<PanelPopupMessage>("PanelPopupMessage");
			popup.SetData(CommonDefines.MessageType.OK, LocalizationManager.GetTermTranslation("MessageBox_Completed"), (Callback)null);
			UIPopupPanelManager.PlayPopup(popup);
		} 
		else 
		{
			var popup = Singleton<PopupUI>.Instance.GetPanel<PanelPopupGetItem>("PanelPopupItem");
			popup.SetData(rewards);
			popup.SetTitle(LocalizationManager.GetTermTranslation("MessageBox_PurchaseComplete"));
			UIPopupPanelManager.PlayPopup(popup);
		}
	}
	public void SetPurchaseStoreData(TableHeader.TableHeader_Store _store_data)
	{
		purchase_store_data = _store_data;
	}
	public TableHeader.TableHeader_Store GetPurchaseStoreData()
    {
        // Never returns null; a null field yields a new empty row that is not stored back.
        return purchase_store_data == null ? new TableHeader.TableHeader_Store() : purchase_store_data;
	}
}
