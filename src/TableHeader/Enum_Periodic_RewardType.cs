namespace TableHeader
{
    /// <summary>
    /// Kinds of reward-center rows. Table cells hold the member names.
    /// </summary>
    public enum Enum_Periodic_RewardType
	{
		FreeChip,
		FreeRouletteItem
	}
}
