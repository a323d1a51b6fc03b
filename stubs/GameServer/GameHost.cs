// Stand-in for the game's servers (not rebuilt): the game server. Its messages are the game's own
// Pack_* classes and records (Player, GameItem, PlayHistory, SingleHistory, RankUserItem) written by
// Packable and PacketHelper. This file holds the connections, registration, the pushes the client
// waits for and the account requests; the other jobs are in GameHost.*.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Nettention.Proud;
using NetworkCommon;
using TableHeader;

namespace StandInServer
{
    partial class GameHost : RmiStub
    {
        /// <summary>
        /// The refusal of a request the client checks only for success (ErrCode names no want of
        /// chips or cash, no unpaid receipt and no unknown id); every code but None fails it there.
        /// </summary>
        public const ErrCode Refused = (ErrCode)100;
        static readonly TimeSpan PongInterval = TimeSpan.FromSeconds(5);

        internal class Session
        {
            public HostID host;
            public PlayerState p;
            public Seat seat;
            public DateTime lastPong;
        }

        readonly GameServer _server;
        readonly NetServer _net = new NetServer();
        readonly RmiProxy _proxy = new RmiProxy();
        readonly Dictionary<HostID, Session> _sessions = new Dictionary<HostID, Session>();
        Tables T { get { return _server.Tables; } }
        PlayerStore Players { get { return _server.Players; } }

        public GameHost(GameServer server)
        {
            _server = server;
        }

        public void Start()
        {
            _net.AttachProxy(_proxy);
            _net.AttachStub(this);
            _net.ClientLeaveHandler = (host, error) => Disconnected(host);
            _net.Start(_server.GamePort, new Nettention.Proud.Guid(VersionValues.ProtocolGuid));
        }

        public void Stop() { _net.Stop(); }

        public void Frame()
        {
            _net.FrameMove();
            MatchFrame();
        }

        public override bool ProcessReceivedMessage(ReceivedMessage pa, object hostTag)
        {
            Message m = pa.ReadOnlyMessage;
            m.ReadOffset = 0;
            RmiID id;
            if (!m.Read(out id))
                return true;
            Session s;
            _sessions.TryGetValue(pa.RemoteHostID, out s);
            try
            {
                if (s != null)
                    Dispatch(s, id, m);
                else if (id == C2GSProtocol.RegistRequest)
                    Regist(pa.RemoteHostID, Read<Pack_FrontServerRegist>(m));
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("GameServer {0} from host {1}: {2}", id, pa.RemoteHostID, e);
            }
            if (s != null)
                Players.Save(s.p);
            return true;
        }

