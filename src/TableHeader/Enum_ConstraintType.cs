namespace TableHeader
{
    /// <summary>
    /// Limit of a single-player stage: arrow count or time. Table cells hold the member names.
    /// </summary>
    public enum Enum_ConstraintType
	{
		Count,
		Time
	}
}
