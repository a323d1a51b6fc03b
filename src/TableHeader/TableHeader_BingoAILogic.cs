/*
 * Row shape for the BingoAILogic table, keyed by int ID.
 */
namespace TableHeader
{
    public class TableHeader_BingoAILogic
	{
		public int ID { get; set; }
		/// <summary>
		/// AIType is parsed by Enum.Parse from a member name or a number; an empty cell throws
		/// instead of defaulting.
		/// </summary>
		public Enum_AIType AIType { get; set; }
		/// <summary>
		/// Sixteen integer probability cells follow, and an empty one becomes 0.
		/// </summary>
		public int ProbabilityA1 { get; set; }
		public int ProbabilityA2 { get; set; }
		public int ProbabilityA3 { get; set; }
		public int ProbabilityA4 { get; set; }
		public int ProbabilityB1 { get; set; }
		public int ProbabilityB2 { get; set; }
		public int ProbabilityB3 { get; set; }
		public int ProbabilityB4 { get; set; }
		public int ProbabilityC1 { get; set; }
		public int ProbabilityC2 { get; set; }
		public int ProbabilityC3 { get; set; }
		public int ProbabilityC4 { get; set; }
		public int ProbabilityD1 { get; set; }
		public int ProbabilityD2 { get; set; }
		public int ProbabilityD3 { get; set; }
		public int ProbabilityD4 { get; set; }
	}
}
