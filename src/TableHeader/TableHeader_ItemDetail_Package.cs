/*
 * Package item rows. The ID override keeps ID among the declared properties and shares the base
 * _id.
 */
namespace TableHeader
{
    public class TableHeader_ItemDetail_Package : TableHeader_ItemBase
	{
		public override int ID
		{
			get { return base.ID; }
			set { base.ID = value; }
		}
		public string ItemIDAndCounts { get; set; }
	}
}
