using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Nettention.Proud;
using NetworkCommon;
using StandInServer;
using TableHeader;
using UnityEngine;
using Xunit;

/// <summary>
/// The program's start as the host runs it: PreSplash, the title's version check, downloads and
/// login against the stand-in server, the in-app check, then the Main scene's main menu; and what
/// starts it again. Each test starts and ends on the main menu.
/// </summary>
public class StartTests : IClassFixture<StartTests.Started>
{
	const int MaxFrames = 900;	// 30 seconds of real time

	/// <summary>
	/// A device that played the tutorial, started against a server of its own, its login pressed:
	/// a new player on the main menu. The localization version's URL, as the checker asked it
	/// through the URL rewrite, is kept with whether the checker was up then.
	/// </summary>
	public class Started : IDisposable
	{
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "start-tests-" + System.Guid.NewGuid().ToString("N"));
		readonly string m_dataPath = EngineHost.DataPath;
		public GameServer Server;
		public string VersionAsked;
		public bool CheckerUp;

		public Started()
		{
			EngineHost.DataPath = Path.Combine(Folder, "device");
			TestRun.NewWorld();
			Server = TestRun.StartServer(Folder);
			EngineHost.RealTime = true;
			Singleton<LocalData>.Instance.SaveBool(LocalData.DataType.TutorialComplete, true);
			Func<string, string> local = GameServer.LocalUrl(Server.HttpPort);
			Program.Boot(url =>
			{
				if (url.Contains("/version.html"))
					(VersionAsked, CheckerUp) = (local(url), VolatileMonoSingleton<LocalizationVersionChecker>.Instance_noneCreate != null);
				return local(url);
			});
			LobbyTests.Wait("Title/btnLogin");
			LobbyTests.Click("Title/btnLogin");
			LobbyTests.Wait("PanelModeSelect");
		}

		/// <summary>
		/// The account as the server keeps it.
		/// </summary>
		public PlayerState Account()
		{
			return JsonSerializer.Deserialize<PlayerState>(File.ReadAllText(AccountFile()), Json);
		}

		static readonly JsonSerializerOptions Json = new JsonSerializerOptions { IncludeFields = true };

		string AccountFile() => Path.Combine(Folder, "server", Singleton<LocalData>.Instance.LoadString(LocalData.DataType.PlayerID, "") + ".json");

		// The server stops and starts again on its ports, with its players (the account changed meanwhile).
		public void Restart(Action<PlayerState> change)
		{
			Server.Stop();
			PlayerState account = Account();
			change(account);
			File.WriteAllText(AccountFile(), JsonSerializer.Serialize(account, Json));
			Server = new GameServer(Server.HttpPort, Server.VersionPort, Server.GamePort, Server.DataFolder);
			Server.Start();
		}

