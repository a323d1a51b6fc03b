namespace TableHeader
{
    /// <summary>
    /// Item kinds of the ItemBase table; Max stands for no kind (e.g. a price nobody has to pay).
    /// Table cells hold the member names.
    /// </summary>
    public enum Enum_ItemType
	{
		Cash,
		Chip,
		Stamina,
		ConsumableItem,
		Package,
		Equipment,
		SinglePlayArrowCountAdd,
		SinglePlayTimeCountAdd,
		RouletteTicket,
		SagaStamina,
		ChallengeReset,
		Max
	}
}
