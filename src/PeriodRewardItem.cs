using System;

/// <summary>
/// One periodic reward (reward-center row) and when it was last collected, as the server sends it
/// in Pack_PeriodRewardItem.
/// </summary>
public class PeriodRewardItem
{
	protected int _tableID;
	protected DateTime _lastUpdatedTime;

	public PeriodRewardItem() { }

	public int TableID { get { return _tableID; } }
	public DateTime LastUpdatedTime { get { return _lastUpdatedTime; } }

	public void SetLastUpdatedTime(DateTime time)
	{
		_lastUpdatedTime = time;
	}
}
