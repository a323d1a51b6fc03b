namespace TableHeader
{
    /// <summary>
    /// Row of the Reward table. ItemTableIDandCounts is "id,count,...", or "0" for a reward of
    /// currency only.
    /// </summary>
    public class TableHeader_Reward
	{
		public int ID { get; set; }
		public int Cash { get; set; }
		public int Chip { get; set; }
		public int Stamina { get; set; }
		public string ItemTableIDandCounts { get; set; }
	}
}
