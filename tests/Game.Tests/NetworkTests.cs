using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Nettention.Proud;
using NetworkCommon;
using TableHeader;
using UnityEngine;
using Xunit;

/// <summary>
/// The game-server link as the program joins it: packets written by Packable and read back, the
/// ClientSession of SessionManager joined to a NetServer of the ProudNet replacement on this
/// machine, and the frames (GameObjectNetworkFrame, MatchNetworkFrame, RankingManager) that take
/// what the server sends.
/// </summary>
public class NetworkTests
{
	/// <summary>
	/// The server's copy of a player record, whose fields the server fills.
	/// </summary>
	class ServerPlayer : Player
	{
		public ServerPlayer(long id, string nickName, int chip, int teamIndex)
		{
			_sessionID = id;
			_country = "KR";
			_dbNickName = nickName;
			_level = 12;
			_chip = chip;
			_equipIdList.AddRange(new[] { 101, 201 });
			_teamIndex = teamIndex;
			_fbUserId = "";
		}
	}

	/// <summary>
	/// A NetServer of the ProudNet replacement on the loopback address that keeps what the client
	/// sends and sends it messages. The client joins through the program's own connect; EngineHost
	/// frames pump the client (SessionManager.Update → FrameMove), each pump the server too.
	/// </summary>
	sealed class LocalServer : RmiStub, IDisposable
	{
		readonly NetServer _server = new NetServer();
		readonly RmiProxy _proxy = new RmiProxy();
		readonly List<Message> _received = new List<Message>();
		HostID _client;

		public LocalServer(bool versioned = false)
		{
			_server.AttachStub(this);
			_server.AttachProxy(_proxy);
			_server.ClientJoinHandler = id => _client = id;
			_server.Start(0);
			if (versioned)
				SessionManager.Instance.VersionChecked();
			MonoSingleton<Authenticator>.Instance.Connect("127.0.0.1", (ushort)_server.Port);
			// On joining, the client sends its version check (or, once versioned, its registration).
			Assert.True(Pump(() => _received.Count > 0));
		}

		public override bool ProcessReceivedMessage(ReceivedMessage pa, object hostTag)
		{
			_received.Add(pa.ReadOnlyMessage);
			return true;
		}

		public bool Pump(Func<bool> done)
		{
			return EngineHost.RunUntil(() => { _server.FrameMove(); Thread.Sleep(1); return done(); }, 3000);
		}

		public void Send(Message message)
		{
			_proxy.RmiSend(new[] { _client }, RmiContext.ReliableSend, message, "", 0);
		}

		/// <summary>
		/// The first message of the command the client sent, read after its RmiID.
		/// </summary>
		public Message Take(RmiID command)
		{
			Message found = null;
			Pump(() => (found = _received.FirstOrDefault(m => { m.ReadOffset = 0; RmiID id; m.Read(out id); return id == command; })) != null);
			Assert.NotNull(found);
			_received.Remove(found);
			return found;
		}

		public T Take<T>(RmiID command)
		{
			return (T)PacketHelper.ToPacket(typeof(T), Take(command));
		}

		public void Dispose()
		{
			SessionManager.Instance.Disconnect();
			_server.Stop();
		}
	}

	[Fact]
	public void PlayerRecord_IsReadBackAtTheLayerItWasWritten()
	{
		Player client = new Player();
		client.SetMessage(new ServerPlayer(7, "Robin", 900, 1).GetMessage(GS2CProtocol.PlayerData, ePackableLayer.Detail));
		Assert.Equal((7L, "Robin", 12, 900, 1), (client.SessionID, client.NickName, client.Level, client.Chip, client.TeamIndex));
		Assert.Equal(new[] { 101, 201 }, client.EquipIdList);

		// A Simple record carries no Detail fields: the client keeps its team.
		client.SetMessage(new ServerPlayer(7, "Robin", 400, 0).GetMessage(GS2CProtocol.PlayerData, ePackableLayer.Simple));
		Assert.Equal((400, 1), (client.Chip, client.TeamIndex));

		// A plain packet's null strings go out empty: the fields after them still line up.
		Message regist = new Pack_FrontServerRegist { buildVersion = "1.2", databaseID = 3 }.GetMessage(C2GSProtocol.RegistRequest);
		RmiID command;
		regist.Read(out command);
		Pack_FrontServerRegist read = (Pack_FrontServerRegist)PacketHelper.ToPacket(typeof(Pack_FrontServerRegist), regist);
		Assert.Equal(("", "1.2", 3), (read.guid, read.buildVersion, read.databaseID));
	}

