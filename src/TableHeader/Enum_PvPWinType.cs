namespace TableHeader
{
    /// <summary>
    /// How a PvP stage is won: by sets, or by total score. Table cells hold the member names.
    /// </summary>
    public enum Enum_PvPWinType
	{
		SetPoint,
		TotalScore
	}
}
