namespace TableHeader
{
    /// <summary>
    /// Equipment slot of an item; none for items that are not worn. Table cells hold the member
    /// names.
    /// </summary>
    public enum Enum_EquipType
	{
		none,
		Bow,
		Arrow,
		Crosshair,
		Arm,
	}
}
