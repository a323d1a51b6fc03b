/*
 * Authorization reply: error code, id, key, instant GUID key, IP, port and database number.
 */
namespace NetworkCommon 
{
	public class Pack_Authorization_Result : Packable 
	{
		public ErrCode code;
		public string id; 
		public string key;
		public string instantGUIDKey;
        public string ip;
        public int port;
        public int databaseID;
	} 
}
