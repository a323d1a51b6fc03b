/*
 * Timeout penalty payload: a session id and a one-byte point value.
 */
using System;

namespace NetworkCommon
{
    public class Pack_TimeOutPenalty : Packable
    {
        public Int64 meriteSessionID;
        public byte point;
    }
}
