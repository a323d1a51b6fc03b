using System.Linq;
using NetworkCommon;
using StandInServer;
using TableHeader;
using UnityEngine;
using Xunit;

/// <summary>
/// The single-player modes from the main menu, played with shots against the stand-in server: the
/// time attack (its pause, its ranking's reset) and the saga; and the equipment tutorial, which this
/// world's player is due. Each test starts and ends on the main menu.
/// </summary>
public class SingleTests : IClassFixture<SingleTests.Player>
{
	const int MaxFrames = 900;	// 30 seconds of real time

	/// <summary>
	/// The lobby's player, who has not played this period's time attack yet, with only the starting
	/// gear (no Oak Bow) and 10 cash.
	/// </summary>
	public class Player : LobbyTests.Lobby
	{
		public Player() : base(p =>
		{
			p.challenge = p.challenge.Select(c => (byte)0).ToList();
			p.ranks[p.challengePeriod] = new RankStat();
			p.items.RemoveAll(i => i.table == 102);
			p.cash = 10;
		})
		{
		}
	}

	readonly Player m_player;

	public SingleTests(Player player)
	{
		m_player = player;
	}

	// Shots at the target (or off it by miss), each when the scope shows the player's turn, until the
	// result is shown.
	static void ShootUntil(string result, Vector2 miss = default(Vector2))
	{
		for (int shot = 0; Program.Find(result) == null; shot++)
		{
			Assert.True(shot < 20 && EngineHost.RunUntil(() => Program.Find("scriptScope") != null || Program.Find(result) != null, MaxFrames), Program.Show());
			if (Program.Find(result) == null)
				Program.Drag(new Vector2(640f, 300f), miss, 45);
		}
	}

	// Back on the main menu, where a guest is asked once to connect Facebook.
	static void Home()
	{
		LobbyTests.Wait("PanelModeSelect");
		EngineHost.Run(30);
		if (Program.Find("PanelPopupFacebookGift") != null)
			LobbyTests.Click("btnPlayGuest");
	}

	// Counts the time attack's end results the client receives.
	sealed class EndResults : IMessageListener
	{
		public MessageListener Listener { get; }
		public int count;

		public EndResults() { Listener = new MessageListener(this); }

		[ProtocolMethod(GS2CProtocol.SingleEndResult, eMethodSequence.Fifth)]
		void OnSingleEndResult(Pack_SingleResult packet) => count++;
	}

	// The time attack's stage list (its notice shows on the first visit).
	static void TimeAttack()
	{
		LobbyTests.Click("Stage.objBtn");
		LobbyTests.Wait("PanelChallengeTimeAttack");
		EngineHost.Run(10);
		if (Program.Find("PanelPopupTimeAttackNoti") != null)
			LobbyTests.Click("PanelPopupTimeAttackNoti/btnOk");
	}

	// The time attack's first stage, started from its list.
	static void StartFirstStage()
	{
		TimeAttack();
		LobbyTests.Click("ScrollView/wrapContent/0");
		LobbyTests.Wait("PanelPopupTimeAttackInfo");
		LobbyTests.Click("PanelPopupTimeAttackInfo/btnStart");
		LobbyTests.Wait("InGameStage");
	}

	[Fact]
	public void TimeAttack_FirstStage_PaysStamina_ClearsWithShots_AndOpensTheNext()
	{
		PlayerState before = m_player.Account();
		StartFirstStage();
		Assert.Equal(before.stamina - 1, m_player.Account().stamina);

		// Five tens make the stage's 50 points; the run's time since its start is shown.
		ShootUntil("PanelPopupTimeRaceResult/btnNext");
		Assert.True(EngineHost.RunUntil(() => LobbyTests.Label("PanelPopupTimeRaceResult/labelMyStatus").EndsWith("s"), MaxFrames));
		PlayerState after = m_player.Account();
		Assert.Equal((1, 0, 1), (after.challenge[0], after.challenge[1], after.Rank(after.challengePeriod).challengeLevel));
		Assert.Equal(before.chip + 500, after.chip);	// the first clear's reward

		LobbyTests.Click("PanelPopupTimeRaceResult/btnMenu");
		LobbyTests.Wait("PanelChallengeTimeAttack");
		Assert.True(EngineHost.RunUntil(() => LobbyTests.Label("ScrollView/wrapContent/1/labelStageEnable") == "2", MaxFrames));
		LobbyTests.Click("MainMenu.btn");
		Home();
	}

