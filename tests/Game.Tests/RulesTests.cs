using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Nettention.Proud;
using NetworkCommon;
using TableHeader;
using UnityEngine;
using Xunit;

/// <summary>
/// The match rules as InGameManager plays them: PlayRule.GetPlayRule for the mode, SetGameEnv with
/// the mode's IngameData, and each arrow played in InGameManager's order.
/// </summary>
public class RulesTests
{
	/// <summary>
	/// The shipped table archive, loaded as the program loads it.
	/// </summary>
	public static void LoadTables()
	{
		DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
		while (!Directory.Exists(Path.Combine(dir.FullName, "src", "StreamingAssets")))
			dir = dir.Parent;
		string src = Path.Combine(dir.FullName, "src");
		string revision = File.ReadAllLines(Path.Combine(src, "Resources", "attached.txt"))[0].Split(',')[0];
		Singleton<TableManager>.Instance.Clear();
		Singleton<TableManager>.Instance.LoadTables(File.ReadAllBytes(Path.Combine(src, "StreamingAssets", revision + Encryption.FILE_EXTENTION)));
	}

	/// <summary>
	/// The rule of the mode, set up as InGameManager.Load sets it up (with no match in play).
	/// </summary>
	static PlayRule Start(IngameData data, int field_id, params Player[] players)
	{
		EngineHost.Reset();
		PlayRule rule = PlayRule.GetPlayRule(data.rule_type);
		rule.SetGameEnv(data, TableManager.GetData<TableHeader_FieldData>(TableManager.TableType.FieldData, field_id), new List<Player>(players), 0, 20);
		return rule;
	}

	/// <summary>
	/// A round start: RoundStart, then ChangePlayer.
	/// </summary>
	static void StartRound(PlayRule rule)
	{
		rule.UpdateSetIndex();
		rule.ResetData();
		rule.UpdateTurnIndex();
	}

	/// <summary>
	/// One offline arrow of the turn player: what follows it is worked out when it is shot
	/// (GetHitSyncFromShootData), then it is counted (OnMakeArrowEvent), scored (OnHitScoreEvent)
	/// and its shot ended (ShootEnd, and ChangePlayer on a team change).
	/// </summary>
	static PlayRule.PlayStep Shoot(PlayRule rule, int score)
	{
		Player player = rule.GetTurnPlayer();
		rule.SetNextInfo(new Pack_HitSync { turnIndex = (sbyte)rule.CalcNextTeamIndex(), setCount = rule.CalcNextSetIndex(false), arrowCount = rule.CalcNextShotCount() });
		rule.NextArrow(player);
		rule.AddRecord(player, score);
		PlayRule.PlayStep step = rule.ProcessShotEnd(player, false, false);
		if (step == PlayRule.PlayStep.ChangeTeam)
			rule.UpdateTurnIndex();
		return step;
	}

	/// <summary>
	/// One set of the set match: each arrow of a scores a_score, each of b b_score; the set points
	/// are given as OnRoundEnd gives them (a tie names the first-turn player).
	/// </summary>
	static bool PlaySet(PlayRule rule, Player a, Player b, int a_score, int b_score)
	{
		StartRound(rule);
		byte set = rule.GetRoundData().set_count;
		while (Shoot(rule, (rule.GetTurnPlayer() == a) ? a_score : b_score) != PlayRule.PlayStep.ChangeSet) { }
		Player winner = rule.GetRoundWinner(set);
		bool extend = rule.IsExtend();
		rule.UpdateRoundScores(winner ?? a, (winner == b) ? a : b, winner == null);
		return extend;
	}

