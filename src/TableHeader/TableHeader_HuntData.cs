/*
 * Row shape for HuntData, keyed by int ID. It has three clear targets, each described by an int
 * ID, an int count and two text cells.
 */
namespace TableHeader
{
    public class TableHeader_HuntData
	{
		public int ID { get; set; }
		public int FieldID { get; set; }
		public int DecStaminaCnt { get; set; }
		public int IngameRuleTypeID { get; set; }
		public int ClearTotalScore { get; set; }
		public string TotalScoreMissionDesc { get; set; }
		public string TotalScoreSimpleDesc { get; set; }
		/// <summary>
		/// Any of these numeric target cells may be left blank and will read as 0.
		/// </summary>
		public int ClearTarget1ID { get; set; }
		public int ClearTarget1cnt { get; set; }
		public string Target1MissionDesc { get; set; }
		public string Target1SimpleDesc { get; set; }
		public int ClearTarget2ID { get; set; }
		public int ClearTarget2cnt { get; set; }
		public string Target2MissionDesc { get; set; }
		public string Target2SimpleDesc { get; set; }
		public int ClearTarget3ID { get; set; }
		public int ClearTarget3cnt { get; set; }
		public string Target3MissionDesc { get; set; }
		public string Target3SimpleDesc { get; set; }
		/// <summary>
		/// A string cell, unlike the int target IDs above.
		/// </summary>
		public string UIGuideTargetShapeID { get; set; }
		public int RewardType { get; set; }
		public int RewardCnt { get; set; }
		public int Exp { get; set; }
	}
}
