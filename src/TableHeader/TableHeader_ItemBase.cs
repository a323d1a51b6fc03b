/*
 * Base row shape for item tables, keyed by int ID.
 */
namespace TableHeader
{
    public class TableHeader_ItemBase
	{
		/// <summary>
		/// A field, so the loader never lists it as a column; it is set only through the ID
		/// property.
		/// </summary>
		public int _id = 0;
        /// <summary>
        /// Virtual so that a derived class can redeclare ID, which the loader requires among each
        /// class's declared properties.
        /// </summary>
        public virtual int ID
		{ 
            get { return _id; }
            set { _id = value; }
        }
		public Enum_ItemType ItemType { get; set; }
		public Enum_EquipType EquipType { get; set; }
		public Enum_EquipClass EquipClass { get; set; }
		public string ItemDisplayName { get; set; }
		public string IconID { get; set; }
		public string EffectID { get; set; }
		public string ItemDisplayDesc { get; set; }
		public int DefaultDurability { get; set; }
		public int ChipsPerUnit { get; set; }
		public int ReplaceItemID { get; set; }
		public int MaxAmount { get; set; }
		public int RequiredLevel { get; set; }
		public int ResourceID { get; set; }
	}
}
