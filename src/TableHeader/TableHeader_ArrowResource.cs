/*
 * Row shape for ArrowResource: an int ID key followed by four string cells.
 */
namespace TableHeader
{
    public class TableHeader_ArrowResource
	{
		public int ID { get; set; }
		public string ResourceName { get; set; }
		public string SkinName { get; set; }
		public string HeadNodeName { get; set; }
		public string CenterNodeName { get; set; }
	}
}
