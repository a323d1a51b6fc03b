namespace TableHeader
{
    /// <summary>
    /// Row of the RoundFactorGroup table: from which round (or second, per the field's
    /// FactorApplyType) a target group and wind range apply. Round 0 applies in every round.
    /// </summary>
    public class TableHeader_RoundFactorGroup
	{
		public int ID { get; set; }
		public int GroupID { get; set; }
		public int Round { get; set; }
		/// <summary>
		/// Comma-separated TargetGroup GroupIDs, one picked at random when there are several; "0"
		/// for none.
		/// </summary>
		public string TargetGroupID { get; set; }
		public float WindPowerMin { get; set; }
		public float WindPowerMax { get; set; }
	}
}
