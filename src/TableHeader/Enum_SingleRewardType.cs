namespace TableHeader
{
    /// <summary>
    /// Grade reached in a single-player stage, in ScoreGrade order. Table cells hold the member
    /// names.
    /// </summary>
    public enum Enum_SingleRewardType
	{
		None,
		Bronze,
		Silver,
		Gold
	}
}
