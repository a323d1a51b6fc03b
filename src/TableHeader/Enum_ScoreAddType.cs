namespace TableHeader
{
    /// <summary>
    /// How shot scores are added up in a PvP stage. Table cells hold the member names.
    /// </summary>
    public enum Enum_ScoreAddType
	{
		Sum,
		Bingo
	}
}
