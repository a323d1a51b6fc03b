/*
 * Attach reply payload: error code, numeric id and GUID key.
 */
using System;

namespace NetworkCommon
{
    public class Pack_AttachResult : Packable
    {
        public ErrCode code;
        public Int64 id;
        public string guidKey;
    }
}
