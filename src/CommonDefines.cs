/*
 * Holds shared game constants, enums and small helpers. Most helpers depend only on their
 * arguments. The two timeout getters read the current game mode from the GlobalData singleton on
 * each call, and the folder, market and device helpers query the running platform. The parsing
 * helpers treat null, the empty string and the text none as missing data.
 */
using UnityEngine;
using System;
using System.Text;

public class CommonDefines {
	
	#region CONSTANTS
	public const string ATTACHED_VERSION_FILENAME = "attached";
	/// <summary>
	/// Base warning values for every mode except PvP_ShootingRace, where the race values below
	/// replace them through the two getters.
	/// </summary>
	private const float TIMEOUT_WARNING_TIME = 5f;
	private const float TIMEOUT_WARNING_DEEP_RATE = 2f;
	
	private const float TIMEOUT_WARNING_RUSH_TIME = 10f;
	private const float TIMEOUT_WARNING_RSUH_DEEP_RATE = 5f;
	public const float TIMEOUT_WARNING_RUSH_END = 1f;
	
	
	public const float CAM_IDLE_FOV = 50;
	public const string TARGET_COL_TAG = "target";
	public const float ARROW_SPEED = 72f;
	
	public const float WIND_CORRECTION = 0.055f;
	public const float WIND_CENTER_POWER = 1.5f;

	public const int MAX_RANDOM_RANGE_FACTOR = 5;
	public const int MAX_RANDOM_RANGE_WIND = 50;
	public const int MAX_RANDOM_RANGE_SHOOTPOS = 20;

	public const int MAX_FRIEND_GIFT_COUNT = 50;
	public const int MAX_EMOTICON_COUNT = 20;

	public const string LANDING_PAGE = "http://www.game-portal.example/version.htm";
	
	/// <summary>
	/// 이모티콘 상태 타입
	/// </summary>
	public enum EmoticonStateType
	{
		/// <summary>
		/// 일반
		/// </summary>
		Normal = 0,	
		/// <summary>
		/// 최대수량 초과
		/// </summary>
		Limit,		
		/// <summary>
		/// 채팅금지
		/// </summary>
		Blocked,		
		/// <summary>
		/// Type0 is an alias that shares Normal's value 0, so both names compare equal.
		/// </summary>
		Type0 = Normal,
	}
	
	/// <summary>
	/// Phase.
	/// </summary>
	public enum Phase {
		None = 0,
		MainMenu,
		StageSelect,
		PvPSelect,
		HuntingSelect,
		PvPMatcting,
		Play,
		Tutorial,
		Saga
	}
	
	public enum AccountLevel {
		User = 0,
		Dev = 99,
	}
	
	public enum EnvMaterials
	{
		None = 0,
		ground,
		rock,
		wood,
		
		Max,
	}
	
	/// <summary>
	/// Compares the tag, case-sensitively, against the names ground, rock and wood (indices 1 to 3)
	/// and returns the match, so rock gives 2. The loop starts at 1, so an unknown tag and the text
	/// None both give 0.
	/// </summary>
	public static byte GetMatIndex(string tag)
	{
		byte i = 0;
		for ( byte matIndex = 1; matIndex < (int)EnvMaterials.Max; ++matIndex ) {
			if (tag == ((EnvMaterials)matIndex).ToString()) {
				return matIndex;
			}
		}
		return i;
	}
	
	public enum WindPower{ None = 0, Weak, Strong, }
	
	public const float ITEM_GAUGE_MAX = 6f;
	
	public const float DEFAULT_WIND_RATE = 1f;
	public const float CAM_ZOOM_FOV = 38;
	
	/// <summary>
	/// Match Rule Type.
	/// </summary>
	public enum GameMode
	{
		None = 0,
		Stage	= 1,
		PvP_Match    ,
		PvP_Bingo    ,
		PvP_ShootingRace,
		Offline      ,
		Tutorial     ,
		Saga,
		/// <summary>
		/// idle shares None's value 0.
		/// </summary>
		idle = None,
	}
	
	/// <summary>
	/// Additional game rules by game mode.
	/// </summary>
	public enum PlayRules
	{
		None = 0,
		MatchPoints		= 99,
		Bingo			= 999,
		Stage			= 9999,
		Saga			= 99999,
		ShootingRace   	= 100000,
	}
	
	public const float AIMING_SPEED = 1.2f;
	
