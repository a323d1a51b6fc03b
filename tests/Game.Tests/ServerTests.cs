using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NetworkCommon;
using StandInServer;
using TableHeader;
using UnityEngine;
using Xunit;

/// <summary>
/// The client against the game's servers stand-in: the title scene's login, then the shop.
/// </summary>
public class ServerTests : IClassFixture<ServerTests.LoggedIn>
{
	const int MaxFrames = 900;	// 30 seconds of real time

	/// <summary>
	/// A new player logs in as the program does: InitScene checks the version, the server list
	/// leads the Authenticator to the version server, then the game server; the title's login
	/// button is pressed once the client is registered.
	/// </summary>
	public class LoggedIn : IDisposable
	{
		public readonly GameServer Server;
		readonly string m_folder = Path.Combine(Path.GetTempPath(), "server-tests-" + Guid.NewGuid().ToString("N"));
		readonly string m_dataPath = EngineHost.DataPath;

		public LoggedIn()
		{
			EngineHost.DataPath = Path.Combine(m_folder, "client");	// a device that never ran the game
			TestRun.NewWorld();
			Server = TestRun.StartServer(m_folder);
			EngineHost.RewriteUrl = GameServer.LocalUrl(Server.HttpPort);
			EngineHost.RealTime = true;

			// The Splash scene: InitScene and the title panel it drives.
			Transform title = new GameObject("InitScene").AddComponent<InitScene>().transform.Find("scriptTitle");
			title.name = "Title";
			GameObject login = title.Find("btnLogin").gameObject;
			// The title hides the button while it connects and shows it on the registration.
			Assert.True(EngineHost.RunUntil(() => Authenticator.Instance_noneCreate != null && login.activeSelf, MaxFrames));
			UICamera.Click(login);
			// The rank properties come last of what the server pushes after the registration.
			Assert.True(EngineHost.RunUntil(() => Singleton<RankingManager>.Instance.GetRankProperty().Count > 0, MaxFrames));
		}

		public void Dispose()
		{
			TestRun.EndWorld(Server, m_folder, m_dataPath);
		}
	}

	/// <summary>
	/// Collects the purchase results as the shop's panels receive them.
	/// </summary>
	class PurchaseResults : IMessageListener
	{
		public MessageListener Listener { get; private set; }
		public readonly List<Pack_PurchaseItems> Results = new List<Pack_PurchaseItems>();

		public PurchaseResults() { Listener = new MessageListener(this); }

		[ProtocolMethod(GS2CProtocol.PurchaseItemResult, eMethodSequence.Fifth)]
		void OnPurchaseItemResult(Pack_PurchaseItems packet) { Results.Add(packet); }
	}

	readonly LoggedIn m_client;

	public ServerTests(LoggedIn client)
	{
		m_client = client;
	}

	[Fact]
	public void Login_NewPlayerGetsAnAccountAndItsData()
	{
		UserData user = Singleton<UserManager>.Instance.LocalUser;
		Assert.True(Authenticator.Instance.IsInit);
		Assert.Equal(Singleton<LocalData>.Instance.LoadString(LocalData.DataType.PlayerID, string.Empty), user.ID.ToString());
		Assert.NotEqual(string.Empty, Singleton<LocalData>.Instance.LoadString(LocalData.DataType.PlayerKey, string.Empty));

		// The account-creation reward, as the server's table gives it.
		TableHeader_AccountCreateReward reward = TableManager.GetData<TableHeader_AccountCreateReward>(TableManager.TableType.AccountCreateReward, 1);
		Assert.Equal(reward.Cash, user.playerData.Cash);
		Assert.Equal(reward.Stamina, user.playerData.Stamina);
		foreach (int table in new[] { reward.BowItemID, reward.ArrowItemID, reward.CrosshairItemID, reward.ArmItemID })
			Assert.Contains(user.Items, item => item.TableID == table);
		foreach (KeyValuePair<int, int> pair in CommonDefines.GetItemIDandCounts(reward.ConsumableItemIDAndCounts))
			Assert.Equal(pair.Value, user.Items.Single(item => item.TableID == pair.Key).DurablePoint);
	}

	[Fact]
	public void Purchase_ByChipsAsTheStoreSays_RefusedForWantOfChips()
	{
		var results = new PurchaseResults();
		Player player = Singleton<UserManager>.Instance.LocalUser.playerData;
		TableHeader_Store bow = TableManager.GetData<TableHeader_Store>(TableManager.TableType.Store, 2102);
		int chips = player.Chip;
		Assert.True(chips >= bow.Chip);

		Singleton<GameObjectNetworkFrame>.Instance.RequestPurchaseItem(bow.ID);
		Assert.True(EngineHost.RunUntil(() => results.Results.Count == 1, MaxFrames));
		Assert.Equal(ErrCode.None, results.Results[0].errCode);
		Assert.Equal(chips - bow.Chip, player.Chip);
		GameItem bought = Singleton<UserManager>.Instance.LocalUser.Items.Single(item => item.TableID == bow.ItemTableID);
		Assert.Equal(TableManager.GetData<TableHeader_ItemBase>(TableManager.TableType.ItemBase, bow.ItemTableID).DefaultDurability, bought.DurablePoint);

		TableHeader_Store dear = TableManager.GetData<TableHeader_Store>(TableManager.TableType.Store, 2103);
		Assert.True(player.Chip < dear.Chip);
		Singleton<GameObjectNetworkFrame>.Instance.RequestPurchaseItem(dear.ID);
		Assert.True(EngineHost.RunUntil(() => results.Results.Count == 2, MaxFrames));
		Assert.NotEqual(ErrCode.None, results.Results[1].errCode);
		Assert.Equal(chips - bow.Chip, player.Chip);
		Assert.DoesNotContain(Singleton<UserManager>.Instance.LocalUser.Items, item => item.TableID == dear.ItemTableID);
		results.Listener.Finalization();
	}
}
