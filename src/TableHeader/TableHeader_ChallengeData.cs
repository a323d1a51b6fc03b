/*
 * Row shape for ChallengeData, keyed by int ID. Description and image ID cells are stored exactly
 * as read.
 */
namespace TableHeader
{
    public class TableHeader_ChallengeData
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
		public int DecStaminaCnt { get; set; }
		/// <summary>
		/// Parsed by enum member name or number; unlike the numeric cells, an empty ConstraintType
		/// cell throws.
		/// </summary>
		public Enum_ConstraintType ConstraintType { get; set; }
		public int ConstraintValue { get; set; }
		public int ClearConditionValue1 { get; set; }
		public int Reward_ID_1 { get; set; }
		public string PreveiwCamera { get; set; }
	}
}