	/// <summary>
	/// Reads the global game mode on each call: PvP_ShootingRace gets 10, every other mode gets 5.
	/// </summary>
	public static float GetTimeoutWarningTime()
	{
		if ( Singleton<GlobalData>.Instance.game_mode == GameMode.PvP_ShootingRace )
		{ 
			return TIMEOUT_WARNING_RUSH_TIME;
		}
		
		return TIMEOUT_WARNING_TIME;
	}
	
	/// <summary>
	/// Uses the same mode check as GetTimeoutWarningTime: 5 in PvP_ShootingRace, 2 otherwise.
	/// </summary>
	public static float GetTimeoutWarningDeepRate()
	{
		if ( Singleton<GlobalData>.Instance.game_mode == GameMode.PvP_ShootingRace )
		{
			return TIMEOUT_WARNING_RSUH_DEEP_RATE;
		}
		
		return TIMEOUT_WARNING_DEEP_RATE;
	}
	
	/// <summary>
	/// Play end type.
	/// </summary>
	public enum PhasePlayEndType {
		None = 0,
		RetryGame			= 1,
		NextStage			= 2,
		ToSelectModePhase	= 3,
		NextHunting			= 4,
		ToPvPMatchingPhase	= 5,
		ToPvPSelectPhase	= 6,
		Finish				= 7,
	}
	
	/// <summary>
	/// Match end type.
	/// </summary>
	public enum MatchEndType {
		None = 0,
		HasWinner = 1,
		Draw = 2,
		NoPlay = 3,
	}
	
	/// <summary>
	/// Scene types.
	/// </summary>
	public enum Scenes	{
		PreSplash = 0 ,
		Splash	,
		Main	,
	}
	
	private const string NULL_DOC_STRING = "none";
	
	#endregion
	
	#region TOP_LAYER
	
	public enum TopLayerDepth
	{
		Normal	= 0		,
		FloatingPopup	 ,
		/// <summary>
		/// Normal and FloatingPopup take 0 and 1, then the later layers jump to 5, 10 and 20.
		/// </summary>
		LoadProcessing	=5	,
		TouchDefense	=10	,
		NetError		=20	,
	}
	
	#endregion
	
	#region NOTIFY_TYPE
	
	public enum NotifyType {
		Stats = 0,
		ItemUpdated,
		ItemAdded,
		HistoryClear,
	}
	
	#endregion
	
	#region DEFENCE

