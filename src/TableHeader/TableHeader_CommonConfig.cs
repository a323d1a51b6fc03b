/*
 * Row shape for CommonConfig: both the ID key and Value1 are strings, so the dictionary is
 * string-keyed.
 */
namespace TableHeader
{
    public class TableHeader_CommonConfig
	{
		public string ID { get; set; }
		public string Value1 { get; set; }
	}
}
