namespace TableHeader
{
    /// <summary>
    /// Row of the UserLevel table, keyed by level: the total exp the level needs and its level-up
    /// reward.
    /// </summary>
    public class TableHeader_UserLevel
	{
		public int ID { get; set; }
		public int RequireExp { get; set; }
		public int RewardID { get; set; }
	}
}