	/// <summary>
	/// Check for Empty docs.
	/// </summary>
	public static bool IsEmptyString( string data ) {
		// Treats the placeholder text none as empty, alongside null and the empty string.
		if (String.IsNullOrEmpty(data)
			|| (data == CommonDefines.NULL_DOC_STRING))
		{
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Itemid and indexcount.
	/// </summary>
	public static System.Collections.Generic.KeyValuePair<int, int>[] GetItemIDandCounts( string data ) {
		// Parses a comma list of id,count pairs, so "3,10,7,2" gives (3,10) and (7,2). Null,
		// empty, none and the single value 0 return null. Because count is Length / 2, an odd
		// trailing value is dropped, and a non-numeric part makes Convert.ToInt32 throw.
		if (CommonDefines.IsEmptyString(data))
			return null;
		
		if (data == "0")
			return null;
		
		// Indexing the string literal yields the single char ',' for Split.
		string[] ar = data.Split( "," [0] );
		
		int count = ar.Length / 2;
		System.Collections.Generic.KeyValuePair<int, int>[] obtained = new System.Collections.Generic.KeyValuePair<int, int>[count];
		
		for ( int i = 0; i < count; ++ i ) {
			int itemID = System.Convert.ToInt32( ar[i * 2] );
			int indexCount = System.Convert.ToInt32(ar[i * 2 + 1]);
			obtained[i] = new System.Collections.Generic.KeyValuePair<int, int>(itemID, indexCount);
		}
		
		return obtained;
	}
	#region DEFAULT ICON
	
	private const string DEFAULT_BOW_ICON = "IconBowBig";
	private const string DEFAULT_ARROW_ICON = "IconArrowBig";
	private const string DEFAULT_SCOPE_ICON = "IconScopeBig";
	private const string DEFAULT_ARM_ICON = "IconArmBig";
	private const string DEFAULT_WIND_ICON = "IconWindBig";
	private const string DEFAULT_TARGETCLOSE_ICON = "IconZoomBig";
	private const string DEFAULT_CHIP_ICON = "IconChipBig";
	private const string DEFAULT_CASH_ICON = "IconCashBig";
	private const string DEFAULT_HEART_ICON = "IconHeartBig";
	private const string DEFAULT_TICKET_ICON = "IconTicketBig";
	
	/// <summary>
	/// Default Item Icon.
	/// </summary>
	public static string GetDefaultItemIconName(TableHeader.Enum_ItemType type, TableHeader.Enum_EquipType equip_type = TableHeader.Enum_EquipType.Bow) {
		// Maps Cash, Chip and Stamina to their big icons, with Stamina using the ticket icon.
		// Equipment gets one icon per equip type, with Bow as the default. Any other item or equip
		// type returns an empty string.
		string item_icon_name = string.Empty;
		
		switch( type ) {
		case TableHeader.Enum_ItemType.Cash:	item_icon_name = CommonDefines.DEFAULT_CASH_ICON;	break;
		case TableHeader.Enum_ItemType.Chip:	item_icon_name = CommonDefines.DEFAULT_CHIP_ICON;	break;
		case TableHeader.Enum_ItemType.Stamina: item_icon_name = CommonDefines.DEFAULT_TICKET_ICON;	break;
		case TableHeader.Enum_ItemType.Equipment: {
			switch (equip_type) {
			case TableHeader.Enum_EquipType.Arm:  		item_icon_name = CommonDefines.DEFAULT_ARM_ICON;	break;
			case TableHeader.Enum_EquipType.Arrow:		item_icon_name = CommonDefines.DEFAULT_ARROW_ICON;	break;
			case TableHeader.Enum_EquipType.Bow: 		item_icon_name = CommonDefines.DEFAULT_BOW_ICON;	break;
			case TableHeader.Enum_EquipType.Crosshair:	item_icon_name = CommonDefines.DEFAULT_SCOPE_ICON;	break;
			}	} break;
		}
		
		return item_icon_name;
	}
	
	/// <summary>
	/// Only BringTargetClose and WindBreak have icons; every other effect type returns an empty
	/// string.
	/// </summary>
	public static string GetDefaultItemIconName(TableHeader.Enum_EffectType effect_type){
		string item_icon_name = string.Empty;
		
		switch( effect_type ) {	
		case TableHeader.Enum_EffectType.BringTargetClose: 	item_icon_name = CommonDefines.DEFAULT_TARGETCLOSE_ICON;	break;
		case TableHeader.Enum_EffectType.WindBreak:  		item_icon_name = CommonDefines.DEFAULT_WIND_ICON;	break;
		default : item_icon_name = string.Empty; break;
		}
		
		return item_icon_name;
	}
	
	
	#endregion
	#region DEFAULT ICON
	
	private const string DEFAULT_BOW_ICON_SMALL = "IconBow";
	private const string DEFAULT_ARROW_ICON_SMALL = "IconArrow";
	private const string DEFAULT_SCOPE_ICON_SMALL = "IconScope";
	private const string DEFAULT_ARM_ICON_SMALL = "IconArm";
	private const string DEFAULT_WIND_ICON_SMALL = "IconWind";
	private const string DEFAULT_TARGETCLOSE_ICON_SMALL = "IconZoom";
	private const string DEFAULT_CHIP_ICON_SMALL = "IconChip";
	private const string DEFAULT_CASH_ICON_SMALL = "IconCash";
	private const string DEFAULT_HEART_ICON_SMALL = "IconHeart";
	private const string DEFAULT_TICKET_ICON_SMALL = "IconTicket";
	
	/// <summary>
	/// Default Item Icon.
	/// </summary>
	public static string GetDefaultItemSmallIconName(TableHeader.Enum_ItemType type, TableHeader.Enum_EquipType equip_type = TableHeader.Enum_EquipType.Bow) {
		// Uses the same mapping as GetDefaultItemIconName, but with the small names that lack the
		// Big suffix.
		string item_icon_name = string.Empty;
		
		switch( type ) {
		case TableHeader.Enum_ItemType.Cash:	item_icon_name = CommonDefines.DEFAULT_CASH_ICON_SMALL;	break;
		case TableHeader.Enum_ItemType.Chip:	item_icon_name = CommonDefines.DEFAULT_CHIP_ICON_SMALL;	break;
		case TableHeader.Enum_ItemType.Stamina: item_icon_name = CommonDefines.DEFAULT_TICKET_ICON_SMALL;	break;
		case TableHeader.Enum_ItemType.Equipment: {
			switch (equip_type) {
			case TableHeader.Enum_EquipType.Arm:  		item_icon_name = CommonDefines.DEFAULT_ARM_ICON_SMALL;	break;
			case TableHeader.Enum_EquipType.Arrow:		item_icon_name = CommonDefines.DEFAULT_ARROW_ICON_SMALL;	break;
			case TableHeader.Enum_EquipType.Bow: 		item_icon_name = CommonDefines.DEFAULT_BOW_ICON_SMALL;	break;
			case TableHeader.Enum_EquipType.Crosshair:	item_icon_name = CommonDefines.DEFAULT_SCOPE_ICON_SMALL;	break;
			}	} break;
		}
		
		return item_icon_name;
	}
	
	/// <summary>
	/// Small-icon counterpart of the effect overload: the same two effects are mapped, and any
	/// other effect returns an empty string.
	/// </summary>
	public static string GetDefaultItemSmallIconName(TableHeader.Enum_EffectType effect_type){
		string item_icon_name = string.Empty;
		
		switch( effect_type ) {	
		case TableHeader.Enum_EffectType.BringTargetClose: 	item_icon_name = CommonDefines.DEFAULT_TARGETCLOSE_ICON_SMALL;	break;
		case TableHeader.Enum_EffectType.WindBreak:  		item_icon_name = CommonDefines.DEFAULT_WIND_ICON_SMALL;	break;
		default : item_icon_name = string.Empty; break;
		}
		
		return item_icon_name;
	}
	
	
	#endregion


	#endregion
	
	#region PUBLIC
	public static float GetShootoffDistance(ushort length) {
		// Converts a ushort length to a distance by a fixed divisor, so 335 gives about 10.
		return length / 33.516483f;
	}
	
	public static string GetStreamingAssetResourceFolder() {
		StringBuilder sb = new StringBuilder();
		string tmpStr = Application.streamingAssetsPath;
		
		if (tmpStr.Contains("file://") == false)
			sb.Append("file://");

		sb.AppendFormat("{0}{1}", tmpStr, System.IO.Path.DirectorySeparatorChar);
		
		return sb.ToString();
	}	
	#endregion
	
	public enum ResultType {
		Win = 0,
		Lose,
		Draw,
	}
	
	public enum FireType {
		None = 0,
		Normal,			// timeout없음
		SetEnd,			// 한세트 종료 예비발
		GameEnd,		// 게임 종료 예비발
		TimeOut,		// timeout으로 인한 시간초과 발사이벤트	
	}
	
	public enum ScoreUpdateArgument {
		None,
		TimeOut,
		X10,		
	}
	
	public enum TimeoutWarningLevel {
		None,
		Level1,
		Level2,
		Level3,
		Level4,
		/// <summary>
		/// CANCEL shares None's value 0.
		/// </summary>
		CANCEL = None,
	}
	
	public enum ScoreGrade {
		None = 0,
		Bronze,
		Silver,
		Gold,
		/// <summary>
		/// ETC, F and Looser are aliases of None, all with value 0.
		/// </summary>
		ETC = None,
		F = None,
		Looser = None,
	}
	
	public enum RewardType {
		LevelUp = 0,
		Single,
		Cheat,
		Rank,
		Period,
		Roulette,
		FaceBook,
		Gift,
		/// <summary>
		/// Tool is pinned to 100, so None after it becomes 101, not 8.
		/// </summary>
		Tool = 100,
		None,
	}
	
	public enum DefaultProfileType {
		Normal = 0,
		Facebook_Man,
		Facebook_Woman,
	}	
	
	public enum RelayProtocol {
		None = 0,
		OnFire,
		OnTimeOut,
		OnNextShot,
		OnChangeTeam,
		OnRoundEnd,
		/// <summary>
		/// OnRoundStart is pinned to 9, so values 6 to 8 have no name here, and OnPull follows as
		/// 10. Relay takes its value from the network request protocol enum.
		/// </summary>
		OnRoundStart = 9,
		OnPull,
		Relay = (int)NetworkCommon.C2GSProtocol.RelayRequest,
	} 
	
	
	/// <summary>
	/// 타겟 애니메이션 State번호개념 :0: Idle, 1:reaction, 2:hit, 3:death
	/// </summary>
	public enum TargetObjAniState
	{
		idle = 0,
		reaction,
		hit,
		death
	}
	
	/// <summary>
	/// 슈팅레이스 타겟 성격
	/// </summary>
	public enum TargetAttribs 
	{
		/// <summary>
		/// The values are powers of two, so attributes combine as bit flags; for example, IsTrap
		/// with IsPenetrative gives 5.
		/// </summary>
		None = 0,
		IsTrap = 1,
		IsInactiveInDeath = 2,
		IsPenetrative = 4,
		IsDeathRevival = 8
	};
	
	public enum TutorialType { None = 0, Normal, MultiTouch }
	
	[Serializable]
	public enum MessageType { OK = 0, OKCANCEL, Quit }
	
	public delegate void VoidDelegate();
	public delegate void Int1Delegate(int arg);
	
	/// <summary>
	/// Three entries in bronze, silver and gold order, indexed from 0.
	/// </summary>
	public static AttachedSoundData[] SOUND_GRADE_SE= new AttachedSoundData[]{
		AttachedSoundData.SE_BRONZEMEDALCLEAR,
		AttachedSoundData.SE_SILVERMEDALCLEAR,
		AttachedSoundData.SE_GOLDMEDALCLEAR
	};
	
	/// <summary>
	/// Index 0 is None and index n holds the clip named for n, up to 16, so a value from 0 to 16
	/// indexes the array directly.
	/// </summary>
	public static AttachedSoundData[] SOUND_SCORE_SE= new AttachedSoundData[]{
		AttachedSoundData.None,
		AttachedSoundData.VO_1,
		AttachedSoundData.VO_2,
		AttachedSoundData.VO_3,
		AttachedSoundData.VO_4,
		AttachedSoundData.VO_5,
		AttachedSoundData.VO_6,
		AttachedSoundData.VO_7,
		AttachedSoundData.VO_8,
		AttachedSoundData.VO_9,
		AttachedSoundData.VO_10,
		AttachedSoundData.VO_11,
		AttachedSoundData.VO_12,
		AttachedSoundData.VO_13,
		AttachedSoundData.VO_14,
		AttachedSoundData.VO_15,
		AttachedSoundData.VO_16
	};
	
	/// <summary>
	/// Same layout as SOUND_SCORE_SE, using the POINT clips.
	/// </summary>
	public static AttachedSoundData[] SOUND_POINTSCORE_SE= new AttachedSoundData[]{
		AttachedSoundData.None,
		AttachedSoundData.VO_1POINT,
		AttachedSoundData.VO_2POINT,
		AttachedSoundData.VO_3POINT,
		AttachedSoundData.VO_4POINT,
		AttachedSoundData.VO_5POINT,
		AttachedSoundData.VO_6POINT,
		AttachedSoundData.VO_7POINT,
		AttachedSoundData.VO_8POINT,
		AttachedSoundData.VO_9POINT,
		AttachedSoundData.VO_10POINT,
		AttachedSoundData.VO_11POINT,
		AttachedSoundData.VO_12POINT,
		AttachedSoundData.VO_13POINT,
		AttachedSoundData.VO_14POINT,
		AttachedSoundData.VO_15POINT,
		AttachedSoundData.VO_16POINT
	};
	
	
	/// <summary>
	/// Android and iPhone players get fixed store labels; any other platform returns its
	/// RuntimePlatform name.
	/// </summary>
	public static string MarketType() {
		switch (Application.platform) {
		case RuntimePlatform.Android:
			return "Google";
		case RuntimePlatform.IPhonePlayer:
			return "Apple";
		default:
			return Application.platform.ToString();
		}
	}
	
	/// <summary>
	/// Reads android_id from Settings.Secure through the Java bridge, using the current activity's
	/// content resolver. If any step throws, the empty string is returned.
	/// </summary>
	public static string DeviceID() {

		string uuid = string.Empty;

		try 
		{
			// ANDROID
			// ORIGINAL android id
			AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
			
			AndroidJavaObject contentResolver = currentActivity.Call<AndroidJavaObject>("getContentResolver");
			
			AndroidJavaClass secure = new AndroidJavaClass("android.provider.Settings$Secure");  
			uuid = secure.CallStatic<string>("getString", contentResolver, "android_id");  
		}
		catch 
		{
			// simulator access will cause exception 
		}

		return uuid;
	}
}
