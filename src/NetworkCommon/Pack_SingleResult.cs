using System;

namespace NetworkCommon
{
    /// <summary>
    /// Window of time as DateTime ticks.
    /// </summary>
    public class Pack_SingleResult : Packable
    {
        public ErrCode errCode;

        /// <summary>
        /// 시작한 날의 시간 정보
        /// </summary>
        public Int64 startTicks;

        /// <summary>
        /// 끝나는 날의 시간 정보
        /// </summary>
        public Int64 endTicks;
    }
}
