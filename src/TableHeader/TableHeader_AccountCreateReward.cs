/*
 * Row shape for AccountCreateReward, keyed by int ID. ConsumableItemIDAndCounts keeps its raw cell
 * text and cannot contain ';'.
 */
namespace TableHeader
{
    public class TableHeader_AccountCreateReward
	{
		public int ID { get; set; }
		public int Cash { get; set; }
		public int Chip { get; set; }
		public int Stamina { get; set; }
		public int BowItemID { get; set; }
		public int ArrowItemID { get; set; }
		public int CrosshairItemID { get; set; }
		public int ArmItemID { get; set; }
		public string ConsumableItemIDAndCounts { get; set; }
	}
}
