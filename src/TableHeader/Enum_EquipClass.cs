namespace TableHeader
{
    /// <summary>
    /// Grade of a worn item; none for items that are not worn. Table cells hold the member names.
    /// </summary>
    public enum Enum_EquipClass
	{
		Standard,
		Premium,
		none
	}
}
