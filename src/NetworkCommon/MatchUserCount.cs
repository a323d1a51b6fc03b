/*
 * Waiting and playing user counts per table, sent as a list in Pack_MatchUserCount;
 * MatchUserCountInfo is a plain element class.
 */
using System.Collections.Generic;

namespace NetworkCommon
{
    public class MatchUserCountInfo
    {
        public int tableID;
        public int waitUserCount;
        public int playUserCount;
    }
    public class Pack_MatchUserCount : Packable
    {
        public List<MatchUserCountInfo> lists = new List<MatchUserCountInfo>();
    }
}
