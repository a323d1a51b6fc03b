using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using StandInServer;
using TableHeader;
using UnityEngine;
using Xunit;

/// <summary>
/// The PvP modes from the main menu against the stand-in server: a stage is picked, no one else
/// waits, so the server gives an AI rival; the match is shot through to its result, which the
/// server keeps, and the player goes back to the main menu. A search may be cancelled, and a
/// match left from the pause popup.
/// </summary>
public class PvPTests : IClassFixture<LobbyTests.Lobby>
{
	const int MaxFrames = 900;
	readonly LobbyTests.Lobby m_lobby;

	public PvPTests(LobbyTests.Lobby lobby)
	{
		m_lobby = lobby;
	}

	// Picks the mode and the stage's card (by its place in the mode's list; the arrows step to it): the search begins.
	internal static void Pick(string mode, int card, params string[] arrows)
	{
		LobbyTests.Click(mode + ".objBtn");
		LobbyTests.Wait("PanelPVPStageSelect");
		EngineHost.Run(30);
		foreach (string arrow in arrows)
		{
			LobbyTests.Click(arrow);
			EngineHost.Run(30);
		}
		LobbyTests.Click("wrapContent/" + card);
	}

	// From the stage list back to the main menu, where a guest is asked once to connect Facebook.
	internal static void Home()
	{
		LobbyTests.Click("MainMenu.btn");
		EngineHost.Run(10);
		if (Program.Find("PanelPopupFacebookGift") != null)
			LobbyTests.Click("btnPlayGuest");
		LobbyTests.Home();
	}

	// The match shows with its fees paid; the player shoots on each turn (at the target's centre, or off it by miss) until the
	// result shows, which is checked against the server's account.
	internal static void Play(LobbyTests.Lobby lobby, TableHeader_PvPStageInfo info, PlayerState before, string panel, Vector2 miss = default(Vector2))
	{
		LobbyTests.Wait(panel);
		Assert.Equal(before.chip - info.EntryFee - info.RentFee, lobby.Account().chip);
		for (DateTime end = DateTime.UtcNow.AddMinutes(5); Program.Find("PanelVSResult") == null; )
		{
			Assert.True(DateTime.UtcNow < end, Program.Show());
			// The player pulls when the scope shows, or again after a while; a set match's own result
			// is checked when it shows.
			EngineHost.RunUntil(() => Program.Find("scriptScope") != null || Program.Find("PanelVSResult") != null || Program.Find("InGamePvPSet/scriptResult/objSelf") != null, 150);
			if (Program.Find("InGamePvPSet/scriptResult/objSelf") != null)
				SetResult(info);
			else if (Program.Find("PanelVSResult") == null)
				Program.Drag(new Vector2(640, 300), miss, 45);
		}

		// The chips counted to the player are those the server paid (besides a new level's reward): its
		// share of the pot (a win's twice the entry fee, a draw's entry fee) and its gear's bonus (a
		// winner's, or a loser's cheer-up); the match is in the record.
		Assert.True(EngineHost.RunUntil(() => LobbyTests.Label("PanelVSResult/labelChip") == "", MaxFrames));
		PlayerState after = lobby.Account();
		int paid = after.chip - before.chip + info.EntryFee + info.RentFee;
		for (int level = before.level + 1; level <= after.level; level++)
			paid -= TableManager.GetData<TableHeader_Reward>(TableManager.TableType.Reward, TableManager.GetData<TableHeader_UserLevel>(TableManager.TableType.UserLevel, level).RewardID).Chip;
		int[] record = before.histories.TryGetValue((int)info.HistoryType, out int[] r) ? r : new int[2];
		Assert.Equal(paid, new[] { "labelMyChip", "objWinMyBonus/labelWinMyBonus", "objLoseMyBonus/labelLoseMyBonus" }.Sum(label => Program.Find("PanelVSResult/" + label) == null ? 0
			: int.Parse(LobbyTests.Label("PanelVSResult/" + label), NumberStyles.AllowLeadingSign | NumberStyles.AllowThousands)));
		Assert.Equal(new[] { record[0] + 1, record[1] + (paid >= info.EntryFee * 2 ? 1 : 0) }, after.histories[(int)info.HistoryType]);
	}