	[Fact]
	public void SetMatch_SetsGoToTheHigherSetScore_TieAfterLastSetGoesToShootOff()
	{
		LoadTables();
		Singleton<GlobalData>.Instance.selected_pvp_id = 1;
		Player a = new ShootingTests.ServerPlayer(1, 0, 0), b = new ShootingTests.ServerPlayer(2, 1, 0);
		PlayRule rule = Start(IngameData.GetData(TableManager.GetData<TableHeader_PvPStageInfo>(TableManager.TableType.PvPStageInfo, 1)), 11, a, b);

		Assert.False(PlaySet(rule, a, b, 10, 9));
		Assert.Equal(30, a.GetScore(0));
		Assert.Equal(27, b.GetScore(0));
		Assert.Equal(2, a.GetTotalScore());
		Assert.False(PlaySet(rule, a, b, 8, 10));
		Assert.False(PlaySet(rule, a, b, 9, 9));
		Assert.False(PlaySet(rule, a, b, 7, 7));
		Assert.Equal(new[] { 4, 4 }, new[] { a.GetTotalScore(), b.GetTotalScore() });

		// The fifth and last set ties the match at 5 set points, short of the end score of 6.
		Assert.True(PlaySet(rule, a, b, 10, 10));
		Assert.False(rule.IsGameEnd(false));

		// The shoot-off: one arrow each, the higher wins the match by one point.
		Assert.False(PlaySet(rule, a, b, 10, 8));
		Assert.True(rule.IsExtended());
		Assert.Equal(1, a.GetFireCount());
		Assert.Equal(new[] { 6, 5 }, new[] { a.GetTotalScore(), b.GetTotalScore() });
		Assert.True(rule.IsGameEnd(false));
		Assert.Same(a, rule.GetWinner(a));
	}

