/*
 * Groups the RmiID numbers for each message, one class per direction. C2VSProtocol and
 * VS2CProtocol share 5000, 5001 and 10000, while C2GSProtocol and GS2CProtocol number their ids in
 * blocks from 1300 up to 10000. The two directions are separate numbering spaces, so the same
 * number can name different messages, e.g. 1303 is PingRequest one way and PvPHistoryData the
 * other. Each class also has an RmiIDList that holds the lowest and highest id it defines.
 */
using Nettention.Proud;
using UnityEngine;

namespace NetworkCommon
{
    public class C2VSProtocol
    {
        public const RmiID VersionRequest = (RmiID)5000;
        public const RmiID AuthRequest = (RmiID)5001;
        public const RmiID EndRequest = (RmiID)10000;

        /// <summary>
        /// Holds only two entries, the class's first and last ids, 5000 and 10000; AuthRequest at
        /// 5001 lies between them and is not listed. The field is static but not readonly, so the
        /// array can be replaced at run time.
        /// </summary>
        public static RmiID[] RmiIDList = new RmiID[] { (RmiID)5000, (RmiID)10000 };
    }

    public class VS2CProtocol
    {
        public const RmiID VersionResult = (RmiID)5000;
        public const RmiID AuthResult = (RmiID)5001;
        public const RmiID EndResult = (RmiID)10000;

        /// <summary>
        /// Same two bounds as C2VSProtocol.RmiIDList; here the result ids reuse the request numbers
        /// one for one.
        /// </summary>
        public static RmiID[] RmiIDList = new RmiID[] { (RmiID)5000, (RmiID)10000 };
    }

    public class C2GSProtocol
    {
        /// <summary>
        /// Ids run in blocks that the Korean group comments label: 1400 items, 1500 rewards, 1900
        /// single play, 2000 matches and 2500 ranking, with the 1300 block unlabeled. Some numbers
        /// have no name in this class, e.g. 1302, 1305 and 1901.
        /// </summary>
        public const RmiID RegistRequest = (RmiID)1300;
        public const RmiID DataRequest = (RmiID)1301;
        public const RmiID PingRequest = (RmiID)1303;
        public const RmiID ChangeNickName = (RmiID)1304;
        public const RmiID RequestStamina = (RmiID)1306;
        public const RmiID AccountAttachFaceBook = (RmiID)1307;

        //아이템 관련
        public const RmiID PurchaseItem = (RmiID)1400;
        public const RmiID UseItem = (RmiID)1401;
        public const RmiID RecoverItem = (RmiID)1402;
        public const RmiID EquipItem = (RmiID)1403;
        public const RmiID AutoRecoverUpdate = (RmiID)1404;
        public const RmiID UseItemCancel = (RmiID)1405;
        public const RmiID RequestRoulette = (RmiID)1406;

        //보상 관련
        public const RmiID RecvGift = (RmiID)1500;
        public const RmiID RecvPeriodReward = (RmiID)1501;

        //게임 관련
        //싱글
        public const RmiID SingleStart = (RmiID)1900;
        public const RmiID SingleEndResult = (RmiID)1902;
        public const RmiID SAGAStart = (RmiID)1903;
        public const RmiID SAGAEnd = (RmiID)1904;
        /// <summary>
        /// SAGAStartVer2 and SAGAEndVer2 at 1905 and 1906 have no id at the same number in
        /// GS2CProtocol, whose SAGA ids stop at 1904.
        /// </summary>
        public const RmiID SAGAStartVer2 = (RmiID)1905;
        public const RmiID SAGAEndVer2 = (RmiID)1906;


        //대전
        public const RmiID MatchEnterRequest = (RmiID)2000;
        public const RmiID MatchEnterCancel = (RmiID)2001;
        public const RmiID ReadyToMatch = (RmiID)2002;
        public const RmiID MatchLeave = (RmiID)2003;
        public const RmiID HitRequest = (RmiID)2004;
        public const RmiID ReMatchRequest = (RmiID)2005;
        public const RmiID StartCheckTimeOut = (RmiID)2006;
        public const RmiID MatchVerifyConnectionOK = (RmiID)2007;
        public const RmiID RoundSync = (RmiID)2008;
        public const RmiID HitSingleRequest = (RmiID)2009;
        public const RmiID PvPStageUserCountRequest = (RmiID)2010;
        /// <summary>
        /// Paired with GS2CProtocol.RelayResult at the same number, 2099.
        /// </summary>
        public const RmiID RelayRequest = (RmiID)2099;

        //랭킹
        public const RmiID RankProperties = (RmiID)2500;
        public const RmiID PeriodRankInfos = (RmiID)2501;
        public const RmiID MyRankItem = (RmiID)2502;

