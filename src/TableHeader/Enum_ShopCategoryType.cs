namespace TableHeader
{
    /// <summary>
    /// Shop categories; MAX opens the shop's main list. Table cells hold the member names.
    /// </summary>
    public enum Enum_ShopCategoryType
	{
		Equipment,
		Cash,
		Chip,
		Item,
		Stamina,
		Special,
		MAX
	}
}
