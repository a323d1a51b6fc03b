using System.Linq;
using StandInServer;
using UnityEngine;
using Xunit;

/// <summary>
/// The single-player modes from the main menu, played with shots against the stand-in server: the
/// time attack and the saga. Each test starts and ends on the main menu.
/// </summary>
public class SingleTests : IClassFixture<SingleTests.Player>
{
	const int MaxFrames = 900;	// 30 seconds of real time

	/// <summary>
	/// The lobby's player, who has not played this period's time attack yet.
	/// </summary>
	public class Player : LobbyTests.Lobby
	{
		public Player() : base(p =>
		{
			p.challenge = p.challenge.Select(c => (byte)0).ToList();
			p.ranks[p.challengePeriod] = new RankStat();
		})
		{
		}
	}

	readonly Player m_player;

	public SingleTests(Player player)
	{
		m_player = player;
	}

	// Shots at the target, each when the scope shows the player's turn, until the result is shown.
	static void ShootUntil(string result)
	{
		for (int shot = 0; Program.Find(result) == null; shot++)
		{
			Assert.True(shot < 20 && EngineHost.RunUntil(() => Program.Find("scriptScope") != null || Program.Find(result) != null, MaxFrames), Program.Show());
			if (Program.Find(result) == null)
				Program.Drag(new Vector2(640f, 300f), Vector2.zero, 45);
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

	[Fact]
	public void TimeAttack_FirstStage_PaysStamina_ClearsWithShots_AndOpensTheNext()
	{
		PlayerState before = m_player.Account();
		LobbyTests.Click("Stage.objBtn");
		LobbyTests.Wait("PanelChallengeTimeAttack");
		EngineHost.Run(10);
		if (Program.Find("PanelPopupTimeAttackNoti") != null)
			LobbyTests.Click("PanelPopupTimeAttackNoti/btnOk");
		LobbyTests.Click("ScrollView/wrapContent/0");
		LobbyTests.Wait("PanelPopupTimeAttackInfo");
		LobbyTests.Click("PanelPopupTimeAttackInfo/btnStart");
		LobbyTests.Wait("InGameStage");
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

	[Fact]
	public void Saga_FirstStage_PaysAHeart_WinsGold_AndTheSagaServerKeepsIt()
	{
		LobbyTests.Click("Saga.objBtn");
		LobbyTests.Wait("m_obInfoChild/1/ItemChallengeStage/btnChallenge");
		LobbyTests.Click("m_obInfoChild/1/ItemChallengeStage/btnChallenge");
		LobbyTests.Wait("PanelPopupStageInfo");
		Assert.Equal("Score 68 points", LobbyTests.Label("labelGoldMission"));
		LobbyTests.Click("PanelPopupStageInfo/btnStart");
		LobbyTests.Wait("InGameStage");
		Assert.True(EngineHost.RunUntil(() => m_player.Account().sagaHearts == 4, MaxFrames));	// one of five hearts

		ShootUntil("PanelPopupChallengeResult/btnNext");
		Assert.Equal("100", LobbyTests.Label("PanelPopupChallengeResult/labelClearPoint"));
		// The saga server keeps the save the client sends: a gold medal and the heart given back.
		Assert.True(EngineHost.RunUntil(() => m_player.Account().saga.Contains("\"sagadata\":\"3,0,"), MaxFrames));
		PlayerState after = m_player.Account();
		Assert.Contains("\"stamina\":5", after.saga);
		Assert.Equal(3, after.sagaMedals[1]);

		LobbyTests.Click("PanelPopupChallengeResult/btnMenu");
		LobbyTests.Wait("m_obInfoChild/2/ItemChallengeStage/labelChallengeNum");
		LobbyTests.Click("MainMenu.btn");
		Home();
	}
}
