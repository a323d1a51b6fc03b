namespace TableHeader
{
    /// <summary>
    /// Row of the TargetShapeData table: the target's model resource.
    /// </summary>
    public class TableHeader_TargetShapeData
	{
		public int ID { get; set; }
		public string ResourceName { get; set; }
	}
}
