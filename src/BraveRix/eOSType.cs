/*
 * Lists the two OS kinds as enum values: Android is 0 and IOS is 1.
 */
namespace BraveRix
{
	public enum eOSType
	{
		eOSType_Android,
		eOSType_IOS,
	}
}
