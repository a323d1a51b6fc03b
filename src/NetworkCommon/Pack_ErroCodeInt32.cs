/*
 * Pairs an error code with one integer table id.
 */
namespace NetworkCommon
{
    public class Pack_ErroCodeInt32 : Packable
    {
        public ErrCode errCode;
        public int tableId;
    }
}
