/// <summary>
/// Empty singleton with no state or behaviour of its own.
/// </summary>
public class ItemManager : Singleton<ItemManager>
{
	public ItemManager()
		: base()
	{
	}
}
