namespace TableHeader
{
    /// <summary>
    /// What a tie in a PvP stage leads to. Table cells hold the member names.
    /// </summary>
    public enum Enum_DrawType
	{
		ShootOff,
		Draw
	}
}
