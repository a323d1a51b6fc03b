/*
 * Row shape for ModeUnlockLevel: an int ID key, a GameMode enum and an int LV.
 */
namespace TableHeader
{
    public class TableHeader_ModeUnlockLevel
	{
		public int ID { get; set; }
		public Enum_GameMode_Type GameMode { get; set; }
		public int LV { get; set; }
	}
}
