namespace TableHeader
{
    /// <summary>
    /// Ranking boards; Max stands for a league no ranking row covers. Table cells hold the member
    /// names.
    /// </summary>
    public enum Enum_RankingType
	{
		WinningChipsMyLeague,
		WinningChipsGlobal,
		WinningChipsNational,
		WinningChipsFriend,
		ArcheryPoint,
		LadderSeason,
		Challenge,
		Max
	}
}
