/*
 * Payload with a Facebook user id, token and nickname.
 */
namespace NetworkCommon
{
    public class Pack_AttachAndVerifyFacebook : Packable
    {
        public string userid;
        public string token;
        public string nickname;
    }
}
