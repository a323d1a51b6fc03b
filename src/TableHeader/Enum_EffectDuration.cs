namespace TableHeader
{
    /// <summary>
    /// How long an item effect lasts: one turn, or the whole match. Table cells hold the member
    /// names.
    /// </summary>
    public enum Enum_EffectDuration
	{
		Turn,
		Match
	}
}
