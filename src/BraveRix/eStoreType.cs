/*
 * Lists five store kinds as enum values, numbered from zero in declared order.
 */
namespace BraveRix
{
	public enum eStoreType
	{
		eStoreType_Android,
		eStoreType_IOS,
		eStoreType_Tstore,
		eStoreType_NaverApp,
		eStoreType_Amazon,
	}
}
