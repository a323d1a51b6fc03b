/*
 * Row shape for CrosshairResource: an int ID key and three string cells.
 */
namespace TableHeader
{
    public class TableHeader_CrosshairResource
	{
		public int ID { get; set; }
		public string ResourceName { get; set; }
		public string SkinName { get; set; }
		public string AimNodeName { get; set; }
	}
}
