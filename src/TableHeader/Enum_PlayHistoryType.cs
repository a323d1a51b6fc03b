namespace TableHeader
{
    /// <summary>
    /// Win/loss histories kept per PvP stage kind. Table cells hold the member names.
    /// </summary>
    public enum Enum_PlayHistoryType
	{
		ScoreCount,
		Rush,
		Bingo
	}
}
