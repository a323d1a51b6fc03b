namespace TableHeader
{
    /// <summary>
    /// Modes unlocked by level; Max for a mode without an unlock level. Table cells hold the member
    /// names.
    /// </summary>
    public enum Enum_GameMode_Type
	{
		Rush,
		Timeattack,
		Max
	}
}
