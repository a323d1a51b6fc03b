using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using StandInServer;
using TableHeader;
using UnityEngine;
using Xunit;

/// <summary>
/// The lobby's screens from the main menu, as a player presses them, against the stand-in server:
/// each test starts and ends on the main menu.
/// </summary>
public class LobbyTests : IClassFixture<LobbyTests.Lobby>
{
	const int MaxFrames = 900;	// 30 seconds of real time

	/// <summary>
	/// A returning player of level 5 logged in on the main menu: a worn Oak Bow beside the basic
	/// gear, a win record, a record in the closed ranking period (its rewards come as gifts at the
	/// login) and a finished time attack in this one.
	/// </summary>
	public class Lobby : IDisposable
	{
		public const long Id = 100001;
		public const string Name = "Robin";
		static readonly JsonSerializerOptions Json = new JsonSerializerOptions { IncludeFields = true };
		readonly string m_folder = Path.Combine(Path.GetTempPath(), "lobby-tests-" + Guid.NewGuid().ToString("N"));
		readonly string m_dataPath = EngineHost.DataPath;
		readonly GameServer m_server;

		public Lobby() : this(p => { })
		{
		}

		// The same player, changed before the server reads it.
		protected Lobby(Action<PlayerState> setup)
		{
			EngineHost.DataPath = Path.Combine(m_folder, "device");
			TestRun.NewWorld();
			long now = DateTime.UtcNow.Ticks;
			int period = (int)(now / (TimeSpan.TicksPerDay * 7));	// a week (Tables.Period)
			var player = new PlayerState
			{
				id = Id, key = "key", nickname = Name, level = 5, exp = 1300, chip = 20000, cash = 50, stamina = 5,
				equip = { 101, 201, 301, 401 }, nextItemId = 8, challengePeriod = period, challenge = Enumerable.Repeat((byte)1, 10).ToList(),
				histories = { [0] = new[] { 4, 3 } },
				ranks =
				{
					[period - 1] = new RankStat { chip = 240, point = 88 },
					[period] = new RankStat { chip = 480, point = 150, challengeLevel = 10, start = now - 3000000000, end = now - 600000000, best = 2400000000 },
				},
			};
			int[][] items = { new[] { 101, 0 }, new[] { 201, 1 }, new[] { 301, 0 }, new[] { 401, 0 }, new[] { 501, 3 }, new[] { 502, 3 }, new[] { 102, 40 } };
			for (int i = 0; i < items.Length; i++)
				player.items.Add(new ItemState { id = i + 1, table = items[i][0], dur = items[i][1] });
			setup(player);
			Directory.CreateDirectory(Path.Combine(m_folder, "server"));
			File.WriteAllText(Path.Combine(m_folder, "server", Id + ".json"), JsonSerializer.Serialize(player, Json));

			Singleton<LocalData>.Instance.SaveBool(LocalData.DataType.TutorialComplete, true);
			Singleton<LocalData>.Instance.SaveString(LocalData.DataType.PlayerID, Id.ToString());
			Singleton<LocalData>.Instance.SaveString(LocalData.DataType.PlayerKey, player.key);
			m_server = TestRun.StartServer(m_folder);
			EngineHost.RealTime = true;
			Program.Boot(GameServer.LocalUrl(m_server.HttpPort));
			Assert.True(EngineHost.RunUntil(() => Program.Find("Title/btnLogin") != null, MaxFrames));
			Click("Title/btnLogin");
			Assert.True(EngineHost.RunUntil(() => Program.Find("PanelModeSelect") != null, MaxFrames));
			// The free roulette opens by itself on the first visit when its period reward is due.
			EngineHost.Run(10);
			if (Program.Find("PanelMinigameRoulette") != null)
				Click("PanelMinigameRoulette/btnExit");
			Home();
		}

		/// <summary>
		/// The account as the server keeps it.
		/// </summary>
		public PlayerState Account()
		{
			return JsonSerializer.Deserialize<PlayerState>(File.ReadAllText(Path.Combine(m_folder, "server", Id + ".json")), Json);
		}

		public void Dispose()
		{
			TestRun.EndWorld(m_server, m_folder, m_dataPath);
		}
	}

	readonly Lobby m_lobby;

	public LobbyTests(Lobby lobby)
	{
		m_lobby = lobby;
	}

