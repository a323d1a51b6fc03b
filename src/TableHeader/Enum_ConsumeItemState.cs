namespace TableHeader
{
    /// <summary>
    /// State of a consumable item during a match. Table cells hold the member names.
    /// </summary>
    public enum Enum_ConsumeItemState
	{
		None,
		Reserve
	}
}
