/*
 * Turns game enums and system language numbers into the short strings the game's servers expect,
 * and holds the endpoint and packet-key string constants. Each converter is a pure switch with a
 * catch-all default, so an unmatched input still returns a usable token and never throws. The
 * language mapper and the language list share their codes, so every result of the mapper appears
 * in the list.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BraveRix
{	
	public static class ConverteOSType{
		/// <summary>
		/// Only the Android and iOS values get a name. Every other eOSType value falls to
		/// "unknown", and the tokens keep their exact case ("iOS", not "ios").
		/// </summary>
		public static string ToString(eOSType eostype){
			string returnString;
			switch (eostype) {
			case eOSType.eOSType_Android:
				returnString = "android";				
				break;
			case eOSType.eOSType_IOS:
				returnString = "iOS";
				break;
			default:
				returnString = "unknown";
				break;
			}
			return returnString;
		}		
	}

	public static class ConverteStoreType{
		public static string ToString(eStoreType eostype){
			string returnString;
			// Five store values map to fixed lowercase tokens, for example eStoreType_Tstore gives
			// "tstore". Any other value yields "unknown".
			switch (eostype) {
			case eStoreType.eStoreType_Android:
				returnString = "google";				
				break;
			case eStoreType.eStoreType_IOS:
				returnString = "apple";
				break;
			case eStoreType.eStoreType_Tstore:
				returnString = "tstore";
				break;
			case eStoreType.eStoreType_NaverApp:
				returnString = "nstore";
				break;
			case eStoreType.eStoreType_Amazon:
				returnString = "amazon";
				break;
			default:
				returnString = "unknown";
				break;
			}
			return returnString;
		}		
	}

	/// <summary>
	/// strEn and strKo are shared as constants because they serve both as list entries and, for
	/// strEn, as the fallback code in ConvertToLanguageCode.
	/// </summary>
	public class GalnevexServerLanguageCode
	{
		public const string strEn = "En";
		public const string strKo = "Ko";
		
		/// <summary>
		/// Builds a new 36-entry list on each call, with En and Ko first and the rest in
		/// alphabetical order. Callers get their own copy and can change it without touching later
		/// results.
		/// </summary>
		public static List<string> PushLanguageCode()
		{
			List<string> list = new List<string>();
			list.Add(strEn);
			list.Add(strKo);
			list.Add("Af");
			list.Add("Ar");
			list.Add("Ba");
			list.Add("Be");
			list.Add("Bu");
			list.Add("Ca");
			list.Add("Ch");
			list.Add("Cz");
			list.Add("Da");
			list.Add("Du");
			list.Add("Es");
			list.Add("Fa");
			list.Add("Fi");
			list.Add("Fr");
			list.Add("Ge");
			list.Add("Gr");
			list.Add("He");
			list.Add("Hu");
			list.Add("Ic");
			list.Add("In");
			list.Add("It");
			list.Add("Ja");
			list.Add("La");
			list.Add("Li");
			list.Add("No");
			list.Add("Ro");
			list.Add("Ru");
			list.Add("Se");
			list.Add("Sp");
			list.Add("Sw");
			list.Add("Th");
			list.Add("Tu");
			list.Add("Uk");
			list.Add("Vi");
			return list;
		}
		
		/// <summary>
		/// Maps integers 0 to 39 to two-letter codes. Each returned code is also in
		/// PushLanguageCode's list, and every entry of that list can be returned, so the two sets
		/// are equal.
		/// </summary>
		public static string ConvertToLanguageCode(int i32SystemLanguage)
		{
			switch(i32SystemLanguage)
			{
			case 0: return "Af";
			case 1: return "Ar";
			case 2: return "Ba";
			case 3: return "Be";
			case 4: return "Bu";
			case 5: return "Ca";
			case 6: return "Ch";
			case 7: return "Cz";
			case 8: return "Da";
			case 9: return "Du";
			// Besides 10, the values 27, 28, 32, 33 and every value outside 0 to 39 also return
			// strEn. For example, 23 gives "Ko", while 42 or -1 gives "En".
			case 10: return strEn;
			case 11: return "Es";
			case 12: return "Fa";
			case 13: return "Fi";
			case 14: return "Fr";
			case 15: return "Ge";
			case 16: return "Gr";
			case 17: return "He";
			case 18: return "Hu";
			case 19: return "Ic";
			case 20: return "In";
			case 21: return "It";
			case 22: return "Ja";
			case 23: return strKo;
			case 24: return "La";
			case 25: return "Li";
			case 26: return "No";
			case 27: return strEn; //Nynorsk;
			case 28: return strEn; //Polish;
			case 29: return "Ro";
			case 30: return "Ru";
			case 31: return "Se";
			case 32: return strEn; //Chinese;
			case 33: return strEn; //ChineseSimplified;
			case 34: return "Sp";
			case 35: return "Sw";
			case 36: return "Th";
			case 37: return "Tu";
			case 38: return "Uk";
			case 39: return "Vi";
			// The default keeps the method total, so a negative or unknown number still yields a
			// code.
			default: return strEn;
			}
		}
	}
	
	/// <summary>
	/// Endpoint constants for the push, version-check and coupon services. PushToAll differs from
	/// the other push endpoints in port and path shape. The coupon endpoint is split by a KR or EN
	/// suffix.
	/// </summary>
	public class ServerURL
	{
		public const string PushRegistration = "http://push.example/PushService.aspx";
		public const string PushToFriend = "http://push.example/PushToFriend.aspx";
		public const string PushOnOff = "http://push.example/PushOnOff.aspx";
		public const string PushToPeer = "http://push.example/PushToPeer.aspx";
		public const string PushToAll = "http://push.example:6784/App/DirectPushFromApp";

		public const string VersionCheck = "http://resource.example/VersionCheck.aspx";
		
		public const string UseCoupon_KR = "http://coupon.example/UseCoupon_KR.aspx";
		public const string UseCoupon_EN = "http://coupon.example/UseCoupon_EN.aspx";
	}

	/// <summary>
	/// Dictionary key names for request and response payloads. Because they are const strings,
	/// their values are compiled into each caller.
	/// </summary>
	public class BraveRixPacketKey
	{
		/// <summary>
		/// MSG ("MSG") and PushMessage ("msg") differ only in letter case. So do Result and
		/// PurchaseResult, and AppID and appid. Whether they stay distinct depends on the payload
		/// reader comparing case-sensitively.
		/// </summary>
		public const string MSG = "MSG";
		public const string Result = "Result";
		public const string RET = "RET";
		public const string ErrorCode = "ERR";
		public const string GUID = "GUID";
		public const string UID = "UID";
		public const string ToUID = "ToUID";
		public const string Name = "Name";
		public const string RegisterID = "RegID";
		public const string CountryCode = "CountryCode";
		public const string AppID = "AppID";
		public const string OSType = "OSType";
		public const string ResultMessage = "resultmessage";
		public const string LanguageCode = "languagecode";
		public const string ResourceTimeOutCheck = "ResourceTimeOutCheck";
		public const string ResourceTimeOut = "ResourceTimeOut";
		public const string DailyType = "DailyType";
		//push
		public const string PushMessage = "msg";
		public const string PushTextID = "PushTextID";
		public const string PushOnOff = "PushOnOff";
		public const string PushTitle = "PushTitle";
		public const string PushText = "PushText";
		/// <summary>
		/// TransStateID is echoed back unchanged, so the sender can match each reply to its
		/// request.
		/// </summary>
		public const string TransStateID = "TransStateID"; //이 값의 용도는 Flash -> C# -> Flash로 보낼때 값을 확인하는 용도로 쓰인다.
		public const string PushSecretKey = "PushSecretKey";
		public const string PushOSType = "PushOSType";
		public const string PushWebServerStateCheck = "PushWebServerStateCheck";
		public const string PushLanguage = "PushLanguage";
		//store
		//구속 vs 소모
		public const string PurchaseType = "PurchaseType"; // 결제타입(1-구매; 2-소모);
		//Purchase Data
		public const string PurchaseData = "PurchaseData";
		//Purchase Info
		//Subscription
		public const string PurchaseInfo = "PurchaseInfo";
		//purchase 상태검증을 위한 서명
		public const string Signature = "Signature";
		//Purchase Token - 구독상태 확인 에 사용됨
		public const string PurchaseToken = "PurchaseToken";
		public const string StoreType = "StoreType";
		public const string ProductID = "ProductID";
		//android GoBiLL
		//-----------------------------
		public const string PaymentID = "PaymentID";
		//-----------------------------
		//amazon 계정관리를 위한 키
		public const string AmazonUserID = "AmazonUserID";
		//facebook
		public const string FacebookPurchaseStatus = "status";
		/// <summary>
		/// FacebookPurchaseStatus and status further down both hold "status", so they name the same
		/// key in any one payload.
		/// </summary>
		public const string FacebookSignedRequest = "signed_request";
		//naverapp
		public const string ShopID = "ShopID";
		//LG
		public const string PaymentSeq = "paymentSeq";
		//Tstore
		public const string Nonce = "nonce";
		/// <summary>
		/// "result" here and Result ("Result") above are distinct keys only under case-sensitive
		/// lookup.
		/// </summary>
		public const string PurchaseResult = "result";

		public const string ClientVersion = "clientversion";
		public const string GameServerURL = "gameserverurl";
		public const string ResourceVersion = "resourceversion";
		public const string ArrResourceFileURL = "arrresourcefileurl";
		public const string LoginServerURL = "loginserverurl";
		public const string ClosedServerBeginUtcTime = "closedserverbeginutctime";
		public const string ClosedServerEndUtcTime = "closedserverendutctime";
		public const string ClosedServerText = "closedservertext";
		public const string ChattingServerURL = "chattingserverurl";
		public const string BraveRix_ServerType = "servertype";
		
		public const string ArrResourceVersion = "arrresourceversion";

		public const string txid = "txid";
		public const string appid = "appid";
		public const string signdata = "signdata";		
		/// <summary>
		/// Same value as FacebookPurchaseStatus, so using both in one dictionary would collide on
		/// Add.
		/// </summary>
		public const string status = "status";
		public const string detail = "detail";
		public const string message = "message";
		public const string count  = "count";
		public const string product = "product";
		public const string log_time = "log_time";
		public const string product_id = "product_id";
		public const string charge_amount = "charge_amount";
		public const string tid  = "tid";
		public const string detail_pname = "detail_pname";
		public const string bp_info = "bp_info";
		public const string productCode = "productCode";
		
		public const string CouponCode = "couponcode";
		public const string PaidSecretKey = "paidsecretkey";
		public const string IsPresent = "ispresent";
		public const string OpponentUID = "opponentuid";
		public const string OpponentPID = "OpponentPID";

		public const string ArrNoticeURL = "arrnoticeurl";
		public const string NoticeURL = "noticeurl";
		public const string IsRequiredNotice = "isrequirednotice";
	}
}
