/*
 * Version check reply: error code, resource version number and two URLs.
 */
namespace NetworkCommon
{
    public class Pack_VersionResult : Packable
    {
        public ErrCode errCode;
        public int resVersion;
        public string resUrl;
        public string assetUrl;
    }
}
