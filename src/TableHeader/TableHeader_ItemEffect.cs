/*
 * Row shape for ItemEffect, keyed by a string ID; its two enum cells are parsed by name or number.
 */
namespace TableHeader
{
    public class TableHeader_ItemEffect
	{
		public string ID { get; set; }
		public Enum_EffectType EffectType { get; set; }
		public string EffectDisplayDesc { get; set; }
		public int Value { get; set; }
		public int Gauge { get; set; }
		public Enum_EffectDuration EffectDuration { get; set; }
	}
}
