using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using TableHeader;
using UnityEngine;
using Xunit;

/// <summary>
/// Start-up data, asset bundles, downloads and the saga save, as the program drives them.
/// </summary>
public class AssetTests
{
	static string[] AttachedRevisions()
	{
		return File.ReadAllLines(Path.Combine(EngineHost.ResourcesPath, "attached.txt"))[0].Split(',');
	}

	// Downloads finish on other threads: frames keep to the wall clock so WWWManager's timeouts
	// don't fire early.
	static bool RunUntil(Func<bool> condition)
	{
		bool real_time = EngineHost.RealTime;
		EngineHost.RealTime = true;
		try { return EngineHost.RunUntil(condition, 300); }
		finally { EngineHost.RealTime = real_time; }
	}

	[Fact]
	public void LoadResourceData_AttachedRevisions_LoadsBundledTablesAndAssetList()
	{
		EngineHost.Reset();
		Singleton<TableManager>.Instance.Clear();
		string[] revisions = AttachedRevisions();

		// The version result names the server's table archive and asset lists (AOS first); equal
		// revisions use the copies shipped under StreamingAssets.
		bool? loaded = null;
		Singleton<VersionManager>.Instance.LoadResourceData("assets.test/Resource/" + revisions[0] + Encryption.FILE_EXTENTION,
			"assets.test/Asset/AOS/" + revisions[1] + ".av,assets.test/Asset/IOS/" + revisions[1] + ".av", ok => loaded = ok);
		Assert.True(RunUntil(() => loaded != null));
		Assert.True(loaded);
		Assert.NotNull(TableManager.GetData<TableHeader_Store>(TableManager.TableType.Store, 2102));
		Assert.Equal("http://assets.test", Singleton<VersionManager>.Instance.GetAssetURL());

		// The asset list names the icon bundle, so ResourceManager can load from it.
		Texture2D icon = null;
		MonoSingleton<ResourceManager>.Instance.LoadImage("ItemIcon#Bow101", 0, (is_default, tex) => icon = tex);
		Assert.True(RunUntil(() => icon != null));
	}

	[Fact]
	public void GetGameObject_ListedBundle_CallsBackDefaultThenModel()
	{
		EngineHost.Reset();
		MonoSingleton<ResourceManager>.Instance.LoadAssetList(true, File.ReadAllBytes(Path.Combine(Application.streamingAssetsPath, AttachedRevisions()[1] + AssetVersionManager.FILE_EXTENTION)));

		int calls = 0;
		GameObject model = null;
		MonoSingleton<ResourceManager>.Instance.GetGameObject(ResourceManager.ObjType.Bow, "Bow#Bow_Oak", (is_default, obj) => {
			calls++;
			if (!is_default) model = obj;
		}, 0, 0);
		Assert.Equal(1, calls);
		Assert.True(RunUntil(() => model != null));
		Assert.Contains("Bow_Oak", model.name);
	}

	[Fact]
	public void LoadWWWAsync_FailedDownload_IsRetried()
	{
		EngineHost.Reset();
		// A free port on this machine; the listener fails the first request and serves the second.
		string url = "http://127.0.0.1:" + TestRun.FreePort() + "/";
		var listener = new HttpListener();
		listener.Prefixes.Add(url);
		listener.Start();
		Task.Run(() => {
			for (int i = 0; i < 2; i++)
			{
				HttpListenerContext context = listener.GetContext();
				context.Response.StatusCode = i == 0 ? 500 : 200;
				using (var writer = new StreamWriter(context.Response.OutputStream)) writer.Write("10001");
			}
		});

		try
		{
			int failures = 0;
			string body = null;
			MonoSingleton<WWWManager>.Instance.LoadWWWAsync(url + "Resource/10001.tbl", data => {
				if (MonoSingleton<WWWManager>.Instance.IsSuccess(data)) body = data.www.text;
				else failures++;
			});
			Assert.True(RunUntil(() => body != null));
			Assert.Equal(1, failures);
			Assert.Equal("10001", body);
		}
		finally
		{
			listener.Close();
		}
	}

	[Fact]
	public void SaveSagaDataInLocal_ReadsBackTheSameSaga()
	{
		EngineHost.Reset();
		JSONSaga saga = new JSONSaga { pid = 42, sagadata = "1,3,2", stamina = 4, recovertime = 600, time = 636000000000 };
		Singleton<GlobalData>.Instance.SaveSagaDataInLocal(saga);

		EngineHost.Reset();
		JSONSaga read = Singleton<GlobalData>.Instance.GetSagaDataInLocal();
		Assert.Equal(JsonUtility.ToJson(saga), JsonUtility.ToJson(read));
	}
}
