using System;
using System.Linq;
using StandInServer;
using TableHeader;
using UnityEngine;
using Xunit;

/// <summary>
/// A rush against the AI played again from its result, on a login of its own: the second match
/// levels the player up, and on its result the level-up popup shows what the new level unlocks.
/// </summary>
public class PvPRematchTests : IClassFixture<PvPRematchTests.Player>
{
	/// <summary>
	/// The lobby's player at level 7, 30 short of level 8: a lost rush (20) leaves it short, any
	/// second match (20 or more) makes it.
	/// </summary>
	public class Player : LobbyTests.Lobby
	{
		public Player() : base(p =>
		{
			p.level = 7;
			p.exp = 3820;
		})
		{
		}
	}

	const int MaxFrames = 900;
	readonly Player m_player;

	public PvPRematchTests(Player player)
	{
		m_player = player;
	}

	[Fact]
	public void Rematch_FromTheResult_PaysTheFeesAgain_AndTheLevelUpShowsItsUnlocks()
	{
		TableHeader_PvPStageInfo info = TableManager.GetData<TableHeader_PvPStageInfo>(TableManager.TableType.PvPStageInfo, 6);
		PlayerState before = m_player.Account();
		PvPTests.Pick("ShootingRace", 1);
		PvPTests.Play(m_player, info, before, "IngamePvpRush", new Vector2(500, 300));	// every arrow off the targets: lost
		Assert.Equal(7, m_player.Account().level);

		// The AI agrees at once: the same stage again, paid again, shot at the centre to its own result,
		// which shows no message left from the first (the request shows in its box until then).
		before = m_player.Account();
		LobbyTests.Click("PanelVSResult/btnRematch");
		Assert.Equal("Rematch?", LobbyTests.Label("PanelVSResult/objMessageBoxMe/labelMessageMe"));
		Assert.True(EngineHost.RunUntil(() => Program.Find("PanelVSResult") == null, MaxFrames), Program.Show());
		PvPTests.Play(m_player, info, before, "IngamePvpRush");
		Assert.Equal(8, m_player.Account().level);
		Assert.Null(Program.Find("labelMessageMe"));

		// At the result's end its level-up shows over it: level 8 unlocks a bow, an arrow, a crosshair
		// and an arm guard (105, 205, 304, 404).
		LobbyTests.Wait("PanelPopupLevelupUnlock");
		Assert.NotNull(Program.Find("PanelVSResult"));
		Assert.Equal("7", LobbyTests.Label("PanelPopupLevelupUnlock/labelLevel"));
		string[] unlocked = { "Arm404", "Arrow205", "Bow105", "Crosshair304" };
		Func<string[]> icons = () => UnityEngine.Object.FindObjectsOfType<UITexture>().Where(t => t.name.StartsWith("texIcon")).Select(t => t.mainTexture.name).OrderBy(n => n).ToArray();
		EngineHost.RunUntil(() => icons().SequenceEqual(unlocked), 600);
		Assert.Equal(unlocked, icons());
		LobbyTests.Click("PanelPopupLevelupUnlock/btnOk");
		LobbyTests.Click("PanelVSResult/btnBack");
		LobbyTests.Wait("PanelPVPStageSelect");
		PvPTests.Home();
	}
}
