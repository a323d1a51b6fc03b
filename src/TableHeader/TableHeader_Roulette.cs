namespace TableHeader
{
    /// <summary>
    /// Row of the Roulette table: its panels, the item a spin uses and the store row that sells a
    /// spin.
    /// </summary>
    public class TableHeader_Roulette
	{
		public int ID { get; set; }
		public Enum_RouletteType RouletteType { get; set; }
		public string PannelIDs { get; set; }
		public int NeedItemID { get; set; }
		public int StoreTableID { get; set; }
	}
}
