/*
 * Turn-based match payloads: a hit with distance, timeout flag and hit list, its synced form with
 * turn and set counters, and the match-end result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NetworkCommon
{
	public class HitSync
    {
        public UInt16 distanceFromCenter;

        public bool timeOut;

		public List<HitInfo> shotedList = new List<HitInfo>();

		/// <summary>
		/// Sums the points as int and converts to byte; Convert.ToByte throws OverflowException
		/// outside 0 to 255, so points 200 and 100 giving 300 throw.
		/// </summary>
		public byte SumPoints { get { return Convert.ToByte(shotedList.Sum(p => p.point)); } }
    }

    public class Pack_HitRequest : Packable
    {
        public HitSync hit;
    }

    public class Pack_HitSync : Packable
    {
		// 히트 증명 감별 세션 ID
		public Int64 hitSessionID;

		public HitSync hit;

        public sbyte turnIndex;

        public byte setCount;

        public UInt16 arrowCount;

        public bool extendMatch;
    }
    
    public class Pack_MatchEnd : Packable
    { 
        public bool reMatch;
        public bool leftUser;
        public CommonDefines.MatchEndType endType;
        public Int64 winnerSessionID;
        public Int32 youEarnedChip;
        public Int32 youExtraChip;
        public bool needPropertyUpdate;
    }
}
