using System;
using StandInServer;
using TableHeader;
using UnityEngine;
using Xunit;

/// <summary>
/// The PvP modes from the main menu against the stand-in server: a stage is picked, no one else
/// waits, so the server gives an AI rival; the match is shot through to its result, which the
/// server keeps, and the player goes back to the main menu.
/// </summary>
public class PvPTests : IClassFixture<LobbyTests.Lobby>
{
	const int MaxFrames = 900;
	readonly LobbyTests.Lobby m_lobby;

	public PvPTests(LobbyTests.Lobby lobby)
	{
		m_lobby = lobby;
	}

	// Picks the mode and the stage's card (by its place in the mode's list; the arrows step to it), shoots at the target's centre on
	// each turn until the result shows, and checks it against the server's account; then home.
	void Play(string mode, int stage, int card, string panel, params string[] arrows)
	{
		TableHeader_PvPStageInfo info = TableManager.GetData<TableHeader_PvPStageInfo>(TableManager.TableType.PvPStageInfo, stage);
		PlayerState before = m_lobby.Account();
		LobbyTests.Click(mode + ".objBtn");
		LobbyTests.Wait("PanelPVPStageSelect");
		EngineHost.Run(30);
		foreach (string arrow in arrows)
		{
			LobbyTests.Click(arrow);
			EngineHost.Run(30);
		}
		LobbyTests.Click("wrapContent/" + card);
		LobbyTests.Wait(panel);
		Assert.Equal(before.chip - info.EntryFee - info.RentFee, m_lobby.Account().chip);
		for (DateTime end = DateTime.UtcNow.AddMinutes(5); Program.Find("PanelVSResult") == null; )
		{
			Assert.True(DateTime.UtcNow < end, Program.Show());
			// The player pulls when the scope shows, or again after a while.
			EngineHost.RunUntil(() => Program.Find("scriptScope") != null || Program.Find("PanelVSResult") != null, 150);
			if (Program.Find("PanelVSResult") == null)
				Program.Drag(new Vector2(640, 300), Vector2.zero, 45);
		}

		// The chips counted to the player are those the server paid (a win pays twice the entry fee);
		// the match is in the record.
		Assert.True(EngineHost.RunUntil(() => LobbyTests.Label("PanelVSResult/labelChip") == "", MaxFrames));
		PlayerState after = m_lobby.Account();
		int paid = after.chip - before.chip + info.EntryFee + info.RentFee;
		int[] record = before.histories.TryGetValue((int)info.HistoryType, out int[] r) ? r : new int[2];
		Assert.Equal(paid.ToString("#,0"), LobbyTests.Label("labelMyChip"));
		Assert.Equal(new[] { record[0] + 1, record[1] + (paid == info.EntryFee * 2 ? 1 : 0) }, after.histories[(int)info.HistoryType]);
		LobbyTests.Click("PanelVSResult/btnBack");
		LobbyTests.Wait("PanelPVPStageSelect");
		LobbyTests.Click("MainMenu.btn");
		EngineHost.Run(10);
		if (Program.Find("PanelPopupFacebookGift") != null)
			LobbyTests.Click("btnPlayGuest");	// a guest is asked once on the main menu
		LobbyTests.Home();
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
}
