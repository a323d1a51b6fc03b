namespace TableHeader
{
    /// <summary>
    /// Difficulty shown for a PvP stage. Table cells hold the member names.
    /// </summary>
    public enum Enum_StageDifficulty
	{
		Easy,
		Normal,
		Hard
	}
}
