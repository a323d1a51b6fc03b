/*
 * Row shape for ItemEffectDesc: an int ID key, an EquipType enum and two strings.
 */
namespace TableHeader
{
    public class TableHeader_ItemEffectDesc
	{
		public int ID { get; set; }
		public Enum_EquipType EquipType { get; set; }
		public string OptionName { get; set; }
		public string OptionDesc { get; set; }
	}
}