	// The saga's first stage, its info opened from the map (which has the hearts).
	static void SagaFirstStage()
	{
		LobbyTests.Click("Saga.objBtn");
		LobbyTests.Wait("m_obInfoChild/1/ItemChallengeStage/btnChallenge");
		LobbyTests.Click("m_obInfoChild/1/ItemChallengeStage/btnChallenge");
		LobbyTests.Wait("PanelPopupStageInfo");
	}

	[Fact]
	public void Saga_FirstStage_PaysAHeart_WinsGold_AndTheSagaServerKeepsIt()
	{
		SagaFirstStage();
		int hearts = Singleton<GlobalData>.Instance.GetSagaDataInLocal().stamina;
		Assert.Equal("Score 68 points", LobbyTests.Label("labelGoldMission"));
		LobbyTests.Click("PanelPopupStageInfo/btnStart");
		LobbyTests.Wait("InGameStage");
		Assert.True(EngineHost.RunUntil(() => m_player.Account().sagaHearts == hearts - 1, MaxFrames));

		ShootUntil("PanelPopupChallengeResult/objClearBtn/btnNext");
		Assert.Equal("100", LobbyTests.Label("PanelPopupChallengeResult/labelClearPoint"));
		// The saga server keeps the save the client sends: a gold medal and the heart given back.
		Assert.True(EngineHost.RunUntil(() => m_player.Account().saga.Contains("\"sagadata\":\"3,0,"), MaxFrames));
		PlayerState after = m_player.Account();
		Assert.Contains("\"stamina\":" + hearts, after.saga);
		Assert.Equal(3, after.sagaMedals[1]);

		LobbyTests.Click("PanelPopupChallengeResult/btnMenu");
		LobbyTests.Wait("m_obInfoChild/2/ItemChallengeStage/labelChallengeNum");
		LobbyTests.Click("MainMenu.btn");
		Home();
	}

	[Fact]
	public void Saga_FailedStage_KeepsItsHeartSpent_AndOffersARetryButNoNext()
	{
		SagaFirstStage();
		int hearts = Singleton<GlobalData>.Instance.GetSagaDataInLocal().stamina;
		LobbyTests.Click("PanelPopupStageInfo/btnStart");
		// Every arrow misses; the offer of more arrows at the last one is declined.
		ShootUntil("PanelPopupLastItem/btnClose", new Vector2(600f, -300f));
		LobbyTests.Click("PanelPopupLastItem/btnClose");
		LobbyTests.Wait("PanelPopupChallengeResult/btnRetry");
		Assert.Null(Program.Find("PanelPopupChallengeResult/objClearBtn/btnNext"));
		Assert.Equal(hearts - 1, m_player.Account().sagaHearts);

		LobbyTests.Click("PanelPopupChallengeResult/btnMenu");
		LobbyTests.Wait("PanelSagaSelect");
		LobbyTests.Click("MainMenu.btn");
		Home();
	}

	[Fact]
	public void Pause_ResumesThePlay_AndLeavingEndsTheStageUncleared()
	{
		PlayerState before = m_player.Account();
		StartFirstStage();
		LobbyTests.Wait("btnPause");
		LobbyTests.Click("btnPause");
		LobbyTests.Wait("PanelPopupPause");
		Assert.Equal("Leave the stage? Your record will not be saved.", LobbyTests.Label("labelExitMessage"));
		LobbyTests.Click("btnResume");
		Assert.True(EngineHost.RunUntil(() => Program.Find("PanelPopupPause") == null && Program.Find("scriptScope") != null, MaxFrames), Program.Show());
		Program.Drag(new Vector2(640f, 300f), Vector2.zero, 45);
		Assert.True(EngineHost.RunUntil(() => LobbyTests.Label("InGameStage/labelScore") == "10", MaxFrames), Program.Show());

		// Leaving ends the run uncleared (the ticket stays paid) and goes back to the stage list.
		LobbyTests.Wait("btnPause");
		LobbyTests.Click("btnPause");
		LobbyTests.Click("btnExit");
		LobbyTests.Wait("PanelChallengeTimeAttack");
		PlayerState after = m_player.Account();
		Assert.Equal((before.stamina - 1, -1), (after.stamina, after.challengeIndex));
		Assert.Equal(before.challenge, after.challenge);
		LobbyTests.Click("MainMenu.btn");
		Home();
	}

