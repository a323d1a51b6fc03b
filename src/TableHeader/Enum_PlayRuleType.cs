namespace TableHeader
{
    /// <summary>
    /// Rule of a PvP stage. Table cells hold the member names.
    /// </summary>
    public enum Enum_PlayRuleType
	{
		ScoreCount,
		Bingo
	}
}
