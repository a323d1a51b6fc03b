using System;

namespace NetworkCommon
{
    /// <summary>
    /// 네트워크 상태 변환시 이벤트에 같이 넘어가는 EventArgs객체.
    /// </summary>
    public class NetworkStateEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the new state when the network state changes.
        /// </summary>
        public NetworkState NetState { get; set; }
    }
}
