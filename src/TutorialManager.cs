/*
 * Decides whether each tutorial should run from the local player's level, chip balance, equipped
 * items and LocalData completion flags, and records completion through CompleteTutorial.
 * IsNeedPlayTutorial first gates on IsTutoLevel, then reads the flag that CompleteTutorial writes.
 * The Equipment branch can also mark itself complete while it is being checked. Thresholds come
 * from CommonConfig rows parsed from Value1, with hardcoded fallbacks used only when a row is
 * missing.
 */
using System.Collections.Generic;
using System.Globalization;
using TableHeader;

public class TutorialManager : Singleton<TutorialManager>
{
	public enum Type
	{
		None,
		Init,
		Equipment,
		IngameEquip,
		IngameConsumableItem1,
		IngameConsumableItem2
	};
	/// <summary>
	/// Only Clear resets this flag; nothing else in this class reads or writes it.
	/// </summary>
	public bool IsSkipNetWarning { get; set; }

	/// <summary>
	/// Resets only the net-warning flag; the tutorial completion flags in LocalData are left as
	/// they are.
	/// </summary>
	public void Clear()
	{
		IsSkipNetWarning = false;
	}

	/// <summary>
	/// Init is reported purely by level (below 2), without checking its completion flag. Equipment
	/// is true only while the "TutorialEquipment" popup panel exists and is in. Every other type
	/// returns false.
	/// </summary>
	public bool IsInTutorial(Type type)
	{
		bool bRet = false;
		switch (type)
		{
		case Type.Init: bRet = IsTutoLevel(type); break;
		case Type.Equipment:
			{
				PanelPopupEquipTutorial pnlEquipTuto = Singleton<PopupUI>.Instance.GetPanel<PanelPopupEquipTutorial>("TutorialEquipment");
				bRet = pnlEquipTuto != null && pnlEquipTuto.IsIn;
			}
			break;
		}
		return bRet;
	}