	// The set match's result, once its clip has played, shows each set played (the first team's
	// score on the left) and the trophies of the sets it counts, three at most (as many as the grade
	// sounds): a set's to its winner, a tied set's to both. Then the match's result follows.
	static void SetResult(TableHeader_PvPStageInfo info)
	{
		EngineHost.Run(90);
		Player[] teams = new[] { Singleton<UserManager>.Instance.LocalUser.playerData, Singleton<UserManager>.Instance.RivalUser.playerData }.OrderBy(p => p.TeamIndex).ToArray();
		int last = teams[0].GetLastSetIndex();
		for (int i = 0; i < info.SetCount; i++)
			Assert.Equal(i <= last ? teams[0].GetScore((byte)i) + ":" + teams[1].GetScore((byte)i) : "-:-",
				LobbyTests.Label("setResult[" + i + "].labelScoreMe") + ":" + LobbyTests.Label("setResult[" + i + "].labelScoreRival"));
		// The set ends gave their trophies on the scoreboard too: the first set's is on its winner's
		// profile (a tied set's on both), not on its loser's, which has the fail mark.
		for (int t = 0; t < 2; t++)
		{
			Assert.Equal(Enumerable.Range(0, Math.Min(last + 1, 3)).Count(i => teams[t].GetScore((byte)i) >= teams[1 - t].GetScore((byte)i)).ToString(),
				LobbyTests.Label("playerData[" + t + "].labelTrophy"));
			Assert.Equal(teams[t].GetScore(0) >= teams[1 - t].GetScore(0), ((int)typeof(UIObjectRoundScoreProfile).GetField("m_stateScore", BindingFlags.Instance | BindingFlags.NonPublic)
				.GetValue(Program.Find("scriptRoundScoreBoard/scores[" + t + "]").GetComponent<UIObjectRoundScoreProfile>()) & 1) != 0);
		}
		Assert.True(EngineHost.RunUntil(() => Program.Find("PanelVSResult") != null, MaxFrames));
	}

	// Picks the stage and plays it against the AI; then home.
	void Play(string mode, int stage, int card, string panel, params string[] arrows)
	{
		PlayerState before = m_lobby.Account();
		Pick(mode, card, arrows);
		Play(m_lobby, TableManager.GetData<TableHeader_PvPStageInfo>(TableManager.TableType.PvPStageInfo, stage), before, panel);
		LobbyTests.Click("PanelVSResult/btnBack");
		LobbyTests.Wait("PanelPVPStageSelect");
		Home();
	}

	[Fact]
	public void SetMatch_AgainstTheAi_PaysOutAndRecords()
	{
		Play("MatchPoints", 1, 0, "InGamePvPSet", "btnLeft", "btnLeft");
	}

	[Fact]
	public void Bingo_AgainstTheAi_PaysOutAndRecords()
	{
		Play("Bingo", 4, 3, "InGamePvPBingo", "btnRight");
	}

	[Fact]
	public void Rush_AgainstTheAi_PaysOutAndRecords()
	{
		Play("ShootingRace", 6, 1, "IngamePvpRush");
	}

	[Fact]
	public void Search_CancelledBeforeTheAiJoins_GoesBackWithTheFee()
	{
		int chips = m_lobby.Account().chip;
		Pick("MatchPoints", 0, "btnLeft", "btnLeft");
		LobbyTests.Wait("PanelVSMatching/btnBack");
		EngineHost.Run(30);	// the server has the player waiting; its AI comes after the stage's FindPersonLimitSec (10 s)
		LobbyTests.Click("PanelVSMatching/btnBack");
		Assert.True(EngineHost.RunUntil(() => Program.Find("PanelVSMatching") == null && Program.Find("PanelPVPStageSelect") != null, MaxFrames), Program.Show());
		Assert.Equal(chips, m_lobby.Account().chip);
		Assert.Equal(chips.ToString("#,0"), LobbyTests.Label("PanelPVPStageSelect/ItemBarMain(Clone)/labelChip"));
		Home();
	}

	[Fact]
	public void WindShield_OnTheOwnTurn_StopsTheWind_AndTheServerTakesAUse()
	{
		int shields = m_lobby.Account().items.Single(i => i.table == 501).dur;
		Pick("MatchPoints", 1, "btnLeft");
		LobbyTests.Wait("scriptScope");
		LobbyTests.Wait("scriptIngameItem/objItem1Badge");	// the turn's item buttons are set
		// The wind the turn's shot flies in: the field's, scaled by the turn player's gear (stage 2's first set always blows).
		Func<Vector3> wind = () => Singleton<WindManager>.Instance.GetActivatedWind(VolatileMonoSingleton<InGameManager>.Instance_noneCreate.GetEnvWindRate());
		Assert.NotEqual(Vector3.zero, wind());
		LobbyTests.Click("scriptIngameItem/btnItem1");
		Assert.Equal("Wind blocked!", LobbyTests.Label("labelItemUseEffect"));
		Assert.True(EngineHost.RunUntil(() => wind() == Vector3.zero, MaxFrames));
		// The indicators show the item in place of the old speed.
		LobbyTests.Wait("scriptWind[right]/objWindItem");
		LobbyTests.Wait("scriptWind[center]/objWindItem");
		Assert.Null(Program.Find("labelSpeed"));
		Assert.True(EngineHost.RunUntil(() => m_lobby.Account().items.Single(i => i.table == 501).dur == shields - 1, MaxFrames));

		// The pause popup's exit leaves the match (lost) for the stage list.
		LobbyTests.Click("scriptIngameItem/btnPause");
		LobbyTests.Wait("PanelPopupPause/btnExit");
		LobbyTests.Click("PanelPopupPause/btnExit");
		LobbyTests.Wait("PanelPVPStageSelect");
		Home();
	}
}
