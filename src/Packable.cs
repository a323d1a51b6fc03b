/*
 * Network records for play history, each a Packable whose fields carry layer attributes and are
 * exposed through read-only properties, with stored type bytes cast to table enums. SingleHistory
 * keeps one reward byte per challenge stage, where a value above zero marks the stage cleared, and
 * derives clear state and the current stage from that list.
 */
using NetworkCommon;
using System;

public class PlayHistory : Packable
{
	[IsDefaultLayer]
	protected Int64 _id;
	[IsSimpleLayer]
	protected byte _type;
	[IsSimpleLayer]
	protected int _firstCount;
	[IsSimpleLayer]
	protected int _secondCount;

	public PlayHistory() {}

	public Int64 ID { get { return _id; } }

	public TableHeader.Enum_PlayHistoryType Type { get { return (TableHeader.Enum_PlayHistoryType)_type; } }
	public int FirstCount { get { return _firstCount; } }
	public int SecondCount { get { return _secondCount; } }
}

public class SingleHistory : Packable
{
	[IsDefaultLayer]
	protected Int64 _id;
	[IsSimpleLayer]
	protected byte _type;
	[IsSimpleLayer]
	protected int _periodKey;
	/// <summary>
	/// Index 0 is stage 1; a zero entry means the stage is not cleared.
	/// </summary>
	[NetworkCommon.IsDetailLayer]
	protected System.Collections.Generic.List<byte> _rewardList = new System.Collections.Generic.List<byte>();

	public SingleHistory() { }

	public Int64 ID { get { return _id; } }
	public TableHeader.Enum_SinglePlayType Type { get { return (TableHeader.Enum_SinglePlayType)_type; } }
	public int PeriodKey { get { return _periodKey; } }
	public System.Collections.Generic.IEnumerable<byte> RewardEnumerable
	{
		get { return _rewardList; }
	}

	public TableHeader.Enum_SingleRewardType AchievementByIndex(int index)
	{
		// Null, empty or out-of-range lookups all return None instead of throwing.
		if (_rewardList == null || _rewardList.Count <= 0) 
		{
			return TableHeader.Enum_SingleRewardType.None;
		}

		if (index < 0 || index >= _rewardList.Count)
		{
			return TableHeader.Enum_SingleRewardType.None;
		}

		return (TableHeader.Enum_SingleRewardType)_rewardList[index];
	}
	// for challenge
	public int GetTotalStage()
	{
		return _rewardList.Count;
	}
	public bool GetChallengeAllClear()
	{
		// Looks only at the last stage, while GetChallengeNoneClear looks only at the first; both
		// need at least one entry.
		return _rewardList[_rewardList.Count - 1] > 0;
	}
	public bool GetChallengeNoneClear()
	{
		return _rewardList[0] <= 0;
	}
	public bool GetChallengeClear(int stage)
	{
		// Stages are 1-based: stage 1 reads index 0.
		if (stage < 1 || _rewardList.Count < stage) // out of range
			return false;
		return _rewardList[stage - 1] > 0;
	}
	public int GetChallengeClearRank(int stage)
	{
		return _rewardList[stage - 1];
	}
	public bool GetChallengeCurrentStage(int stage)
	{
		int i = 0;
		// Counts cleared entries wherever they sit. Example: {3, 2, 0, 0} has 2 clears, so only
		// stage 3 returns true.
		for (int j = 0; j < _rewardList.Count;j++ )
		{
			if(_rewardList[j] > 0) i++;
		}

		return stage - 1 == i;
	}

	public int GetChallengeCurrentStage(bool apply_default_stage = true)
	{
		int i = 0;
		for (int j = 0, j_max = _rewardList.Count; j < j_max; j++)
		{
			if (_rewardList[j] > 0) i++;
		}

		// With {3, 2, 0, 0} this returns 3, or 2 without the default; a fully cleared list of 3 is
		// capped at 3, and an empty list gives 0.
		if (apply_default_stage)
		{
			return UnityEngine.Mathf.Min(i + 1, _rewardList.Count);
		}
		else
		{
			return UnityEngine.Mathf.Min(i, _rewardList.Count);
		}
	}
	// for challenge
}