	[Fact]
	public void Tables_OnADeviceWithCommaDecimals_GiveTheShippedNumbers()
	{
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			LoadTables();
			Assert.Equal(-0.5f, TableManager.GetData<TableHeader_BowResource>(TableManager.TableType.BowResource, 1).MoveMinX);
			// The second player stands at its field's PlayerPos2, "1.5,0,0".
			Singleton<GlobalData>.Instance.selected_pvp_id = 1;
			Player a = new ShootingTests.ServerPlayer(1, 0, 0), b = new ShootingTests.ServerPlayer(2, 1, 0);
			PlayRule rule = Start(IngameData.GetData(TableManager.GetData<TableHeader_PvPStageInfo>(TableManager.TableType.PvPStageInfo, 1)), 11, a, b);
			Assert.Equal(new Vector3(1.5f, 0f, 0f), rule.GetPlayerPos(b));
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}
	}

	[Fact]
	public void Bingo_HitNumbersCompleteLines_AndALineShortOfOneNamesIt()
	{
		LoadTables();
		Singleton<GlobalData>.Instance.selected_pvp_id = 4;
		Player a = new ShootingTests.ServerPlayer(1, 0, 0), b = new ShootingTests.ServerPlayer(2, 1, 0);
		// The server's card, row by row.
		List<short> card = new List<short>();
		for (short n = 1; n <= 16; ++n)
			card.Add(n);
		a.AddRandomData(card);
		PlayRule rule = Start(IngameData.GetData(TableManager.GetData<TableHeader_PvPStageInfo>(TableManager.TableType.PvPStageInfo, 4)), 21, a, b);

		foreach (int number in new[] { 1, 2, 3, 4, 6, 11, 16, 5, 9 })
			rule.AddRecord(a, number);
		rule.AddRecord(b, 1);

		Assert.Equal(2, RulesBingo.GetBingoCount(a));
		Assert.Equal((int)(RulesBingo.BingoCompleteType.Row1 | RulesBingo.BingoCompleteType.Diagonal_2), a.GetTotalScore());
		Assert.Equal(13, RulesBingo.GetEmptyScore(RulesBingo.BingoCompleteType.Column1, a));
		Assert.Equal(0, RulesBingo.GetEmptyScore(RulesBingo.BingoCompleteType.Row2, a));
		Assert.Equal(0, RulesBingo.GetEmptyScore(RulesBingo.BingoCompleteType.Row1, a));
		Assert.Same(a, rule.GetWinner(a));
	}

	[Fact]
	public void Rush_BothShootOnUntilTheRoundTimeRunsOut()
	{
		LoadTables();
		Singleton<GlobalData>.Instance.selected_pvp_id = 5;
		Player local = Singleton<UserManager>.Instance.LocalUser.playerData;
		Player rival = new ShootingTests.ServerPlayer(local.SessionID + 1, 1, 0);
		local.ClearPlayInfos();
		PlayRule rule = Start(IngameData.GetData(TableManager.GetData<TableHeader_PvPStageInfo>(TableManager.TableType.PvPStageInfo, 5)), 31, local, rival);
		StartRound(rule);

		Assert.Equal(2, rule.GetPlayablePlayer().Count);
		for (int i = 0; i < 5; ++i)
			Assert.Equal(PlayRule.PlayStep.NextShot, Shoot(rule, 10));
		rule.NextArrow(rival);
		rule.AddRecord(rival, 9);

		Assert.Equal(PlayRule.PlayStep.ChangeSet, rule.ProcessShotEnd(local, true, false));
		Assert.True(rule.IsGameEnd(false));
		Assert.Same(local, rule.GetWinner(local));
	}

	[Fact]
	public void Challenge_ReachingTheGoalClearsTheStageAtOnce()
	{
		LoadTables();
		// Challenge 1: ten arrows for a goal of 50.
		Singleton<GlobalData>.Instance.selected_stage_index = 1;
		Player player = new ShootingTests.ServerPlayer(1, 0, 0);
		PlayRule rule = Start(IngameData.GetData(TableManager.GetData<TableHeader_ChallengeData>(TableManager.TableType.ChallengeData, 1)), 101, player);
		StartRound(rule);

		for (int i = 0; i < 4; ++i)
			Assert.Equal(PlayRule.PlayStep.NextShot, Shoot(rule, 10));
		Assert.Equal(PlayRule.PlayStep.ChangeSet, Shoot(rule, 10));

		Assert.True(rule.IsGameEnd(false));
		Assert.Same(player, rule.GetWinner(player));
		Assert.Equal(CommonDefines.ScoreGrade.Gold, rule.GetResultScoreState());
		Assert.False(rule.IsLastItem());
	}

	[Fact]
	public void Challenge_LastArrowShortOfTheGoal_OffersTheLastItemAndItsArrowsPlayOn()
	{
		LoadTables();
		Singleton<GlobalData>.Instance.selected_stage_index = 1;
		Player player = new ShootingTests.ServerPlayer(1, 0, 0);
		PlayRule rule = Start(IngameData.GetData(TableManager.GetData<TableHeader_ChallengeData>(TableManager.TableType.ChallengeData, 1)), 101, player);
		StartRound(rule);

		for (int i = 0; i < 9; ++i)
			Assert.Equal(PlayRule.PlayStep.NextShot, Shoot(rule, 4));
		Assert.Equal(PlayRule.PlayStep.ChangeSet, Shoot(rule, 4));
		Assert.True(rule.IsGameEnd(false));
		Assert.Null(rule.GetWinner(player));
		Assert.True(rule.IsLastItem());

		// The continue (OnCallbackContinueGame) gives three more arrows in the same set.
		rule.UpdateEnvData(3);
		StartRound(rule);
		Assert.False(rule.IsGameEnd(false));
		Assert.Equal(PlayRule.PlayStep.NextShot, Shoot(rule, 4));
		Assert.Equal(PlayRule.PlayStep.ChangeSet, Shoot(rule, 10));
		Assert.Equal(CommonDefines.ScoreGrade.Gold, rule.GetResultScoreState());
	}

	[Fact]
	public void Match_AfterTheTurnPlayersShot_TheTurnGoesToTheTeamTheServerNames()
	{
		Player rival = new ShootingTests.ServerPlayer(2, 1, 0);
		NetServer server;
		InGameManager game = ShootingTests.StartMatch(rival, out server);
		Player local = Singleton<UserManager>.Instance.LocalUser.playerData;
		Assert.True(game.IsTurnPlayer(local.SessionID));
		ShootData shot = null;
		Action<long, ShootData> on_shoot = (id, data) => shot = data;
		EventManager.SetShootEvent(on_shoot);

		Program.Drag(new Vector2(500f, 500f), Vector2.zero, 40);
		// The server's answer to the hit the client sent, naming the rival's team next.
		game.SetFireEvent(ShootingTests.HitSync(local, 1, 1, VolatileMonoSingleton<FieldManager>.Instance_noneCreate.GetNetHitInfo(local.TeamIndex, shot.listResults.Single())));
		Assert.True(EngineHost.RunUntil(() => game.GetState() == InGameManager.GameState.NetSync, 300));

		Assert.True(game.IsTurnPlayer(rival.SessionID));
		Assert.Equal(10, local.GetScore(0));
		EventManager.SetShootEvent(on_shoot, false);
		ShootingTests.EndMatch(game, server);
	}
}
