namespace TableHeader
{
    /// <summary>
    /// Row of the RewardCenter table: a reward collected again every PeriodTime (e.g. "4h", "1d").
    /// </summary>
    public class TableHeader_RewardCenter
	{
		public int ID { get; set; }
		public Enum_Periodic_RewardType CenterType { get; set; }
		public string PeriodTime { get; set; }
		public int RewardID { get; set; }
	}
}
