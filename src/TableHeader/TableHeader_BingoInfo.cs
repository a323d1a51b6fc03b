/*
 * Row shape for BingoInfo: an int ID key and three integer cells.
 */
namespace TableHeader
{
    public class TableHeader_BingoInfo
	{
		public int ID { get; set; }
		public int OffSet { get; set; }
		public int BingoNumberSet { get; set; }
		public int BingoLine { get; set; }
	}
}
