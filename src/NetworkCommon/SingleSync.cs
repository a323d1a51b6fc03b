namespace NetworkCommon
{
	/// <summary>
	/// Items given together with the part paid back as chips.
	/// </summary>
	public class PaybackInfo
	{
		public int itemID;
        public short giveCount;
        public short paybackCount;
		public int paybackChip;
	}

    /// <summary>
    /// 싱글플레이 시작 요청 / 응답
    /// </summary>
    public class Pack_SingleStart : Packable
    {
        public int id;
		public int index;
		public int type;
    }

    /// <summary>
    /// 싱글플레이 종료 요청 수신 / 
    /// 싱글플레이 종료 응답 송신
    /// </summary>
    public class Pack_SingleEndResult : Packable
    {
        public bool flag;
    }

	/// <summary>
	/// 싱글플레이 시작 요청 / 응답
	/// </summary>
	public class Pack_SAGAStartVer2 : Packable
	{
		public int i32StageID;
		public int i32HeartCnt;
	}

	/// <summary>
	/// 싱글플레이 시작 요청 송신 / 
	/// 싱글플레이 종료 요청 수신 및 송신 /
	/// </summary>
	public class Pack_SAGAEndVer2 : Packable
	{
		public TableHeader.Enum_SingleRewardType eRewardType;
	}
}
