/*
 * Row shape for the AIEquipmentData table; each record is six integer cells, keyed by ID.
 */
namespace TableHeader
{
    public class TableHeader_AIEquipmentData
	{
		public int ID { get; set; }
		public int Level { get; set; }
		public int BowItemID { get; set; }
		public int ArrowItemID { get; set; }
		public int CrosshairItemID { get; set; }
		public int ArmItemID { get; set; }
	}
}
