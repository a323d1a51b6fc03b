/*
 * Row shape for PvPStageInfo, keyed by int ID, with 27 cells per record.
 */
namespace TableHeader
{
    public class TableHeader_PvPStageInfo
	{
		public int ID { get; set; }
		public int FieldDataID { get; set; }
		public int DisplayDataID { get; set; }
		public int JackpotIndex { get; set; }
		public int EntryFee { get; set; }
		public int RentFee { get; set; }
		public int WinnerExp { get; set; }
		public int LoserExp { get; set; }
		public int DrawExp { get; set; }
		/// <summary>
		/// There are six enum cells: RuleType, WinType, ScoreType, DrawType, TurnType and
		/// HistoryType. They parse by name or number and throw on an empty cell, while the int
		/// cells default to 0.
		/// </summary>
		public Enum_PlayRuleType RuleType { get; set; }
		public Enum_PvPWinType WinType { get; set; }
		public Enum_ScoreAddType ScoreType { get; set; }
		public Enum_DrawType DrawType { get; set; }
		public int StartScore { get; set; }
		public int EndScore { get; set; }
		public int TurnTimeoutSec { get; set; }
		public int RoundTimeoutSec { get; set; }
		public int SetCount { get; set; }
		public Enum_TurnType TurnType { get; set; }
		public int RoundArrowCount { get; set; }
		public int AIDefaultAvgScore { get; set; }
		public int AILevelGap { get; set; }
		public int FindPersonLimitSec { get; set; }
		/// <summary>
		/// LogicIDs stays one unsplit string and cannot contain ';'.
		/// </summary>
		public string LogicIDs { get; set; }
		public Enum_PlayHistoryType HistoryType { get; set; }
		public int MinPlayersOnline { get; set; }
		public int RangeForMinPlayersOnline { get; set; }
	}
}
