namespace TableHeader
{
    /// <summary>
    /// Row of the RoulettePannel table. DisplayPriority 2 marks the panels shown at the top of the
    /// wheel; RewardPreviewID 1 shows the reward's item in the info preview.
    /// </summary>
    public class TableHeader_RoulettePannel
	{
		public int ID { get; set; }
		public int RewardID { get; set; }
		public int DisplayPriority { get; set; }
		public int RewardPreviewID { get; set; }
	}
}