	[Fact]
	public void ClientSession_JoinsALocalServer_SendsItsRegistrationAndTakesTheReply()
	{
		EngineHost.Reset();
		using (LocalServer server = new LocalServer(versioned: true))
		{
			Pack_FrontServerRegist regist = server.Take<Pack_FrontServerRegist>(C2GSProtocol.RegistRequest);
			Assert.Equal(Singleton<VersionManager>.Instance.GetBundleVersion(), regist.buildVersion);

			DateTime serverNow = DateTime.UtcNow.AddHours(5);
			server.Send(new Pack_FrontServerRegistResult { ticks = serverNow.Ticks }.GetMessage(GS2CProtocol.RegistResult));
			Assert.True(server.Pump(() => Math.Abs((Singleton<GlobalData>.Instance.GetServerTime() - serverNow).TotalMinutes) < 1));
		}
	}

	/// <summary>
	/// A lobby screen that shows the local player's chips when player data arrives (the panels take
	/// 1301 at Third, after the data frame).
	/// </summary>
	class ChipScreen : IMessageListener
	{
		public MessageListener Listener { get; private set; }
		public int Shown = -1;

		public ChipScreen()
		{
			Listener = new MessageListener(this);
		}

		[ProtocolMethod(GS2CProtocol.PlayerData, eMethodSequence.Third)]
		void OnLocalPlayerData()
		{
			Shown = Singleton<UserManager>.Instance.LocalUser.playerData.Chip;
		}
	}

	[Fact]
	public void ReceivedMessage_RunsItsHandlersInSequenceOrder()
	{
		EngineHost.Reset();
		Singleton<UserManager>.Instance.ClearAll();
		using (LocalServer server = new LocalServer())
		{
			// The screen registers before the data frame, yet its handler runs after the frame's.
			ChipScreen screen = new ChipScreen();
			// InitScene starts the frame once; its listener goes to this world's SessionManager.
			Singleton<GameObjectNetworkFrame>.Instance.Init();
			Singleton<GameObjectNetworkFrame>.Instance.Listener.AddListener();

			server.Send(new ServerPlayer(7, "Robin", 900, 0).GetMessage(GS2CProtocol.PlayerData, ePackableLayer.Detail));
			Assert.True(server.Pump(() => screen.Shown >= 0));
			Assert.Equal(900, screen.Shown);
		}
	}

	[Fact]
	public void MatchNetworkFrame_HandsTheRivalAndTheMatchInfoToTheMatch()
	{
		EngineHost.Reset();
		Singleton<UserManager>.Instance.ClearAll();
		Singleton<GlobalData>.Instance.game_mode = CommonDefines.GameMode.PvP_Match;
		InGameManager game = new GameObject("InGameManager").AddComponent<InGameManager>();
		using (LocalServer server = new LocalServer(versioned: true))
		{
			Singleton<MatchNetworkFrame>.Instance.Init();
			Singleton<MatchNetworkFrame>.Instance.Listener.AddListener();

			server.Send(new ServerPlayer(9, "Rival", 500, 1).GetMessage(GS2CProtocol.MatchCompetitorInfo, ePackableLayer.Detail));
			server.Send(new Pack_MatchInfo { pvpTableID = 3, randomSeed = 77 }.GetMessage(GS2CProtocol.MatchInfo));
			Assert.True(server.Pump(() => game.GetPvPTableID() == 3));

			UserData rival = Singleton<UserManager>.Instance.RivalUser;
			Assert.Equal((9L, "Rival", 1), (rival.ID, rival.playerData.NickName, rival.playerData.TeamIndex));
			// The rival's equipment comes as table ids only: the items are stand-ins made from them.
			Assert.Equal(new[] { 101, 201 }, rival.Items.Select(item => item.TableID));
		}
	}

