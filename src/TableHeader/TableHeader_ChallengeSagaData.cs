/*
 * Row shape for ChallengeSagaData, keyed by int ID. It follows the ChallengeData layout but adds
 * Ishardflag, ClearConditionValue2, ClearConditionValue3 and UnlockLevel, and drops Reward_ID_1.
 */
namespace TableHeader
{
    public class TableHeader_ChallengeSagaData
	{
		public int ID { get; set; }
		public int FieldID { get; set; }
		public string ObjectID { get; set; }
		public string Title_Base_Desc { get; set; }
		public string Title_Sub_Desc { get; set; }
		public string Title_Pre_Image { get; set; }
		public string Mission_Desc { get; set; }
		public string StageImageAssetID { get; set; }
		public string ClearDesc { get; set; }
		/// <summary>
		/// Read as a plain int; the loader accepts any integer here, not just 0 or 1.
		/// </summary>
		public int Ishardflag { get; set; }
		public int DecStaminaCnt { get; set; }
		public Enum_ConstraintType ConstraintType { get; set; }
		public int ConstraintValue { get; set; }
		public int ClearConditionValue1 { get; set; }
		public int ClearConditionValue2 { get; set; }
		public int ClearConditionValue3 { get; set; }
		public string PreveiwCamera { get; set; }
		public int UnlockLevel { get; set; }
	}
}
