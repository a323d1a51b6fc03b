/*
 * Row shape for DummyAIData: an int ID key and four string cells, including CoverLevel.
 */
namespace TableHeader
{
    public class TableHeader_DummyAIData
	{
		public int ID { get; set; }
		public string Name { get; set; }
		public string ProfileURL { get; set; }
		public string ContryCode { get; set; }
		public string CoverLevel { get; set; }
	}
}
