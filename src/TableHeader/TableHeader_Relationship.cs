namespace TableHeader
{
    /// <summary>
    /// Row of the Relationship table: a base table and the derived table whose rows it fills.
    /// TableManager matches table names against both by substring.
    /// </summary>
    public class TableHeader_Relationship
	{
		public string ID { get; set; }
		public string BaseClass { get; set; }
		public string DetailClass { get; set; }
	}
}
