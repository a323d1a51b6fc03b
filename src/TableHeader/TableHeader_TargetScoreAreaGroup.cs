namespace TableHeader
{
    /// <summary>
    /// Row of the TargetScoreAreaGroup table: one score area of a group; its place in the group, in
    /// table order, is the score index.
    /// </summary>
    public class TableHeader_TargetScoreAreaGroup
	{
		public int ID { get; set; }
		public int GroupID { get; set; }
		public int Score { get; set; }
	}
}
