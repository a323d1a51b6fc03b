namespace TableHeader
{
    /// <summary>
    /// What a field's round factors are keyed by: the round number or the seconds played. Table
    /// cells hold the member names.
    /// </summary>
    public enum Enum_RoundFactorType
	{
		FrameIndex,
		RoundTime
	}
}
