/*
 * A session id with a list of RankUserItem records.
 */
using System;
using System.Collections.Generic;

namespace NetworkCommon
{
    public class Pack_MyRecord : Packable
    {
        public Int64 sessionID;
        public List<RankUserItem> list = new List<RankUserItem>();
    }
}
