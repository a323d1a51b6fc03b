/*
 * Row shape for PvPStageDisplayData, keyed by int ID: five strings, then a Difficulty enum that
 * must not be empty.
 */
namespace TableHeader
{
    public class TableHeader_PvPStageDisplayData
	{
		public int ID { get; set; }
		public string StageDisplayName { get; set; }
		public string SubTitle1 { get; set; }
		public string Desc1 { get; set; }
		public string Subtitle2 { get; set; }
		public string Desc2 { get; set; }
		public Enum_StageDifficulty Difficulty { get; set; }
	}
}