	[Fact]
	public void ChallengeReset_ShowsItsPrice_ShortOfCashOpensTheCashShop_ThenTakesTheProgressBack()
	{
		// The first stage cleared in this period, as its start and end requests leave it (its play is the
		// time attack test's).
		GameObjectNetworkFrame net = Singleton<GameObjectNetworkFrame>.Instance;
		var ended = new EndResults();
		net.SendSingleStart(Enum_SinglePlayType.Challenge, int.Parse(net.challenge_preset[0]), 0);
		net.SendSingleEnd(true);
		Assert.True(EngineHost.RunUntil(() => ended.count == 1, MaxFrames));
		ended.Listener.Finalization();
		int cash = m_player.Account().cash;
		// The reset is offered until a day (Challenge_Reset_LimitTime) before the period's end: with the
		// client's clock a day behind, it is offered on any day.
		GlobalData clock = Singleton<GlobalData>.Instance;
		clock.SetTimeDiff(clock.GetServerTime().AddDays(-1));
		try
		{
			TimeAttack();
			LobbyTests.Click("PanelChallengeTimeAttack/btnRanking");
			LobbyTests.Wait("PanelPopupRankingChallenge");
			LobbyTests.Click("btnReset");
			LobbyTests.Wait("objReset/btnOk");
			Assert.Equal("20", LobbyTests.Label("PanelPopupReset/labelOk"));	// the cash of store row TimeRaceResetStoreId

			// Short of cash, the cash shop; its mailbox holds the national ranking's 50.
			LobbyTests.Click("objReset/btnOk");
			LobbyTests.Wait("PanelShopCash");
			LobbyTests.Click("MailBox.btn");
			LobbyTests.Wait("PanelPopupMailBox");
			UICamera.Click(UnityEngine.Object.FindObjectsOfType<UIObjectMailboxItem>()
				.Single(row => row.transform.Find("labelMsg").GetComponent<UILabel>().text == "National Ranking").transform.Find("btnGet").gameObject);
			LobbyTests.Wait("PanelPopupItem");
			LobbyTests.Click("PanelPopupItem/btnClose");
			LobbyTests.Click("MainMenu.btn");
			LobbyTests.Click("objReset/btnOk");
			LobbyTests.Wait("objResetComplete/btnCompleteOk");
			PlayerState after = m_player.Account();
			Assert.Equal((cash + 50 - 20, 0), (after.cash, after.challenge.Count(c => c > 0)));
			LobbyTests.Click("btnCompleteOk");
		}
		finally
		{
			clock.SetTimeDiff(clock.GetServerTime().AddDays(1));
		}
		// The ranking closes with the reset; back on the list, the first stage is the one to play.
		Assert.True(EngineHost.RunUntil(() => Program.Find("PanelPopupRankingChallenge/btnClose") == null
			&& LobbyTests.Label("ScrollView/wrapContent/0/labelStageEnable") == "1", MaxFrames), Program.Show());
		LobbyTests.Click("MainMenu.btn");
		Home();
	}

	[Fact]
	public void EquipmentTutorial_ForTheStartingGear_LeadsToTheBowsPurchase_AndIsDone()
	{
		int chips = m_player.Account().chip;
		LobbyTests.Click("Equipment.btn");
		LobbyTests.Wait("stepData[0].btnCancel");
		// Its bow's row, then its purchase, lead it on; its last step's OK ends it.
		LobbyTests.Click("ScrollView/wrapContent[Bow]/1");
		LobbyTests.Wait("stepData[1].btnCancel");
		LobbyTests.Click("btnNormalBuy");
		LobbyTests.Wait("PanelPopupMessage/btnTitleNoneOk");
		LobbyTests.Click("PanelPopupMessage/btnTitleNoneOk");
		LobbyTests.Click("stepData[2].btnNext");
		Assert.True(EngineHost.RunUntil(() => Program.Find("TutorialEquipment") == null, MaxFrames));
		Assert.True(Singleton<LocalData>.Instance.LoadBool(LocalData.DataType.TutorialEquipComplete));
		Assert.Equal(chips - TableManager.GetData<TableHeader_Store>(TableManager.TableType.Store, 2102).Chip, m_player.Account().chip);
		LobbyTests.Click("MainMenu.btn");
		Home();
	}
}
