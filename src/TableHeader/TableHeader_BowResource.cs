/*
 * Row shape for BowResource, keyed by int ID, with four string cells and eight float cells.
 */
namespace TableHeader
{
    public class TableHeader_BowResource
	{
		public int ID { get; set; }
		public string ResourceName { get; set; }
		public string SkinName { get; set; }
		public string CrosshairDummyName { get; set; }
		public string ArrowNodeName { get; set; }
		/// <summary>
		/// Floats parse with the invariant culture, so these cells must use '.' as the decimal
		/// separator.
		/// </summary>
		public float MoveMinX { get; set; }
		public float MoveMaxX { get; set; }
		public float MoveMinY { get; set; }
		public float MoveMaxY { get; set; }
		public float FpsMinX { get; set; }
		public float FpsMaxX { get; set; }
		public float FpsMinY { get; set; }
		public float FpsMaxY { get; set; }
	}
}
