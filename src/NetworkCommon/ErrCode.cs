namespace NetworkCommon
{
    /// <summary>
    /// Result codes of the server's replies, sent as int32. Success is 0 and goes by several names
    /// in the callers.
    /// </summary>
    public enum ErrCode
    {
        None = 0,
        Success = None,
        OK = None,
        ErrorNone = None,
        Err_Success = None,

        AlreadyHaveItem,
        Receipt_Verify_Duplicated,
        ID_OR_Key_MisMatch,
        NotFound_Matched_Version_GameServer,
        AnotherUser_Auth_TryLater,
        Duplicated_Auth,
        Insufficient_Stamina_Count,
        ReservedUseItem,
        GiftHasExpired,
        PeriodReward_Need_MoreTime,
        SingleStage_End_StateMismatch,
        MatchStateMismatch,
        Stage_AI_Off_And_ExpireTime,
        RankProperty_period_Changed,
        RankProperty_Same,
        RankRecord_Request_Wait_More,
    }
}
