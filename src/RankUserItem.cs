/*
 * One player's ranking entry: profile values, earned chips used for ordering, and challenge timing
 * kept as tick counts. The StartTime and EndTime setters drive the timing: setting a start and
 * then an end records the run length in _clearTicks, and setting StartTime to null folds that run
 * into _previousClearTicks when it beats the stored best. GetCallengeClearTicks then reports the
 * best known clear time.
 */
using System;
using System.Threading;

public class RankUserItem : IComparable
{
	protected long _sessionID;
	protected string _nickName;
	protected short _level;
	protected string _nation;
	protected int _periodNum;
	protected int _earnedChip;
	protected long _startTimeTicks;
	protected long _endTimeTicks;
	/// <summary>
	/// Holds the last run's length, or long.MaxValue once that run has been folded into
	/// _previousClearTicks.
	/// </summary>
	[NetworkCommon.IsNoneLayer]
	protected long _clearTicks;
	protected short _lastChallengeLevel;
	protected int _archeryPoint;
	protected int _subGroupID;
	protected int _subLeagueID;
	protected string _fbUserID;
	protected long _previousClearTicks;
	[NetworkCommon.IsNoneLayer]
	protected DateTime? _startTime;
	[NetworkCommon.IsNoneLayer]
	protected DateTime? _endTime;

	public RankUserItem() { }

	/// <summary>
	/// Orders by earned chips ascending, so a sort puts the lowest earner first; equal chips
	/// compare as equal.
	/// </summary>
	int IComparable.CompareTo(object obj)
	{
		RankUserItem other = (RankUserItem)obj;
		if (_earnedChip > other._earnedChip)
		{
			return 1;
		}
		if (_earnedChip < other._earnedChip)
		{
			return -1;
		}
		return 0;
	}

	public long SessionID { get { return _sessionID; } }
	public string NickName { get { return _nickName; } }
	public short Level { get { return _level; } }
	public string Nation { get { return _nation; } }
	public int PeriodKey { get { return _periodNum; } }
	public int Chip { get { return _earnedChip; } }
	public string FBUserID { get { return _fbUserID; } }
	public short LastChallengeLevel { get { return _lastChallengeLevel; } }
	public int ArcheryPoint { get { return _archeryPoint; } }
	public int SubGroupID { get { return _subGroupID; } }
	public int SubLeagueID { get { return _subLeagueID; } }
	public long PreviousClearTick { get { return _previousClearTicks; } }

	public void SetDummySessionID(long sessionID)
	{
		_sessionID = sessionID;
	}

	public long GetCallengeClearTicks()
	{
		// A stored best wins unless the current span is shorter. Example: best 900, start 100, end
		// 700 gives 600; without a best, any unset tick gives 0.
		if (_previousClearTicks > 0)
		{
			if (_endTimeTicks - _startTimeTicks > 0)
			{
				return Math.Min(_previousClearTicks, _endTimeTicks - _startTimeTicks);
			}
			return _previousClearTicks;
		}

		if (_endTimeTicks == 0 || _endTimeTicks == DateTime.MinValue.Ticks || _startTimeTicks == 0 || _startTimeTicks == DateTime.MinValue.Ticks)
		{
			return 0;
		}
		return _endTimeTicks - _startTimeTicks;
	}

	public void SetPeriodNum(int period)
	{
		_periodNum = period;
	}

	public void SetStartTimeTicks(long startTimeTicks)
	{
		_startTimeTicks = startTimeTicks;
	}

	public long GetStartTimeTicks()
	{
		return _startTimeTicks;
	}

	public void SetEndTimeTicks(long endTimeTicks)
	{
		_endTimeTicks = endTimeTicks;
	}

	public long GetEndTimeTicks()
	{
		return _endTimeTicks;
	}

	public DateTime? StartTime
	{
		get
		{
			// The DateTime is cached on first read; later SetStartTimeTicks calls do not change it
			// until StartTime is set again.
			if (Interlocked.Read(ref _startTimeTicks) > 0)
			{
				if (!_startTime.HasValue)
				{
					_startTime = new DateTime(_startTimeTicks);
				}
			}
			return _startTime;
		}
		set
		{
			_startTime = value;
			if (_startTime.HasValue)
			{
				Interlocked.Exchange(ref _startTimeTicks, _startTime.Value.Ticks);
			}
			else
			{
				// long.MaxValue marks the run as already folded, so repeated null sets do not fold
				// it again. Example: a clear of 500 with a best of 800 makes the best 500.
				if (_clearTicks != long.MaxValue)
				{
					if (_clearTicks > 0 && (_previousClearTicks == 0 || _clearTicks < Interlocked.Read(ref _previousClearTicks)))
					{
						Interlocked.Exchange(ref _previousClearTicks, _clearTicks);
					}
					Interlocked.Exchange(ref _clearTicks, long.MaxValue);
				}
				_startTimeTicks = 0;
			}
		}
	}

	public DateTime? EndTime
	{
		get
		{
			if (Interlocked.Read(ref _endTimeTicks) > 0)
			{
				if (!_endTime.HasValue)
				{
					_endTime = new DateTime(_endTimeTicks);
				}
			}
			return _endTime;
		}
		set
		{
			_endTime = value;
			if (_endTime.HasValue)
			{
				// The first recorded end is kept; later non-null sets only recompute _clearTicks
				// from it, which needs the start set first. Example: start 1000 and end 1600 give
				// 600.
				if (Interlocked.Read(ref _endTimeTicks) == 0)
				{
					Interlocked.Exchange(ref _endTimeTicks, _endTime.Value.Ticks);
				}
				Interlocked.Exchange(ref _clearTicks, _endTimeTicks - _startTimeTicks);
			}
			else
			{
				_endTimeTicks = 0;
			}
		}
	}
}
