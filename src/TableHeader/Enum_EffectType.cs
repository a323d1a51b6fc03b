namespace TableHeader
{
    /// <summary>
    /// What an item effect changes in play. Table cells hold the member names.
    /// </summary>
    public enum Enum_EffectType
	{
		Power,
		AimingSpeed,
		Zoom,
		ReduceWind,
		WindBreak,
		BringTargetClose,
		WinnerBonus,
		CheerUpBonus
	}
}
