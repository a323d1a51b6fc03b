using System;
using System.Collections.Generic;
using NetworkCommon;
using TableHeader;

/// <summary>
/// Keeps the ranking data the server sends (properties 2500, records 2501, my rows 2502) for the
/// ranking screens and the challenge, and asks for it: properties when they are missing or over,
/// records at most once per 10 seconds per ranking type.
/// </summary>
public class RankingManager : Singleton<RankingManager>
{
    List<RankProperty> _rankProperty = new List<RankProperty>();
    Dictionary<Enum_RankingType, List<RankUserItem>> _rankData = new Dictionary<Enum_RankingType, List<RankUserItem>>();
    Dictionary<KeyValuePair<Enum_RankingType, int>, RankUserItem> _myItems = new Dictionary<KeyValuePair<Enum_RankingType, int>, RankUserItem>();
    Dictionary<Enum_RankingType, DateTime> _lastRequestRecord = new Dictionary<Enum_RankingType, DateTime>();
    TimeSpan _defaultRequestRecordTerm = new TimeSpan(0, 0, 10);

    #region Property
    public List<RankProperty> GetRankProperty()
    {
        return _rankProperty;
    }

    /// <summary>
    /// The latest property of the type (the highest period number), or null.
    /// </summary>
    public RankProperty GetRankProperty(Enum_RankingType type)
    {
        RankProperty result = null;
        foreach (var prop in _rankProperty)
        {
            if (prop.rankType == type && (result == null || prop.periodNumber > result.periodNumber))
                result = prop;
        }
        return result;
    }

    public void SetRankProperty(List<RankProperty> list)
    {
        _rankProperty = list;
    }

    /// <summary>
    /// Asks the server for the properties when none are held or one has ended, or always when
    /// forced; GameObjectNetworkFrame sends at most one request per 10 seconds.
    /// </summary>
    public void SetRankProperty(bool force = false)
    {
        long now = Singleton<GlobalData>.Instance.GetServerTime().Ticks;
        if (force || _rankProperty.Count == 0 || _rankProperty.Exists(p => p.endDateTicks <= now))
            Singleton<GameObjectNetworkFrame>.Instance.RequestRankProperties();
    }

    /// <summary>
    /// True when the held property of the type is missing, of another period, or over: a run
    /// started for that period can no longer be ranked.
    /// </summary>
    public bool NeedRankProperty(Enum_RankingType type, int period)
    {
        RankProperty prop = GetRankProperty(type);
        return prop == null || prop.periodNumber != period || prop.endDateTicks <= Singleton<GlobalData>.Instance.GetServerTime().Ticks;
    }

    /// <summary>
    /// The period key of the type's latest property, 0 without one.
    /// </summary>
    public int GetPeriodKeyFromProperty(Enum_RankingType type)
    {
        RankProperty prop = GetRankProperty(type);
        return prop == null ? 0 : prop.periodNumber;
    }
    #endregion

    #region Record
    /// <summary>
    /// Returns false without sending when the type was asked for less than 10 seconds ago; the
    /// caller then shows the records it has.
    /// </summary>
    public bool RequestRankRecord(Enum_RankingType type)
    {
        DateTime now = DateTime.UtcNow;
        DateTime last;
        if (_lastRequestRecord.TryGetValue(type, out last) && now < last + _defaultRequestRecordTerm)
            return false;

        _lastRequestRecord[type] = now;
        Singleton<GameObjectNetworkFrame>.Instance.RequestPeriodRankRecord(type, GetPeriodKeyFromProperty(type));
        return true;
    }

    public List<RankUserItem> GetRankData(Enum_RankingType type)
    {
        List<RankUserItem> list;
        if (!_rankData.TryGetValue(type, out list))
        {
            list = new List<RankUserItem>();
            _rankData.Add(type, list);
        }
        return list;
    }

    public void SetRankData(Enum_RankingType type, List<RankUserItem> list)
    {
        _rankData[type] = list;
    }

    /// <summary>
    /// The local user's place in the type's records (1 for the first row), 0 when not listed.
    /// </summary>
    public int GetMyRanking(Enum_RankingType type)
    {
        long id = Singleton<UserManager>.Instance.LocalUser.ID;
        return GetRankData(type).FindIndex(p => p.SessionID == id) + 1;
    }
    #endregion

    #region My item
    public RankUserItem GetMyItem(Enum_RankingType type, int period)
    {
        RankUserItem item;
        _myItems.TryGetValue(new KeyValuePair<Enum_RankingType, int>(type, period), out item);
        return item;
    }

    /// <summary>
    /// A row does not carry its ranking type: a row of received records belongs to their type,
    /// any other row (2502) to each type whose property has the row's period.
    /// </summary>
    public void SetMyItem(RankUserItem item)
    {
        bool found = false;
        foreach (var pair in _rankData)
        {
            if (pair.Value.Contains(item))
            {
                _myItems[new KeyValuePair<Enum_RankingType, int>(pair.Key, item.PeriodKey)] = item;
                found = true;
            }
        }
        if (found)
            return;

        foreach (var prop in _rankProperty)
        {
            if (prop.periodNumber == item.PeriodKey)
                _myItems[new KeyValuePair<Enum_RankingType, int>(prop.rankType, item.PeriodKey)] = item;
        }
    }

    public void SetMyItem(List<RankUserItem> list)
    {
        foreach (var item in list)
            SetMyItem(item);
    }

    /// <summary>
    /// The local user's row of the current challenge period; made locally on the first run.
    /// </summary>
    RankUserItem GetMyChallengeItem()
    {
        int period = GetPeriodKeyFromProperty(Enum_RankingType.Challenge);
        RankUserItem item = GetMyItem(Enum_RankingType.Challenge, period);
        if (item == null)
        {
            item = new RankUserItem();
            item.SetDummySessionID(Singleton<UserManager>.Instance.LocalUser.ID);
            item.SetPeriodNum(period);
            _myItems[new KeyValuePair<Enum_RankingType, int>(Enum_RankingType.Challenge, period)] = item;
        }
        return item;
    }

    public void SetMyItemChallengeStart(long startTicks)
    {
        GetMyChallengeItem().StartTime = new DateTime(startTicks);
    }

    public void SetMyItemChallengeEnd(long endTicks)
    {
        GetMyChallengeItem().EndTime = new DateTime(endTicks);
    }

    /// <summary>
    /// A reset starts the challenge over: the clear time is kept as the best and the run's start
    /// and end are dropped.
    /// </summary>
    public void SetMyItemChallengeReset()
    {
        RankUserItem item = GetMyChallengeItem();
        item.StartTime = null;
        item.EndTime = null;
    }
    #endregion
}
