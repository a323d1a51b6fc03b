namespace TableHeader
{
    /// <summary>
    /// Row of the Store table: what a purchase gives and its price in cash, chips or real money
    /// (IAP columns with a ProductID).
    /// </summary>
    public class TableHeader_Store
	{
		public int ID { get; set; }
		public int ItemTableID { get; set; }
		public int Amount { get; set; }
		public int Cash { get; set; }
		public int Chip { get; set; }
		public float IAPforGoogle { get; set; }
		public float IAPforIOS { get; set; }
		public string ProductID { get; set; }
		public Enum_PromotionType PromotionType { get; set; }
		public int PromotionRate { get; set; }
		/// <summary>
		/// 0 keeps the row out of the shop lists.
		/// </summary>
		public int DisplayOption { get; set; }
	}
}