        void Dispatch(Session s, RmiID id, Message m)
        {
            switch (id)
            {
                case C2GSProtocol.PingRequest: Ping(s); break;
                case C2GSProtocol.ChangeNickName: ChangeNickName(s, Read<Pack_String>(m)); break;
                case C2GSProtocol.RequestStamina: RequestStamina(s); break;
                case C2GSProtocol.AccountAttachFaceBook: Send(s, GS2CProtocol.AccountAttachResult, new Pack_AttachResult { code = Refused, guidKey = "" }); break;
                case C2GSProtocol.PurchaseItem: Purchase(s, Read<Pack_Purchase>(m)); break;
                case C2GSProtocol.UseItem: UseItem(s, Read<Pack_Int32>(m).integer); break;
                case C2GSProtocol.RecoverItem: Recover(s, Read<Pack_Int32>(m).integer); break;
                case C2GSProtocol.EquipItem: Equip(s, Read<Pack_ListInt32>(m).list); break;
                case C2GSProtocol.AutoRecoverUpdate: AutoRecover(s, Read<Pack_ItemUpdate>(m)); break;
                case C2GSProtocol.UseItemCancel: UseItemCancel(s, Read<Pack_Int32>(m).integer); break;
                case C2GSProtocol.RequestRoulette: Roulette(s, Read<Pack_RequestRoulette>(m).requestType); break;
                case C2GSProtocol.RecvGift: RecvGift(s, Read<Pack_Int64>(m).bigInt); break;
                case C2GSProtocol.RecvPeriodReward: RecvPeriodReward(s, Read<Pack_Int32>(m).integer); break;
                case C2GSProtocol.SingleStart: SingleStart(s, Read<Pack_SingleStart>(m)); break;
                case C2GSProtocol.SingleEndResult: SingleEnd(s, Read<Pack_SingleEndResult>(m).flag); break;
                case C2GSProtocol.SAGAStart: Send(s, GS2CProtocol.SAGAStartResult); break;
                case C2GSProtocol.SAGAEnd: Send(s, GS2CProtocol.SAGAEndResult); break;
                case C2GSProtocol.SAGAStartVer2: SagaStart(s, Read<Pack_SAGAStartVer2>(m)); break;
                case C2GSProtocol.SAGAEndVer2: SagaEnd(s, Read<Pack_SAGAEndVer2>(m).eRewardType); break;
                case C2GSProtocol.MatchEnterRequest: MatchEnter(s, Read<Pack_MatchRequest>(m).pvpTableID); break;
                case C2GSProtocol.MatchEnterCancel: MatchCancel(s); break;
                case C2GSProtocol.ReadyToMatch: MatchReady(s); break;
                case C2GSProtocol.MatchLeave: MatchLeave(s); break;
                case C2GSProtocol.HitRequest: if (s.seat != null) Shot(s.seat, Read<Pack_HitRequest>(m).hit); break;
                case C2GSProtocol.ReMatchRequest: Rematch(s); break;
                case C2GSProtocol.StartCheckTimeOut: StartCheckTimeOut(s); break;
                case C2GSProtocol.RoundSync: RoundSync(s); break;
                case C2GSProtocol.HitSingleRequest: if (s.seat != null) Shot(s.seat, new HitSync { distanceFromCenter = ushort.MaxValue, shotedList = Read<Pack_SingleHitRequest>(m)._hitList }); break;
                case C2GSProtocol.PvPStageUserCountRequest: UserCount(s); break;
                case C2GSProtocol.RelayRequest: Relay(s, m); break;
                case C2GSProtocol.RankProperties: Send(s, GS2CProtocol.RankPropertiesResult, RankProperties()); break;
                case C2GSProtocol.PeriodRankInfos: RankRecords(s, Read<Pack_RankInfo>(m)); break;
                case C2GSProtocol.MyRankItem: MyRecord(s); break;
            }
        }

        static T Read<T>(Message m)
        {
            m.ReadOffset = 2;
            return (T)PacketHelper.ToPacket(typeof(T), m);
        }

        void Send(HostID host, RmiID id, Message m)
        {
            _proxy.RmiSend(new[] { host }, RmiContext.ReliableSend, m, id.ToString(), id);
        }

        void Send(Session s, RmiID id, Packable packet = null)
        {
            Send(s.host, id, packet == null ? PacketHelper.ToMessage(id) : packet.GetMessage(id));
        }