		public void Dispose()
		{
			TestRun.EndWorld(Server, Folder, m_dataPath);
		}
	}

	readonly Started m_started;

	public StartTests(Started started)
	{
		m_started = started;
	}

	[Fact]
	public void Start_DeviceThatPlayedTheTutorial_ShowsTheServersAccountOnTheMainMenu()
	{
		// The account as the server keeps it: the new player it registered.
		PlayerState account = m_started.Account();
		Assert.True(account.chip > 0);
		Assert.Equal(account.level.ToString(), Label("labelLv"));
		Assert.Equal(account.chip.ToString("#,0"), Label("labelChip"));
		Assert.Equal(account.cash.ToString("#,0"), Label("labelCash"));
		Assert.StartsWith(account.stamina + "/", Label("labelTicket"));
		// The device keeps the account for its next start; the client has the account's items.
		Assert.Equal((account.id.ToString(), account.key), (Singleton<LocalData>.Instance.LoadString(LocalData.DataType.PlayerID, ""),
			Singleton<LocalData>.Instance.LoadString(LocalData.DataType.PlayerKey, "")));
		Assert.Equal(account.items.Select(i => (i.table, i.dur)).OrderBy(i => i.table),
			Singleton<UserManager>.Instance.LocalUser.Items.Select(i => (i.TableID, i.DurablePoint)).OrderBy(i => i.TableID));
	}

	[Fact]
	public void Start_LocalizationVersion_AskedOfTheServer_KeepsTheShippedTerms()
	{
		// InitScene's connect state had PreSplash's checker ask the version through the rewrite;
		// the server's is the shipped terms' own, so none were imported, and the checker is gone.
		Assert.True(m_started.CheckerUp);
		Assert.StartsWith(GameServer.LocalUrl(m_started.Server.HttpPort)(UrlData.GetLocalVersionUrl()) + "?t=", m_started.VersionAsked);
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<LocalizationVersionChecker>());
		Assert.Equal("1", I2.Loc.LocalizationManager.GetTermTranslation("VersionInfo"));	// the shipped terms' version
	}

	[Fact]
	public void Reset_AfterTheConnectionCloses_AndAfterARefusedLogin_StartsTheFlowAgain()
	{
		string key = Singleton<LocalData>.Instance.LoadString(LocalData.DataType.PlayerKey, "");
		Singleton<LocalData>.Instance.SaveString(LocalData.DataType.PlayerKey, "wrong");
		// The restarted server no longer knows the session: it closes, the main menu's phase resets
		// the app, and the flow starts again, to a login the server refuses. The account has an Oak
		// Bow equipped meanwhile.
		m_started.Restart(account =>
		{
			account.items.Add(new ItemState { id = account.nextItemId++, table = 102, dur = 40 });
			account.equip[0] = 102;
		});
		for (int i = 0; i < 2; i++)
		{
			LobbyTests.Wait("PanelPopupNetMsg/btnTitleOk");
			Assert.Equal("This account cannot be used.", LobbyTests.Label("PanelPopupNetMsg/labelTitleMessage"));
			if (i == 1)
				Singleton<LocalData>.Instance.SaveString(LocalData.DataType.PlayerKey, key);
			// Its OK resets the app again, and the flow starts from the version check.
			LobbyTests.Click("PanelPopupNetMsg/btnTitleOk");
			Assert.True(EngineHost.RunUntil(() => Program.Find("PanelPopupNetMsg/btnTitleOk") == null, MaxFrames));
		}
		LobbyTests.Wait("PanelModeSelect");
		LobbyTests.Home();
		// This device logged in before, so it logs in on the registration's result: with the
		// account's gear, not the first item owned of each kind.
		Assert.Equal(102, Singleton<UserManager>.Instance.LocalUser.playerData.GetEquipGameItem(Enum_EquipType.Bow).TableID);
	}

	[Fact]
	public void TutorialMatch_AfterTheControlTutorial_IsAgainstTheAiOnTheTutorialsStage()
	{
		TableHeader_PvPStageInfo info = TableManager.GetData<TableHeader_PvPStageInfo>(TableManager.TableType.PvPStageInfo, Singleton<TutorialManager>.Instance.GetTutorialPvPID());
		PlayerState before = m_started.Account();
		// The control tutorial's last step has stored it done (as this device has), and PhasePlay
		// hands the tutorial phase the play's result: the new player's match against the AI follows.
		Assert.True(Singleton<LocalData>.Instance.LoadBool(LocalData.DataType.TutorialComplete));
		VolatileMonoSingleton<PhaseManager>.Instance_noneCreate.ChangePhase(CommonDefines.Phase.Tutorial, new KeyValuePair<int, int>(0, 0));
		LobbyTests.Wait("InGamePvPSet");
		LobbyTests.Wait("scriptIngameItem/btnPause");
		Assert.Equal(before.chip - info.EntryFee - info.RentFee, m_started.Account().chip);

		// Its play is a set match's (PvPTests); left from the pause popup, it is in the server's record.
		LobbyTests.Click("scriptIngameItem/btnPause");
		LobbyTests.Wait("PanelPopupPause/btnExit");
		LobbyTests.Click("PanelPopupPause/btnExit");
		LobbyTests.Wait("PanelPVPStageSelect");
		Assert.Equal(before.histories.GetValueOrDefault((int)info.HistoryType, new int[2])[0] + 1, m_started.Account().histories[(int)info.HistoryType][0]);
		Assert.True(Singleton<LocalData>.Instance.LoadBool(LocalData.DataType.TutorialComplete));
		PvPTests.Home();
	}

	static string Label(string name)
	{
		return Program.Find("PanelModeSelect/ItemBarMain(Clone)/" + name).GetComponent<UILabel>().text;
	}
}

