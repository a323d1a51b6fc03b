/*
 * Row shape for Hotdeal: an int ID key and thirteen more int cells, then two string image IDs.
 */
namespace TableHeader
{
    public class TableHeader_Hotdeal
	{
		public int ID { get; set; }
		public int StoreCategoryTableIDforJump { get; set; }
		public int StoreTableID { get; set; }
		public int Repurchase { get; set; }
		public int DisplaySpot { get; set; }
		public int Priority { get; set; }
		public int Condition1 { get; set; }
		public int MinValue1 { get; set; }
		public int MaxValue1 { get; set; }
		public int Condition2 { get; set; }
		public int MinValue2 { get; set; }
		public int MaxValue2 { get; set; }
		/// <summary>
		/// AndOr is read as a plain integer, and the loader does not restrict its value.
		/// </summary>
		public int AndOr { get; set; }
		public int MaximumDailyDisplay { get; set; }
		public string IconImgID { get; set; }
		public string ImgID { get; set; }
	}
}
