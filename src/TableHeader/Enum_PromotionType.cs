namespace TableHeader
{
    /// <summary>
    /// Promotion shown on a store row. Table cells hold the member names.
    /// </summary>
    public enum Enum_PromotionType
	{
		none,
		Sale,
		Bonus
	}
}
