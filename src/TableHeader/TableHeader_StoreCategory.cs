namespace TableHeader
{
    /// <summary>
    /// Row of the StoreCategory table; the shop's main list shows keys 1 upward.
    /// </summary>
    public class TableHeader_StoreCategory
	{
		public int ID { get; set; }
		public Enum_ShopCategoryType ShopCategoryType { get; set; }
	}
}
