/*
 * Authorization request payload: id, key, platform type and language strings.
 */
namespace NetworkCommon
{
	public class Pack_Authorization : Packable
	{
		public string id;
		public string key;
		public string platformType;
		public string language;
	}
}
