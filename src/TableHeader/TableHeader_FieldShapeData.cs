/*
 * Row shape for FieldShapeData: an int ID key and six string cells, kept as read, with empty cells
 * becoming string.Empty.
 */
namespace TableHeader
{
    public class TableHeader_FieldShapeData
	{
		public int ID { get; set; }
		public string ResourceName { get; set; }
		public string EnvSoundName { get; set; }
		public string EnvParticleName { get; set; }
		public string IconTextureName { get; set; }
		public string EmblemIconName { get; set; }
		public string BGIconName { get; set; }
	}
}
