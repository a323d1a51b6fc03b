/*
 * Packable match payloads: a request naming a PVP table, match details with a seed and both sides'
 * number lists, and an empty start signal.
 */
using System;
using System.Collections.Generic;

namespace NetworkCommon
{
    public class Pack_MatchRequest : Packable
    {
        public int pvpTableID;
    }

	public class Pack_MatchInfo : Packable
	{
        public int pvpTableID;
        public byte panelOffset;
        public int randomSeed;
		
		public List<Int16> myNumList = new List<Int16>();
		public List<Int16> competitorNumList = new List<Int16>();
	}

	public class Pack_MatchStart : Packable
	{
	}

}
