namespace TableHeader
{
    /// <summary>
    /// Row of the TargetGroup table: one target of a group, in table order.
    /// </summary>
    public class TableHeader_TargetGroup
	{
		public int ID { get; set; }
		public int GroupID { get; set; }
		public int TargetID { get; set; }
	}
}
