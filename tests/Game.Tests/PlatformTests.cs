using System;
using System.IO;
using System.Linq;
using NetworkCommon;
using Prime31;
using UnityEngine;
using Xunit;

/// <summary>
/// The platform services as the game uses them: billing through InAppManager (a purchase the store has paid),
/// and the local pushes LocalPushManager sets when the game is paused.
/// </summary>
public class PlatformTests
{
	// The shipped table archive, the revision Resources/attached names.
	internal static void LoadTables()
	{
		Singleton<TableManager>.Instance.Clear();
		string revision = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Resources", "attached.txt"))[0].Split(',')[0];
		Singleton<TableManager>.Instance.LoadTables(Path.Combine(AppContext.BaseDirectory, "StreamingAssets", revision + Encryption.FILE_EXTENTION));
	}

	[Fact]
	public void InAppManager_PaidPurchase_IsVerifiedByTheServer_ThenConsumed()
	{
		EngineHost.Reset();
		LoadTables();
		GoogleIAB.SetPurchasesForTests("archery.cash.100");
		string consumed = null;
		InAppManager.ConsumeCompleteEvent onConsume = id => consumed = id;
		InAppManager.OnConsumeCompleteEvent += onConsume;
		try
		{
			using var server = new UITests.Server();
			Singleton<GameObjectNetworkFrame>.Instance.Init();
			Singleton<GameObjectNetworkFrame>.Instance.Listener.AddListener();

			InAppManager.Instance.PurchaseItem("archery.cash.100", string.Empty, "lobby");
			var request = server.Receive<Pack_Purchase>(C2GSProtocol.PurchaseItem);
			Assert.Equal(1001, request.shopId);
			Assert.Contains("archery.cash.100", request.receipt);
			server.Send(GS2CProtocol.PurchaseItemResult, new Pack_PurchaseItems { shopID = 1001, clientKey = request.clientKey });

			Assert.True(server.Wait(() => consumed != null));
			Assert.Equal("archery.cash.100", consumed);
			Assert.Null(InAppManager.Instance.ActivatedProductID);
		}
		finally
		{
			InAppManager.OnConsumeCompleteEvent -= onConsume;
			GoogleIAB.SetPurchasesForTests();
		}
	}

	[Fact]
	public void LocalPushManager_OnPause_SchedulesThePushesItsTableNames()
	{
		EngineHost.Reset();
		LoadTables();
		Singleton<UserManager>.Instance.ClearAll();
		I2.Loc.LocalizationManager.CurrentLanguage = "English";
		using var server = new UITests.Server();
		Singleton<GameObjectNetworkFrame>.Instance.Init();
		Singleton<GameObjectNetworkFrame>.Instance.Listener.AddListener();
		// Free chips (reward center row 1, every 4 hours) and the free roulette spin (row 2, daily),
		// both collected now.
		DateTime now = Singleton<GlobalData>.Instance.GetServerTime();
		var rewards = new Pack_PeriodRewardItem();
		foreach (int row in new[] { 1, 2 })
		{
			var item = new PeriodRewardItem();
			UITests.Set(item, "_tableID", row);
			item.SetLastUpdatedTime(now);
			rewards.list.Add(item);
		}
		server.Send(GS2CProtocol.PeriodRewardItemList, rewards);
		Assert.True(server.Wait(() => Singleton<GameObjectNetworkFrame>.Instance.GetPeriodRewards.Count(item => item.LastUpdatedTime == now) == 2));
		// A saga with one heart of five, refilled now: four more at 20 minutes each.
		Singleton<GlobalData>.Instance.SaveSagaDataInLocal(new JSONSaga { stamina = 1, recovertime = DateTime.UtcNow.Ticks });
		new GameObject("LocalPushManager").AddComponent<LocalPushManager>();
		TextWriter console = Console.Out;
		var log = new StringWriter();
		Console.SetOut(log);
		try
		{
			EngineHost.Pause(true);
		}
		finally
		{
			Console.SetOut(console);
			PlayerPrefs.DeleteKey("SagaData");
		}

		Assert.DoesNotContain("Exception", log.ToString());
		string[] calls = log.ToString().Split('\n').Where(line => line.StartsWith("Android: ")).ToArray();
		Assert.StartsWith("Android: CancelNotification(", calls[0]);
		// The tickets have no refill time from the server, so theirs is past and not set.
		string[][] pushes = calls.Skip(1).Select(line => line.TrimEnd().TrimEnd(')').Split(", ")).ToArray();
		Assert.All(pushes, push => Assert.Equal("Android: LocalNotification(UnityEngine.AndroidJavaObject", push[0]));
		Assert.Equal(new[] { "2", "3", "4" }, pushes.Select(push => push[4]));
		Assert.Equal(new[] { 80, 240, 1440 }, pushes.Select(push => (int)Math.Round(int.Parse(push[1]) / 60.0)));
		Assert.Equal(new[] { "Your saga hearts are full. Go on with the saga!", "Free chips are waiting for you!", "Your free roulette spin is ready!" }, pushes.Select(push => push[3]));
	}
}