	// A tap, and the frame it takes (as the host's commands, one a frame).
	internal static void Click(string name)
	{
		GameObject go = Program.Find(name);
		Assert.True(go != null, name + " is not shown");
		UICamera.Click(go);
		EngineHost.Frame();
	}

	internal static void Wait(string name)
	{
		Assert.True(EngineHost.RunUntil(() => Program.Find(name) != null, MaxFrames), name + " is not shown");
	}

	internal static string Label(string name)
	{
		GameObject go = Program.Find(name);
		return go == null ? null : go.GetComponent<UILabel>().text;
	}

	// Back on the main menu: the panels closed have played their way out.
	internal static void Home()
	{
		Assert.True(EngineHost.RunUntil(() => UIPopupPanelManager.CurrentLevel == 0 && UnityEngine.Object.FindObjectsOfType<UIPopupPanel>()
			.All(p => p is PanelModeSelect || !p.gameObject.activeInHierarchy || p.GetComponent<UIPanel>()?.alpha == 0f), MaxFrames), Program.Show());
	}

	static int Count(PlayerState p, int table)
	{
		ItemState item = p.items.Find(i => i.table == table);
		return item == null ? 0 : item.dur;
	}

	[Fact]
	public void Equipment_RepairsTheWornBow_SetsAutoRepair_BuysABow_AndEquipsOnLeaving()
	{
		int chips = m_lobby.Account().chip;
		Click("Equipment.btn");
		Wait("PanelEquipment");
		Click("ScrollView/wrapContent[Bow]/1");
		Assert.Equal(("Oak Bow", "Durability: 40/100"), (Label("labelItemName"), Label("labelDurability")));

		// The repair costs what the bow lost, as the server charges it.
		Click("btnDurabilityRepair");
		Wait("PanelPopupShopRecharge");
		Assert.Equal("120", Label("PanelPopupShopRecharge/labelChip"));
		Click("PanelPopupShopRecharge/btnOk");
		Wait("PanelPopupMessage/btnTitleNoneOk");
		Click("PanelPopupMessage/btnTitleNoneOk");
		Assert.Equal("Durability: 100/100", Label("labelDurability"));
		Assert.Equal((100, chips - 120), (Count(m_lobby.Account(), 102), m_lobby.Account().chip));

		Click("btnDurabilityAutoRepair");
		Assert.True(EngineHost.RunUntil(() => m_lobby.Account().items.Single(i => i.table == 102).auto, MaxFrames));

		Click("ScrollView/wrapContent[Bow]/2");
		Click("btnNormalBuy");
		Wait("PanelPopupMessage/btnTitleNoneOk");
		Click("PanelPopupMessage/btnTitleNoneOk");
		Assert.Equal((150, chips - 120 - 8000), (Count(m_lobby.Account(), 103), m_lobby.Account().chip));

		// A premium bow above the player's level shows its lock, and none of the owned bow's buttons.
		Click("btnPremium");
		Click("ScrollView/wrapContent[Bow]/1");
		Assert.Equal(("Dragon Bow", "Lv.8"), (Label("labelItemName"), Label("objButtonNormal/btnLock/labelBtnLock")));
		Assert.Null(Program.Find("btnDurabilityEquip"));
		Click("btnShop");

		// The equipment chosen here goes to the server when the screen is left.
		Click("ScrollView/wrapContent[Bow]/1");
		Click("btnDurabilityEquip");
		Click("MainMenu.btn");
		Assert.True(EngineHost.RunUntil(() => m_lobby.Account().equip.Contains(102), MaxFrames));
		Home();
	}