	public bool IsNeedPlayTutorial(Type type)
	{
		bool bRet = false;

		switch (type)
		{
		case Type.Init:
			{
				// 튜토리얼 수행 가능 조건 확인
				if (!IsTutoLevel(type)) break;

				// 튜토리얼 완료 여부 확인
				if (Singleton <LocalData>.Instance.LoadBool(LocalData.DataType.TutorialComplete) == false)
				{
					bRet = true;
				}
			}
			break;

		case Type.Equipment:
			{
				// 구입 완료 했으면 바로 종료
				if (Singleton <LocalData>.Instance.LoadBool(LocalData.DataType.TutorialEquipComplete)) break;

				// 주어진 레벨 체크
				if (IsTutoLevel(type))
				{
					// 최소 필요 칩 체크
					int nMinChip = GetEquipTutorialMinChip();
					UserData userData = Singleton <UserManager>.Instance.LocalUser;
					// Too few chips ends the check with false, but the tutorial is not marked
					// complete, so it can trigger later.
					if (userData.playerData.Chip < nMinChip) break;

					// 대상 아이템 미구입했는지 체크
					List <GameItem> listEquipItems = userData.Items.FindAll(r=> TableManager.GetData <TableHeader_ItemBase>(TableManager.TableType.ItemBase, r.TableID).EquipClass != Enum_EquipClass.none);
					// Already owning the target equipment counts as finishing this tutorial, so
					// the flag is saved and it never triggers again.
					if (listEquipItems.Exists(r=> r.TableID == GetEquipTutorialTargetID())) 
					{
						CompleteTutorial(type);
						break;
					}

					// 구매 가능한 아이템 체크
					IEnumerable<KeyValuePair<int, TableHeader_AccountCreateReward>> dicCreateReward = Singleton <TableDataManager>.Instance.GetEnumerable <int, TableHeader_AccountCreateReward>();
					if (dicCreateReward != null)
					{
						List <int> listRewards = new List<int>();

						// 주어지는 아이템 ID 확인
						IEnumerator <KeyValuePair<int, TableHeader_AccountCreateReward>> iter = dicCreateReward.GetEnumerator();
						// Only the first row of the account-creation reward table is read, and
						// zero IDs are skipped, so the list holds at most four IDs.
						if (iter.MoveNext())
						{
							TableHeader_AccountCreateReward data = iter.Current.Value;
							if (data.BowItemID != 0) listRewards.Add(data.BowItemID);
							if (data.ArrowItemID != 0) listRewards.Add(data.ArrowItemID);
							if (data.ArmItemID != 0) listRewards.Add(data.ArmItemID);
							if (data.CrosshairItemID != 0) listRewards.Add(data.CrosshairItemID);
						}

						// 구성이 동일한지 체크
						if (listRewards.Count == listEquipItems.Count)
						{
							// Both lists are sorted ascending so they can be compared position by
							// position. For example, rewards {301, 101, 201} and owned equipment
							// {201, 301, 101} both become 101, 201, 301 and match.
							listRewards.Sort((int left, int right)=> left.CompareTo(right));
							listEquipItems.Sort((GameItem left, GameItem right)=> left.TableID.CompareTo(right.TableID));
							
							bool bSameEquip = true;
							for (int i = 0, max = listEquipItems.Count; i < max; ++i)
							{
								if (listRewards[i] != listEquipItems[i].TableID) 
								{
									bSameEquip = false;
									break;
								}
							}

							// True only when the player still owns exactly the starting equipment
							// set and nothing else equippable.
							bRet = bSameEquip;
						}
						else if (listRewards.Count < listEquipItems.Count)
						{
							// Owning more equippable items than the starting set counts as
							// completion. Owning fewer leaves the result false without saving
							// anything.
							CompleteTutorial(type);
						}
					}
				}
			}
			break;

		case Type.IngameEquip:
			{
				// 주어진 레벨 체크
				if (IsTutoLevel(type) == false) break;

				bRet = Singleton <LocalData>.Instance.LoadBool(LocalData.DataType.tutorial_ingame_Equip) == false;
			}
			break;

		case Type.IngameConsumableItem1:
			{
				// 주어진 레벨 체크
				if (IsTutoLevel(type) == false) break;

				bRet = Singleton <LocalData>.Instance.LoadBool(LocalData.DataType.tutorial_ingame_Item1) == false;
			}
			break;

		case Type.IngameConsumableItem2:
			{
				// 주어진 레벨 체크
				if (IsTutoLevel(type) == false) break;

				bRet = Singleton <LocalData>.Instance.LoadBool(LocalData.DataType.tutorial_ingame_Item2) == false;
			}
			break;
		}
		return bRet;
	}
	
	/// <summary>
	/// A level of -1 means "use the local user's current level". Init qualifies only below level 2,
	/// that is level 0 or 1. The Equipment and all in-game types share the EquipTutoMinLevel
	/// threshold, which falls back to 3.
	/// </summary>
	private bool IsTutoLevel(Type type, int level = -1)
	{
		int nLevel = level == -1 ? Singleton <UserManager>.Instance.LocalUser.playerData.Level : level;
		bool bRet = false;

		switch (type)
		{
		case Type.Init: bRet = nLevel < 2; break;
		case Type.Equipment:
			{
				int nLevelRequired = GetEquipTutorialLevel();
				bRet = nLevel >= nLevelRequired;
			}
			break;

		case Type.IngameEquip:
		case Type.IngameConsumableItem1:
		case Type.IngameConsumableItem2:
			{
				int nLevelRequired = GetEquipTutorialLevel();
				bRet = nLevel >= nLevelRequired;
			}
			break;
		}

		return bRet;
	}

	public bool IsInitTutorialLevel(int level)
	{
		return IsTutoLevel(TutorialManager.Type.Init, level);
	}

	public bool IsInitTutorialStage(int id)
	{
		return IsValidArgment(Type.Init, id);
	}

