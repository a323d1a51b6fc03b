/*
 * Row shape for DetailInfoAndReward, keyed by int ID. Reward1 to Reward4 stay raw strings, and the
 * loader neither splits nor validates them.
 */
namespace TableHeader
{
    public class TableHeader_DetailInfoAndReward
	{
		public int ID { get; set; }
		public string Description { get; set; }
		public string LevelCover { get; set; }
		public int GapValue { get; set; }
		public int SubGroupCount { get; set; }
		public int CalcUserCount { get; set; }
		public string RankingIconImgID { get; set; }
		public string Reward1 { get; set; }
		public string Reward2 { get; set; }
		public string Reward3 { get; set; }
		public string Reward4 { get; set; }
	}
}