	[Fact]
	public void Shop_BuysChipsWithCash_AndAnInAppItemFailsUnpaid()
	{
		PlayerState before = m_lobby.Account();
		Click("Shop.btn");
		Wait("PanelShopMain");
		Click("menuData[Chip]/objButton");
		Wait("PanelShopChip");
		// The list shows the store table's three chip rows, each with its name and price.
		Assert.Equal(3, Enumerable.Range(0, 5).Count(i => Program.Find("PanelShopChip/ScrollView/wrapContent/" + i) != null));
		Assert.Equal(("Chips", "10"), (Label("PanelShopChip/ScrollView/wrapContent/0/labelName"), Label("PanelShopChip/ScrollView/wrapContent/0/labelPrice")));
		Click("PanelShopChip/ScrollView/wrapContent/0/btnBuy");
		Wait("PanelPopupItem");
		PlayerState after = m_lobby.Account();
		Assert.Equal((before.chip + 5000, before.cash - 10), (after.chip, after.cash));
		Assert.Equal(after.chip.ToString("#,0"), Label("PanelShopBack/ItemBarMain(Clone)/labelChip"));
		Assert.Equal("You received Chips x5000.", Label("PanelPopupItem/scriptItemInfo/labelDesc"));
		Click("PanelPopupItem/btnClose");

		// From a category the bottom menu's first step is back to the shop's list.
		Click("MainMenu.btn");
		Wait("PanelShopMain");
		Click("menuData[Cash]/objButton");
		Wait("PanelShopCash");
		Click("PanelShopCash/ScrollView/wrapContent/0/btnBuy");
		Wait("PanelPopupMessage/btnTitleNoneOk");
		Assert.Equal("The purchase failed.", Label("PanelPopupMessage/labelTitleNoneMessage"));
		Assert.Equal(after.cash, m_lobby.Account().cash);
		Assert.Null(InAppManager.Instance.ActivatedProductID);	// free for the next purchase
		Click("PanelPopupMessage/btnTitleNoneOk");
		Click("MainMenu.btn");
		Wait("PanelShopMain");
		Click("MainMenu.btn");
		Home();
	}

	[Fact]
	public void MailBox_ListsTheClosedPeriodsRankingRewards_AndReceivesOne()
	{
		PlayerState before = m_lobby.Account();
		Assert.Equal(4, before.gifts.Count);	// league, global, national and archery point rankings
		Click("MailBox.btn");
		Wait("PanelPopupMailBox");
		UIObjectMailboxItem league = UnityEngine.Object.FindObjectsOfType<UIObjectMailboxItem>()
			.Single(row => row.transform.Find("labelMsg").GetComponent<UILabel>().text == "Bronze League");
		Assert.Equal("5,000", league.GetComponentsInChildren<UILabel>().Single(l => l.name == "labelCount").text);

		UICamera.Click(league.transform.Find("btnGet").gameObject);	// the row's own button
		Wait("PanelPopupItem");
		PlayerState after = m_lobby.Account();
		Assert.Equal((3, before.chip + 5000), (after.gifts.Count, after.chip));
		Assert.Equal("You received Chips x5000.", Label("PanelPopupItem/scriptItemInfo/labelDesc"));
		Assert.Equal("3", Label("badgeData[Mail].labelCount"));
		Click("PanelPopupItem/btnClose");
		Click("MainMenu.btn");
		Home();
	}

	[Fact]
	public void RewardCenter_CollectsTheFreeChips_ThenShowsTheWait()
	{
		int chips = m_lobby.Account().chip;
		Click("btnFreeChip");
		Wait("PanelPopupRewardCenter");
		Assert.Equal("1000 CHIPS!", Label("labelRewardChip"));
		Click("btnReward");
		Assert.True(EngineHost.RunUntil(() => Program.Find("PanelPopupRewardCenter/btnReward") == null && Label("labelTimer") != "", MaxFrames));
		Assert.Equal(chips + 1000, m_lobby.Account().chip);
		Assert.InRange(TimeSpan.Parse(Label("labelTimer")), TimeSpan.FromMinutes(239), TimeSpan.FromHours(4));	// the next in four hours
		Click("PanelPopupRewardCenter/btnClose");
		Home();
	}

	[Fact]
	public void Roulette_FreeSpin_GivesTheRewardOfOneOfItsPanels()
	{
		PlayerState before = m_lobby.Account();
		Click("btnMiniGame");
		Wait("PanelMinigameRoulette");
		Click("btnFreeSpin");
		Assert.True(EngineHost.RunUntil(() => Program.Find("PanelMinigameRoulette/btnExit") == null, MaxFrames));	// the wheel turns
		Wait("PanelMinigameRoulette/btnExit");	// and has stopped
		PlayerState after = m_lobby.Account();
		Assert.Equal((1, 0), (after.items.Count(i => i.table == 601), Count(after, 601)));	// the day's ticket, spent

		TableHeader_Roulette free = TableManager.GetData<TableHeader_Roulette>(TableManager.TableType.Roulette, 1);
		IEnumerable<TableHeader_Reward> rewards = free.PannelIDs.Split(',').Select(id => TableManager.GetData<TableHeader_Reward>(TableManager.TableType.Reward,
			TableManager.GetData<TableHeader_RoulettePannel>(TableManager.TableType.RoulettePannel, int.Parse(id)).RewardID));
		Assert.Contains(rewards, r => after.chip - before.chip == r.Chip && after.cash - before.cash == r.Cash && after.stamina - before.stamina == r.Stamina
			&& (CommonDefines.GetItemIDandCounts(r.ItemTableIDandCounts) ?? new KeyValuePair<int, int>[0]).All(p => Count(after, p.Key) - Count(before, p.Key) == p.Value));
		Click("PanelMinigameRoulette/btnExit");
		Home();
	}