	/// <summary>
	/// Only a positive value counts as applied; zero and negative values do not.
	/// </summary>
	public bool IsApply(int value)
	{
		return value > 0 ? true : false;
	}

	/// <summary>
	/// Only Init is handled: the value must equal the configured TutorialPvPID, which falls back to
	/// 2. Every other type returns false.
	/// </summary>
	private bool IsValidArgment(Type type, int value)
	{
		bool bRet = false;
		switch (type)
		{
		case Type.Init:
			bRet = GetTutorialPvPID() == value;
			break;
		}
		return bRet;
	}
	
	/// <summary>
	/// Sets the LocalData flag that IsNeedPlayTutorial checks for the same type. Passing None does
	/// nothing.
	/// </summary>
	public void CompleteTutorial(Type type)
	{
		switch (type)
		{
		case Type.Init: Singleton <LocalData>.Instance.SaveBool(LocalData.DataType.TutorialComplete, true); break;
		case Type.Equipment: Singleton <LocalData>.Instance.SaveBool(LocalData.DataType.TutorialEquipComplete, true); break;
		case Type.IngameEquip: Singleton <LocalData>.Instance.SaveBool(LocalData.DataType.tutorial_ingame_Equip, true); break;
		case Type.IngameConsumableItem1: Singleton <LocalData>.Instance.SaveBool(LocalData.DataType.tutorial_ingame_Item1, true); break;
		case Type.IngameConsumableItem2: Singleton <LocalData>.Instance.SaveBool(LocalData.DataType.tutorial_ingame_Item2, true); break;
		}
	}

#region CommonConfig Contents
	/// <summary>
	/// The fallback covers only a missing row. A row whose Value1 is not an integer makes int.Parse
	/// throw a FormatException.
	/// </summary>
	public int GetTutorialFieldID()
	{
		TableHeader_CommonConfig data = TableManager.GetData <TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "TutorialFieldID");
		return data != null ? int.Parse(data.Value1) : 0;
	}

	public int GetTutorialPvPID()
	{
		TableHeader_CommonConfig data = TableManager.GetData <TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "TutorialPvPID");
		return data != null ? int.Parse(data.Value1) : 2;
	}

	public float GetTutorialWindPower()
	{
		TableHeader_CommonConfig data = TableManager.GetData <TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "TutorialWindPower");
		// The invariant culture makes a value such as "1.5" parse the same way whatever the device
		// locale is.
		return data != null ? float.Parse(data.Value1, CultureInfo.InvariantCulture) : 10f;
	}
	public float GetTutorialWindPower2()
	{
		TableHeader_CommonConfig data = TableManager.GetData <TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "TutorialWindPower2");
		return data != null ? float.Parse(data.Value1, CultureInfo.InvariantCulture) : 10f;
	}

	public int GetEquipTutorialTargetID()
	{
		TableHeader_CommonConfig data = TableManager.GetData <TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "EquipTutoBuyEquipID");
		return data != null ? int.Parse(data.Value1) : 2;
	}

	private int GetEquipTutorialMinChip()
	{
		TableHeader_CommonConfig data = TableManager.GetData <TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "EquipTutoMinChips");
		return data != null ? int.Parse(data.Value1) : 50000;
	}

	private int GetEquipTutorialLevel()
	{
		TableHeader_CommonConfig data = TableManager.GetData <TableHeader_CommonConfig>(TableManager.TableType.CommonConfig, "EquipTutoMinLevel");
		return data != null ? int.Parse(data.Value1) : 3;
	}

	/// <summary>
	/// Returns an empty string when the target item has no ItemBase row.
	/// </summary>
	public string GetEquipTutorialItemName()
	{
		int targetId = GetEquipTutorialTargetID();
		TableHeader_ItemBase itemBase = TableManager.GetData <TableHeader_ItemBase>(TableManager.TableType.ItemBase, targetId);
		return itemBase != null ? itemBase.ItemDisplayName : string.Empty;
	}
#endregion
}