        public const RmiID Test = (RmiID)9998;
        public const RmiID Cheat = (RmiID)9999;
        public const RmiID EndRequest = (RmiID)10000;

        /// <summary>
        /// Bounds of the class, 1300 and 10000, the same pair as GS2CProtocol.RmiIDList.
        /// </summary>
        public static RmiID[] RmiIDList = new RmiID[] { (RmiID)1300, (RmiID)10000 };
    }

    public class GS2CProtocol
    {
        /// <summary>
        /// The 1300 block follows this class's own sequence, so a reply is not always at its
        /// request's number, e.g. ChangeNickNameResult is 1305 while C2GSProtocol.ChangeNickName is
        /// 1304.
        /// </summary>
        public const RmiID RegistResult = (RmiID)1300;
        public const RmiID PlayerData = (RmiID)1301;
        public const RmiID PvPHistoryData = (RmiID)1303;
        public const RmiID GameItemData = (RmiID)1304;
        public const RmiID ChangeNickNameResult = (RmiID)1305;
        public const RmiID SingleHistoryData = (RmiID)1306;
        public const RmiID ResultStamina = (RmiID)1308;
        public const RmiID PongRequest = (RmiID)1309;
        public const RmiID AccountAttachResult = (RmiID)1310;
        public const RmiID DisconnectedNotify = (RmiID)1311;
        //아이템 관련
        public const RmiID PurchaseItemResult = (RmiID)1400;
        /// <summary>
        /// The item block matches C2GSProtocol one for one from 1400 to 1406, e.g. 1401 UseItem is
        /// answered by 1401 UseItemResult.
        /// </summary>
        public const RmiID UseItemResult = (RmiID)1401;
        public const RmiID RecoverItemResult = (RmiID)1402;
        public const RmiID EquipItemResult = (RmiID)1403;
        public const RmiID AutoRecoverResult = (RmiID)1404;
        public const RmiID UseItemCancelResult = (RmiID)1405;
        public const RmiID ResultRoulette = (RmiID)1406;

        //보상 관련
        public const RmiID RewardEventList = (RmiID)1500;
        /// <summary>
        /// Unlike the item block, reward ids do not share numbers: RecvGift is 1500 the other way,
        /// while 1500 here is RewardEventList and RecvGiftResult is 1502.
        /// </summary>
        public const RmiID GiftInfos = (RmiID)1501;
        public const RmiID RecvGiftResult = (RmiID)1502;
        public const RmiID PeriodRewardItemList = (RmiID)1503;
        public const RmiID PeriodRewardResult = (RmiID)1504;

        //게임 관련
        //단일
        public const RmiID SingleStartResult = (RmiID)1900;
        public const RmiID SingleTimerStartResult = (RmiID)1901;
        public const RmiID SingleEndResult = (RmiID)1902;
        public const RmiID SAGAStartResult = (RmiID)1903;
        public const RmiID SAGAEndResult = (RmiID)1904;

        //대전
        public const RmiID MatchEnterResult = (RmiID)2000;
        public const RmiID MatchEnterCancel = (RmiID)2001;
        public const RmiID MatchCompetitorInfo = (RmiID)2002;
        public const RmiID MatchInfo = (RmiID)2003;
        public const RmiID MatchStart = (RmiID)2004;
        public const RmiID MatchPlayerLeave = (RmiID)2005;
        public const RmiID HitAndTurnSync = (RmiID)2006;
        public const RmiID MatchEnd = (RmiID)2007;
        public const RmiID ReMatchResult = (RmiID)2008;
        public const RmiID MatchVerifyConnection = (RmiID)2009;
        public const RmiID TimeOutPenalty = (RmiID)2010;
        public const RmiID MatchCompetitorHistory = (RmiID)2011;
        public const RmiID CompetitorReMatchrequested = (RmiID)2012;
        public const RmiID CompetitorEquipChanged = (RmiID)2013;
        public const RmiID RoundStart = (RmiID)2014;
        public const RmiID PvPStageUserCountResult = (RmiID)2015;
        public const RmiID RelayResult = (RmiID)2099;


        //랭킹
        public const RmiID RankPropertiesResult = (RmiID)2500;
        /// <summary>
        /// The ranking block matches C2GSProtocol by number for 2500 to 2502; 2503 has no request
        /// at the same number.
        /// </summary>
        public const RmiID PeriodRankInfosResult = (RmiID)2501;
        public const RmiID MyRankItemResult = (RmiID)2502;
        public const RmiID PropertyUpdateAvailableInfo = (RmiID)2503;

        public const RmiID EndResult = (RmiID)10000;

        public static RmiID[] RmiIDList = new RmiID[] { (RmiID)1300, (RmiID)10000 };
    }
}
