/// <summary>
/// Answer of the last-item popup: whether the offer was taken, and the item type and amount given.
/// </summary>
public delegate void CallbackLastItem(bool enabled, TableHeader.Enum_ItemType type, int value);
