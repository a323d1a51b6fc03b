/*
 * Row shape for FieldData, keyed by int ID.
 */
namespace TableHeader
{
    public class TableHeader_FieldData
	{
		public int ID { get; set; }
		public int RoundFactorGroupID { get; set; }
		/// <summary>
		/// Parsed by Enum.Parse, which throws on an empty cell. The item ID lists and positions
		/// below stay raw strings.
		/// </summary>
		public Enum_RoundFactorType FactorApplyType { get; set; }
		public string WindPowerStageDesc { get; set; }
		public string TargetMovingStageDesc { get; set; }
		public int FieldShapeID { get; set; }
		public string VisibleConsumableItemIDs { get; set; }
		public string VisibleConsumableItemIDsSUB { get; set; }
		public string DefaultPlayerPos { get; set; }
		public string PlayerPos1 { get; set; }
		public string PlayerPos2 { get; set; }
	}
}