	static RankProperty Property(Enum_RankingType type, int period, TimeSpan endsIn)
	{
		return new RankProperty { rankType = type, periodNumber = period, endDateTicks = (Singleton<GlobalData>.Instance.GetServerTime() + endsIn).Ticks };
	}

	[Fact]
	public void RankingManager_AsksForTheCurrentPeriodsRecordsAtMostOnceInTenSeconds()
	{
		EngineHost.Reset();
		using (LocalServer server = new LocalServer(versioned: true))
		{
			Singleton<GameObjectNetworkFrame>.Instance.Init();
			// The properties as GameObjectNetworkFrame takes them from the server (2500).
			RankingManager ranking = new RankingManager();
			ranking.SetRankProperty(new List<RankProperty> { Property(Enum_RankingType.Challenge, 4, TimeSpan.FromDays(-1)), Property(Enum_RankingType.Challenge, 5, TimeSpan.FromDays(6)) });

			Assert.True(ranking.RequestRankRecord(Enum_RankingType.Challenge));
			Assert.False(ranking.RequestRankRecord(Enum_RankingType.Challenge));
			Assert.True(ranking.RequestRankRecord(Enum_RankingType.ArcheryPoint));

			Pack_RankInfo asked = server.Take<Pack_RankInfo>(C2GSProtocol.PeriodRankInfos);
			Assert.Equal((Enum_RankingType.Challenge, 5), (asked.rankType, asked.periodNumber));
			asked = server.Take<Pack_RankInfo>(C2GSProtocol.PeriodRankInfos);
			Assert.Equal((Enum_RankingType.ArcheryPoint, 0), (asked.rankType, asked.periodNumber));
		}
	}

	[Fact]
	public void NeedRankProperty_WhenThePeriodIsMissingAnotherOrOver()
	{
		RankingManager ranking = new RankingManager();
		Assert.True(ranking.NeedRankProperty(Enum_RankingType.Challenge, 5));

		RankProperty current = Property(Enum_RankingType.Challenge, 5, TimeSpan.FromDays(6));
		ranking.SetRankProperty(new List<RankProperty> { current });
		Assert.False(ranking.NeedRankProperty(Enum_RankingType.Challenge, 5));
		Assert.True(ranking.NeedRankProperty(Enum_RankingType.Challenge, 4));

		current.endDateTicks = Singleton<GlobalData>.Instance.GetServerTime().Ticks - 1;
		Assert.True(ranking.NeedRankProperty(Enum_RankingType.Challenge, 5));
	}

	[Fact]
	public void Emoticon_GoesOutAsARelayThatTheMatchPhaseTakesFromTheRival()
	{
		EngineHost.Reset();
		Singleton<UserManager>.Instance.ClearAll();
		Singleton<UserManager>.Instance.LocalUser.playerData.SetMessage(new ServerPlayer(7, "Robin", 900, 0).GetMessage(GS2CProtocol.PlayerData, ePackableLayer.Detail));
		using (LocalServer server = new LocalServer(versioned: true))
		{
			// The match phase's listener, registered as its Enter does.
			PhasePlay play = new GameObject("PhasePlay").AddComponent<PhasePlay>();
			play.Init();
			play.Listener.AddListener();

			Singleton<MatchNetworkFrame>.Instance.RequestPlayEmoticon(Singleton<UserManager>.Instance.LocalUser.ID, 2);
			Message sent = server.Take(C2GSProtocol.RelayRequest);
			byte inner;
			sent.Read(out inner);
			SortedDictionary<eMethodSequence, MethodForm> handlers;
			Assert.True(play.Listener.GetRelayMethodList((RmiID)inner, out handlers));
			Assert.Equal(new object[] { 7L, 2 }, PacketHelper.ToPacket(handlers.Values.Single().ParamTypes, sent));

			// The server relays the rival's emoticon in the same form.
			Message relayed = PacketHelper.ToMessage(GS2CProtocol.RelayResult, inner, 9L, 4);
			server.Send(relayed);
			Assert.True(server.Pump(() => play.Listener.InvokeMessage != null));
		}
	}
}