        /// <summary>
        /// One of the client's records with its protected fields set: each property of values sets
        /// the field of the same name with "_" before it.
        /// </summary>
        static T Make<T>(object values) where T : new()
        {
            var obj = new T();
            foreach (PropertyInfo property in values.GetType().GetProperties())
                typeof(T).GetField("_" + property.Name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(obj, property.GetValue(values));
            return obj;
        }

        #region Registration and pushes
        void Regist(HostID host, Pack_FrontServerRegist q)
        {
            PlayerState p = Players.Find(q.playerID);
            bool ok = p != null && !string.IsNullOrEmpty(p.instantKey) && p.instantKey == q.guid;
            var s = new Session { host = host, p = p };
            if (ok)
            {
                // The player's earlier session hears why (DisconnectedNotify), and its client
                // disconnects itself; the server lets it go at once.
                foreach (Session old in _sessions.Values.Where(o => o.p == p).ToList())
                {
                    Send(old, GS2CProtocol.DisconnectedNotify, new Pack_ErrCode { errCode = ErrCode.Duplicated_Auth });
                    Disconnected(old.host);
                }
                _sessions[host] = s;
                Players.UpdateStamina(p);
                SettleRanks(p);
                // The player and the items come before the result: a returning client's Login, on
                // the result, makes the equipped gear from them.
                PushPlayer(s);
                foreach (ItemState item in p.items)
                    PushItem(s, item);
            }
            Send(s, GS2CProtocol.RegistResult, new Pack_FrontServerRegistResult { ticks = DateTime.UtcNow.Ticks, code = ok ? ErrCode.None : ErrCode.ID_OR_Key_MisMatch });
            if (!ok)
                return;
            foreach (int type in Enum.GetValues(typeof(Enum_PlayHistoryType)))
                PushHistory(s, p, type, GS2CProtocol.PvPHistoryData);
            PushSingle(s);
            Send(s, GS2CProtocol.GiftInfos, new Pack_Gift { list = p.gifts });
            PushPeriodRewards(s, T.RewardCenter.Keys);
            Send(s, GS2CProtocol.RankPropertiesResult, RankProperties());
            Send(s, GS2CProtocol.PropertyUpdateAvailableInfo, new Pack_Bool { flag = true });
            Players.Save(p);
        }

        Player MakePlayer(PlayerState p, int team = 0, int aiLevel = 0)
        {
            return Make<Player>(new
            {
                sessionID = p.id, stamina = p.stamina, staminaTime = new DateTime(p.staminaTime), accountLevel = (sbyte)0,
                country = p.country, dbNickName = p.nickname, level = p.level, exp = p.exp, chip = p.chip, cash = p.cash,
                equipIdList = new List<int>(p.equip), aiLevel = aiLevel, teamIndex = team, fbUserId = p.fbUserId,
            });
        }

        void PushPlayer(Session s)
        {
            Send(s.host, GS2CProtocol.PlayerData, MakePlayer(s.p, s.seat != null ? s.seat.team : 0).GetMessage(GS2CProtocol.PlayerData, ePackableLayer.Detail));
        }

        void PushItem(Session s, ItemState item)
        {
            var record = Make<GameItem>(new { id = item.id, tableId = item.table, durablePoint = item.dur, isAutoRecover = item.auto });
            Send(s.host, GS2CProtocol.GameItemData, record.GetMessage(GS2CProtocol.GameItemData, ePackableLayer.Detail));
        }

        void PushHistory(Session s, PlayerState p, int type, RmiID id)
        {
            int[] counts;
            if (!p.histories.TryGetValue(type, out counts))
                counts = new int[2];
            var record = Make<PlayHistory>(new { id = (long)type, type = (byte)type, firstCount = counts[0], secondCount = counts[1] });
            Send(s.host, id, record.GetMessage(id, ePackableLayer.Simple));
        }

        void PushSingle(Session s)
        {
            StartChallengePeriod(s.p);
            var record = Make<SingleHistory>(new { id = (long)Enum_SinglePlayType.Challenge, type = (byte)Enum_SinglePlayType.Challenge, periodKey = s.p.challengePeriod, rewardList = new List<byte>(s.p.challenge) });
            Send(s.host, GS2CProtocol.SingleHistoryData, record.GetMessage(GS2CProtocol.SingleHistoryData, ePackableLayer.Detail));
        }

        void PushPeriodRewards(Session s, IEnumerable<int> tableIds)
        {
            var list = tableIds.Select(id =>
            {
                long last;
                s.p.periodRewards.TryGetValue(id, out last);
                return Make<PeriodRewardItem>(new { tableID = id, lastUpdatedTime = new DateTime(last) });
            });
            Send(s, GS2CProtocol.PeriodRewardItemList, new Pack_PeriodRewardItem { list = list.ToList() });
        }

        /// <summary>
        /// Pushes what a change touched: its items, the player, the challenge history.
        /// </summary>
        void Push(Session s, Change change)
        {
            foreach (ItemState item in change.items)
                PushItem(s, item);
            if (change.player || change.items.Count > 0)
                PushPlayer(s);
            if (change.single)
                PushSingle(s);
        }
        #endregion

        #region Account
        void Ping(Session s)
        {
            // The client answers each pong with a ping: pongs are paced so the two don't loop.
            if (DateTime.UtcNow - s.lastPong < PongInterval)
                return;
            s.lastPong = DateTime.UtcNow;
            Send(s, GS2CProtocol.PongRequest);
        }

        void RequestStamina(Session s)
        {
            Players.UpdateStamina(s.p);
            Send(s, GS2CProtocol.ResultStamina, new Pack_ErrCode { errCode = ErrCode.None });
            PushPlayer(s);
        }

        void ChangeNickName(Session s, Pack_String q)
        {
            string name = (q.str ?? "").Trim();
            bool ok = name.Length > 0 && name.Length <= 16;
            if (ok)
                s.p.nickname = name;
            Send(s, GS2CProtocol.ChangeNickNameResult, new Pack_ErrCode { errCode = ok ? ErrCode.None : Refused });
            PushPlayer(s);
        }

        void Disconnected(HostID host)
        {
            Session s;
            if (!_sessions.TryGetValue(host, out s))
                return;
            MatchCancel(s, false);
            if (s.seat != null)
                MatchLeave(s);
            _sessions.Remove(host);
            Players.Save(s.p);
        }
        #endregion
    }
}
