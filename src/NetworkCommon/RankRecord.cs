/*
 * Ranking payloads: a request naming a ranking type and period, a property reply holding current
 * and previous RankProperty lists, and a record reply with a RankUserItem list for one type and
 * period.
 */
using System;
using System.Collections.Generic;

namespace NetworkCommon
{
    public class Pack_RankInfo : Packable
    {
        public TableHeader.Enum_RankingType rankType;
        public int periodNumber;
    }

    /// <summary>
    /// 랭킹 설정값 조회 응답
    /// </summary>
    public class RankProperty
    {
        public TableHeader.Enum_RankingType rankType;

        public Int64 endDateTicks;


        public int periodNumber;

        public int maxChallengeLevel;

        public List<int> detailIdList = new List<int>();
    }

    public class Pack_RankProperty : Packable
    {
        public ErrCode errCode;
        public int presetID;
        public bool isAvailableInThisVersion;
        /// <summary>
        /// Both lists start empty, so an unset list serializes as an empty one rather than taking
        /// the null path.
        /// </summary>
        public List<RankProperty> nowProperty = new List<RankProperty>();
        public List<RankProperty> previousProperty = new List<RankProperty>();
    }

    public class Pack_RankRecord : Packable
    {
        public Int64 sessionID;

        public ErrCode code;

        public TableHeader.Enum_RankingType rankType;

        public int periodNumber;

        public int subCode;

        public List<RankUserItem> list = new List<RankUserItem>();
    }
}
