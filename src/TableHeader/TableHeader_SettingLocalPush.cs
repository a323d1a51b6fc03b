namespace TableHeader
{
    /// <summary>
    /// Row of the SettingLocalPush table, keyed by name: Value1 1 turns the reminder on, Desc is
    /// its message term.
    /// </summary>
    public class TableHeader_SettingLocalPush
	{
		public string ID { get; set; }
		public int Value1 { get; set; }
		public string Desc { get; set; }
	}
}
