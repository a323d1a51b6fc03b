/*
 * Error code returned together with the requested table id.
 */
namespace NetworkCommon
{
    public class Pack_PeriodResult : Packable
    {
        public ErrCode errCode;

        public int requestTableID;
    }
}
