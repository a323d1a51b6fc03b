using BraveRix;


namespace NetworkCommon
{
    /// <summary>
    /// 결제 요청 
    /// 결제 응답
    /// </summary>
    public class Pack_Purchase : Packable
    {
        /// <summary>
        /// Purchase request with the store receipt; clientKey matches the reply.
        /// </summary>
        public int shopId;
        public eStoreType storeType;
        public string receipt;
		public long clientKey;
    }
}
