/*
 * Request and reply payloads for front-server registration, serialized field by field through
 * Packable reflection.
 */
using System;

namespace NetworkCommon
{
    public class Pack_FrontServerRegist : Packable
    {
        public string playerID;
        public string guid;
        public string buildVersion;
        public string resVersion;
        public int databaseID;
    }

    public class Pack_FrontServerRegistResult : Packable
    {
        public Int64 ticks;
        public ErrCode code;
    }

}
