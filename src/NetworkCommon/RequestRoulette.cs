/*
 * Roulette request by type, and its reply with an error code and a reward id.
 */
namespace NetworkCommon
{
    public class Pack_RequestRoulette : Packable
    {
        public TableHeader.Enum_RouletteType requestType;
    }

    public class Pack_ResultRoulette : Packable
    {
        public ErrCode code;
        public int rewardId;
    }
}
