using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using StandInServer;
using UnityEngine;
using Xunit;

/// <summary>
/// The program's start as the host runs it: PreSplash, the title's version check, downloads and
/// login against the stand-in server, the in-app check, then the Main scene's main menu.
/// </summary>
public class StartTests
{
	const int MaxFrames = 900;	// 30 seconds of real time

	[Fact]
	public void Start_DeviceThatPlayedTheTutorial_ShowsTheServersAccountOnTheMainMenu()
	{
		string folder = Path.Combine(Path.GetTempPath(), "start-tests-" + Guid.NewGuid().ToString("N"));
		string dataPath = EngineHost.DataPath;
		EngineHost.DataPath = Path.Combine(folder, "device");
		TestRun.NewWorld();
		GameServer server = TestRun.StartServer(folder);
		try
		{
			EngineHost.RealTime = true;
			Singleton<LocalData>.Instance.SaveBool(LocalData.DataType.TutorialComplete, true);
			Program.Boot(GameServer.LocalUrl(server.HttpPort));

			Assert.True(EngineHost.RunUntil(() => Program.Find("Title/btnLogin") != null, MaxFrames));
			UICamera.Click(Program.Find("Title/btnLogin"));
			Assert.True(EngineHost.RunUntil(() => Program.Find("PanelModeSelect") != null, MaxFrames));

			// The account as the server keeps it: the new player it registered.
			string file = Path.Combine(folder, "server", Singleton<UserManager>.Instance.LocalUser.ID + ".json");
			PlayerState account = JsonSerializer.Deserialize<PlayerState>(File.ReadAllText(file), new JsonSerializerOptions { IncludeFields = true });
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
		finally
		{
			TestRun.EndWorld(server, folder, dataPath);
		}
	}

	static string Label(string name)
	{
		return Program.Find("PanelModeSelect/ItemBarMain(Clone)/" + name).GetComponent<UILabel>().text;
	}
}
