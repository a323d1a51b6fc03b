namespace TableHeader
{
    /// <summary>
    /// Kinds of roulette. Table cells hold the member names.
    /// </summary>
    public enum Enum_RouletteType
	{
		FreeRoulette,
		PremiumRoulette
	}
}
