/*
 * Packable payloads for an item table update, and for item use with its session and error code.
 */
using System;

namespace NetworkCommon
{
    public class Pack_ItemUpdate : Packable
    {
        public int tableId;
        public bool flag;
    }

    public class Pack_UseItem : Packable 
    {
        public Int64 sessionID;
        public int tableID;
        public ErrCode errCode;
    }
}
