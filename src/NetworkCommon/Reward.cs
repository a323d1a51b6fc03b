/*
 * Reward event and gift payloads. Each RewardEventInfo pairs a reward type and id with
 * changed-item and payback lists. GiftInfo keeps its dates as tick counts, and CreateDate and
 * ExpireDate build a DateTime from them on each read.
 */
using System;
using System.Collections.Generic;

namespace NetworkCommon
{
	public class RewardEventInfo
	{
		public CommonDefines.RewardType rewardType;
		public int rewardID;

		public List<UpdateOrAddNotify> updateInfos = new List<UpdateOrAddNotify>();
		public List<PaybackInfo> paybackInfos = new List<PaybackInfo>();
	}

	public class Pack_RewardEvent : Packable
	{
		public List<RewardEventInfo> list = new List<RewardEventInfo>();
	}

    public class GiftInfo
    {
        public Int64 id;
        public string itemTableIdAndCounts;
        public int cash;
        public int chip;
        public int stamina;
        public int exp;
        public int displayIconID;
        public string description;
        public Int64 createDateTicks;
        public Int64 expireDateTicks;
        /// <summary>
        /// new DateTime(ticks) throws ArgumentOutOfRangeException for negative or too-large tick
        /// values, and its Kind is Unspecified.
        /// </summary>
        public DateTime CreateDate { get{ return new DateTime(createDateTicks); } }
        public DateTime ExpireDate 
        {
            get { return new DateTime(expireDateTicks); } 
        }

    }

    public class Pack_Gift : Packable
    {
        public List<GiftInfo> list = new List<GiftInfo>();
    }
}