	[Fact]
	public void Rankings_ShowThePlayersLeagueAndRecords()
	{
		Click("btnRanking");
		Wait("PanelPopupRankingChip");
		Assert.True(EngineHost.RunUntil(() => Label("ScrollView/wrapContentLeage/0/labelName") == Lobby.Name, MaxFrames));
		Assert.Equal(("Bronze League", "480"), (Label("labelLeagueName"), Label("ScrollView/wrapContentLeage/0/labelChip")));
		Click("btnGlobal");
		Assert.True(EngineHost.RunUntil(() => Label("ScrollView/wrapContentGlobal/0/labelName") == Lobby.Name, MaxFrames));
		Click("PanelPopupRankingChip/btnClose");

		// The time attack's ranking: the best time of the period.
		Click("Stage.objBtn");
		Wait("PanelChallengeTimeAttack");
		EngineHost.Run(10);
		if (Program.Find("PanelPopupTimeAttackNoti") != null)
			Click("PanelPopupTimeAttackNoti/btnOk");
		Click("PanelChallengeTimeAttack/btnRanking");
		Wait("PanelPopupRankingChallenge");
		Assert.True(EngineHost.RunUntil(() => Label("PanelPopupRankingChallenge/ScrollView/wrapContent/0/labelTime") == "4min 0s", MaxFrames));
		Assert.Equal(Lobby.Name, Label("PanelPopupRankingChallenge/ScrollView/wrapContent/0/labelName"));
		Click("PanelPopupRankingChallenge/btnClose");
		Click("MainMenu.btn");
		// Back on the main menu a guest is asked once to connect Facebook.
		Wait("PanelPopupFacebookGift");
		Click("btnPlayGuest");
		Home();
	}

	[Fact]
	public void Profile_ShowsLevelExperienceAndWinLoss()
	{
		Click("btnProfile");
		Wait("PanelPopupProfile");
		Assert.Equal(("5", "0%", "3/4(75.0%)"), (Label("scriptMine/labelLv"), Label("scriptMine/labelExp"), Label("scriptMine/labelRecordClassic")));
		Click("PanelPopupProfile/btnClose");
		Home();
	}
}

/// <summary>
/// The options, on a login of their own: the tutorial they replay leaves the lobby.
/// </summary>
public class LobbyOptionTests : IClassFixture<LobbyTests.Lobby>
{
	public LobbyOptionTests(LobbyTests.Lobby lobby)
	{
	}

	[Fact]
	public void Options_SwitchTheLobbyMusic_OpenTheirPages_AndReplayTheTutorial()
	{
		LobbyTests.Click("btnOption");
		LobbyTests.Wait("PanelPopupOption");
		LobbyTests.Click("optionData[LobbyBGM].btnObj");
		Assert.False(Singleton<LocalData>.Instance.LoadBool(LocalData.DataType.LobbyMusic, true));
		Assert.True(MonoSingleton<SoundManager>.Instance.GetSourceBGM.mute);

		LobbyTests.Click("btnCredit");
		LobbyTests.Wait("PanelPopupCredit");
		LobbyTests.Click("PanelPopupCredit/btnClose");
		LobbyTests.Click("btnMoreGames");
		LobbyTests.Wait("PanelPopupMoreGame");
		LobbyTests.Click("PanelPopupMoreGame/btnClose");
		// No Facebook sign-in here: the login is cancelled and the button stays.
		LobbyTests.Click("btnFacebookLogin");
		Assert.Equal("Connect Facebook", LobbyTests.Label("PanelPopupOption/labelFacebookLogin"));

		LobbyTests.Click("btnPlayTuto");
		LobbyTests.Wait("PanelPopupTutorial");
		LobbyTests.Click("btnDefault");
		LobbyTests.Wait("objSteps[Step1_1]");
	}
}
