namespace TableHeader
{
    /// <summary>
    /// Play styles of the bingo AI. Table cells hold the member names.
    /// </summary>
    public enum Enum_AIType
	{
		Normal
	}
}
