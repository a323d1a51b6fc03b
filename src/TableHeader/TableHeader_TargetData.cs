namespace TableHeader
{
    /// <summary>
    /// Row of the TargetData table, with columns in property order.
    /// </summary>
    public class TableHeader_TargetData
	{
		public int ID { get; set; }
		public int ShapeID { get; set; }
		public int TargetEffectID { get; set; }
		public int TargetScoreAreaGroupID { get; set; }
		public float PosZ { get; set; }
		/// <summary>
		/// Full radius in metres; the score rings divide it in ten.
		/// </summary>
		public float Radius { get; set; }
		public int IsRandomTarget { get; set; }
		public string CtrlAniFileName { get; set; }
		public float CtrlAniStartDelay { get; set; }
	}
}
