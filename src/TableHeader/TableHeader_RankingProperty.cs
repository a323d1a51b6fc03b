namespace TableHeader
{
    /// <summary>
    /// Row of the RankingProperty table. DetailInfoAndRewardIDs is one DetailInfoAndReward ID or a
    /// "first~last" range.
    /// </summary>
    public class TableHeader_RankingProperty
	{
		public int ID { get; set; }
		public Enum_RankingType RankingType { get; set; }
		public string DetailInfoAndRewardIDs { get; set; }
	}
}