/// <summary>
/// The same player's login on a second device, on a start of its own: the first device is let go.
/// </summary>
public class StartDuplicateLoginTests : IClassFixture<StartTests.Started>
{
	readonly StartTests.Started m_started;

	public StartDuplicateLoginTests(StartTests.Started started)
	{
		m_started = started;
	}

	/// <summary>
	/// A second device's link to one of the servers: it sends the game's own packets, as
	/// Authenticator sends them, and keeps the first answer.
	/// </summary>
	sealed class Device : RmiStub
	{
		readonly NetClient m_net = new NetClient();
		readonly RmiProxy m_proxy = new RmiProxy();
		Message m_answer;

		public Device(int port)
		{
			m_net.AttachProxy(m_proxy);
			m_net.AttachStub(this);
			m_net.Connect(new NetConnectionParam { serverIP = "127.0.0.1", serverPort = (ushort)port, protocolVersion = new Nettention.Proud.Guid(VersionValues.ProtocolGuid) });
			Assert.True(EngineHost.RunUntil(() => m_net.GetServerConnectionState(null) == ConnectionState.Connected, 900));
		}

		public override bool ProcessReceivedMessage(ReceivedMessage pa, object hostTag)
		{
			m_answer = m_answer ?? pa.ReadOnlyMessage;
			return true;
		}

		public T Ask<T>(RmiID command, Packable packet)
		{
			m_proxy.RmiSend(new[] { HostID.HostID_Server }, RmiContext.ReliableSend, packet.GetMessage(command), "", command);
			Assert.True(EngineHost.RunUntil(() => { m_net.FrameMove(); return m_answer != null; }, 900));
			m_answer.ReadOffset = 2;
			return (T)PacketHelper.ToPacket(typeof(T), m_answer);
		}
	}

	[Fact]
	public void DuplicateLogin_FirstDeviceShowsSignedInElsewhere_AndQuits()
	{
		// The same player on a second device: the version server authorizes it, the game server registers it.
		string id = Singleton<LocalData>.Instance.LoadString(LocalData.DataType.PlayerID, "");
		Pack_Authorization_Result auth = new Device(m_started.Server.VersionPort).Ask<Pack_Authorization_Result>(C2VSProtocol.AuthRequest,
			new Pack_Authorization { id = id, key = Singleton<LocalData>.Instance.LoadString(LocalData.DataType.PlayerKey, ""), platformType = CommonDefines.MarketType(), language = "English" });
		Pack_FrontServerRegistResult regist = new Device(m_started.Server.GamePort).Ask<Pack_FrontServerRegistResult>(C2GSProtocol.RegistRequest,
			new Pack_FrontServerRegist { playerID = id, guid = auth.instantGUIDKey, databaseID = auth.databaseID, buildVersion = VersionValues.BuildVersion });
		Assert.Equal(ErrCode.None, regist.code);

		// The first device hears it, lets its session go, and quits on the popup's OK.
		LobbyTests.Wait("PanelPopupQuit/btnTitleOk");
		Assert.Equal(("Signed in elsewhere", "Your account was signed in on another device."), (LobbyTests.Label("PanelPopupQuit/labelTitle"), LobbyTests.Label("PanelPopupQuit/labelTitleMessage")));
		LobbyTests.Click("PanelPopupQuit/btnTitleOk");
		Assert.False(SessionManager.Instance.IsConnected());
		Assert.True(EngineHost.QuitRequested);
	}
}
