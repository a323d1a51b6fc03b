/*
 * Version check request carrying build and resource version strings.
 */
namespace NetworkCommon
{
    public class Pack_CheckVersion : Packable
    {
        public string buildVersion;
        public string resourceVersion;
    }
}
