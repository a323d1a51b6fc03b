/*
 * Row shape for ArmResource: an int ID key and two string cells.
 */
namespace TableHeader
{
    public class TableHeader_ArmResource
	{
		public int ID { get; set; }
		public string ResourceName { get; set; }
		public string SkinName { get; set; }
	}
}
