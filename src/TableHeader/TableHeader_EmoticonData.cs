/*
 * Row shape for EmoticonData, keyed by int ID; the Type cell is parsed into Enum_Emoticon by name
 * or number.
 */
namespace TableHeader
{
    public class TableHeader_EmoticonData
	{
		public int ID { get; set; }
		public Enum_Emoticon Type { get; set; }
		public string TexName { get; set; }
		public string BtnImgName { get; set; }
		public string PlayImgName1 { get; set; }
		public string PlayImgName2 { get; set; }
		public string PlaySoundName { get; set; }
	}
}
