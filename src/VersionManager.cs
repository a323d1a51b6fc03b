/*
 * Decides where the resource table bundle and the asset list come from, fetches them one at a time
 * through WWWManager, caches new versions in the temporary cache folder and loads them into
 * TableManager and ResourceManager. Versions shipped in the build are read at construction.
 * LoadResourceData compares them with the versions named by the server URLs and fills a queue.
 * SetNextDownload takes one entry per finished callback until the queue is empty or an entry runs
 * out of retries, and then calls the end callback.
 */
using UnityEngine;
using System.IO;
using System;
using System.Collections.Generic;

public class VersionManager : Singleton<VersionManager>
{
	/// <summary>
	/// A failure only raises try_count, because WWWManager has already queued the request again.
	/// The fourth failure, when the count is already 3, gives up the entry.
	/// </summary>
	private const int TRY_MAX_COUNT = 3;

	/// <summary>
	/// Version state per kind: attached is the version shipped in the build, target is the version
	/// named by the server URL, and extension is the suffix of the cached file name.
	/// </summary>
	private sealed class VersionData
	{
		public string attached;
		public string target;
		public string extension;

		public string GetAttachedFileName(){ return string.Format("{0}{1}", this.attached, this.extension); }
		public void Init(string ext)
		{
			this.extension = ext;
			this.target = string.Empty;
		}
	}
	private class DownloadData
	{
		public VersionType type;
		public string target_version;
		public string target_url;
		public int try_count;
	}
	public enum VersionType
	{
		None,
		Resource,
		Asset,
	}
	private VersionData m_ResourceData = new VersionData();
	private VersionData m_AssetData = new VersionData();

	private List<DownloadData> m_listDownload = new List<DownloadData>();		//다운로드 리스트
	private DownloadData m_activatedDownload;

	private Action<VersionType, float> m_eventProcessing;	// 처리 과정 callback
	private Action<bool> m_eventEnd;								// 다운로드 종료 callback
	private string m_baseAssetURL; 

	public VersionManager()
	{
		LoadVersion();
	}

    public static bool LoadAttachedVersion(AssetVersionManager.PlatformType type, out string resource_version, out string asset_version)
    {
		resource_version = string.Empty;
		asset_version = string.Empty;

		TextAsset asset = Resources.Load("attached") as TextAsset;

		if(asset == null)
			return false;

		//revision 정보를 읽어온다.
		var versions = asset.text.Split('\n');
		if(versions.Length < (int)type)
			return false;

		// Lines are indexed by the platform enum value, and each line holds the resource and asset
		// versions separated by a comma. Carriage returns are stripped in case the lines end in
		// CRLF.
		var subs = versions[(int)type].Split(',');

		resource_version = subs[0].Replace("\r", string.Empty);
		asset_version = subs[1].Replace("\r", string.Empty);

		return true;
    }

	public void Clear()
	{
		m_listDownload.Clear();
		m_activatedDownload = null;
		m_baseAssetURL = string.Empty;
		m_eventProcessing = null;
	}


	#region Init
	void LoadVersion()
	{
        // Always reads the AOS line. The out parameters write straight into the attached fields,
        // and Init afterwards leaves those fields untouched.
        LoadAttachedVersion(AssetVersionManager.PlatformType.AOS, out m_ResourceData.attached, out m_AssetData.attached);

		m_ResourceData.Init(Encryption.FILE_EXTENTION);
		m_AssetData.Init(AssetVersionManager.FILE_EXTENTION);
	}
	string GetVersionFilePath() { return string.Format("{0}{1}", Application.temporaryCachePath, Path.DirectorySeparatorChar); }
	public string GetAssetURL() { return m_baseAssetURL; }
	string GetAssetUrl(string data, AssetVersionManager.PlatformType type)
	{
		// The asset argument is a comma-separated list indexed by platform enum value. A list too
		// short for the platform gives an empty string, and then no asset entry is queued.
		var split_url = data.Split(',');
		if(split_url.Length > (int)type)
			return split_url[(int)type];
		return string.Empty;
	}
	#endregion

	/// <summary>
	/// 자신의 Local Data중에서 Data를 불러옵니다.
	/// </summary>
	/// <param name="eventEnd"></param>
	public void LoadLocalResourceData(Action<bool> eventEnd)
	{
		string ResourceURL = m_ResourceData.attached;
		string AssetURL = m_AssetData.attached;
		LoadResourceData(ResourceURL, AssetURL, eventEnd);
	}

	/// <summary>
	/// Table 및 Asset List를 다운로드하여 data를 새로 save하고 불러온다 
	/// </summary>
	/// <param name="res_url"></param>
	/// <param name="asset_url"></param>
	/// <param name="eventEnd"></param>
	public void LoadResourceData(string res_url, string asset_url, Action<bool> eventEnd)
	{
		if(string.IsNullOrEmpty(res_url) == false && res_url.Contains("http://") == false)
			res_url = "http://" + res_url;

		// parsing
		string AssetURL = GetAssetUrl(asset_url, AssetVersionManager.PlatformType.AOS);

		if(string.IsNullOrEmpty(AssetURL) == false && AssetURL.Contains("http://") == false)
			AssetURL = "http://" + AssetURL;

		m_eventEnd = eventEnd;

		// The base asset address is everything before the first "Asset" in the URL, with trailing
		// slashes removed. When the URL has no such text, the previous value is kept.
		if(string.IsNullOrEmpty(AssetURL) == false && AssetURL.Contains("Asset"))
			m_baseAssetURL = AssetURL.Substring(0, AssetURL.IndexOf("Asset")).TrimEnd('\\', '/');

		// Resource is queued before Asset, so the tables always load before the asset list.
		CheckDownloadData(VersionType.Resource, res_url, m_ResourceData);
		CheckDownloadData(VersionType.Asset, AssetURL, m_AssetData);

		// If nothing was queued, this reports success at once.
		SetNextDownload(true);
	}
	public void SetCallback(Action<VersionType, float> callbackProcess) { m_eventProcessing = callbackProcess; }

	//@ 다운로드 할 데이터를 리스트에 담을 준비를 한다.
	void CheckDownloadData(VersionType type, string url, VersionData data)
	{
		// The version is the URL's file name without its extension: a URL ending in r120.dat
		// targets r120. A missing URL or name queues nothing for that kind.
		var target = string.IsNullOrEmpty(url) == false ? Path.GetFileNameWithoutExtension(url) : string.Empty;
		if(string.IsNullOrEmpty(target)) return;

		data.target = target;

		// Entries built from the streaming-assets path carry no target version, so their bytes are
		// loaded but never written to the cache. For assets, the bundled list, when present, is
		// queued ahead of a differing server version.
		if(type == VersionType.Resource)
		{
			//@ 번들에 포함된 리소스가 최신판이면 다운로드를 건너뛴다.
			if(data.attached == target)
			{
				// 번들에 포함된 리소스가 최신판이면 패스 
				AddDownloadList(type, string.Format("{0}{1}", CommonDefines.GetStreamingAssetResourceFolder(), data.GetAttachedFileName()));	// 번들에 포함된 파일은 리소스파일이기 때문에
			
			}else
			{
				// 번들에 포함된 리소스가 최신판이 아니면 다운로드 한다
				AddDownloadList(type, url, target, data.extension);
			}
		}else
		{
			//에셋의 경우, 번들에 포함된 Asset와 사용중인 리소스 중 같은게 없다면 또 다운로드 한다.
			if(string.IsNullOrEmpty(data.attached) == false)
			{
				// 재활용
				AddDownloadList(type, string.Format("{0}{1}", CommonDefines.GetStreamingAssetResourceFolder(), data.GetAttachedFileName()));	// 번들에 포함된 파일은 리소스파일이기 때문에
			}
			

			//@ 번들에 포함된 에셋이 다운로드 받을 버젼과 일치하는가
			if(data.attached != target)
			{
				// 서버의 에셋이 다르면 다운로드 한다.
				AddDownloadList(type, url, target, data.extension);
			}
		}
	}
	void AddDownloadList(VersionType type, string url)
	{
		var data = new DownloadData();
		data.type = type;
		data.target_version = null;
		data.target_url = url;

		m_listDownload.Add(data);
	}
	void AddDownloadList(VersionType type, string url, string target_version, string ext)
	{
		var data = new DownloadData();
		data.type = type;
		data.target_version = target_version;
		string filePath = string.Format("{0}{1}{2}", GetVersionFilePath(), target_version, ext);
		// A cached copy is preferred. If the cache folder already holds target_version plus the
		// extension, the entry reads it through a file URL instead of the network. With neither a
		// cached file nor a URL, the entry is dropped.
		if(File.Exists(filePath) == false)					// local안에 없으면
			data.target_url = url;
		else
			data.target_url = string.Format("file://{0}", filePath);

		if(string.IsNullOrEmpty(data.target_url)) return;

		m_listDownload.Add(data);
	}
	void SetNextDownload(bool is_success)
	{
		// Callbacks clear m_activatedDownload before calling this, so each completion moves the
		// queue forward by exactly one entry.
		if(m_activatedDownload != null) return;

		if(is_success && m_listDownload.Count > 0)
		{
			m_activatedDownload =  m_listDownload[0];
			m_listDownload.RemoveAt(0);

			//@ 데이터를 저장해야하는지?
			if(m_eventEnd != null)
			{
				// LoadResourceData always stores its eventEnd, so only a null argument picks the
				// path that just caches to disk. Otherwise progress is forwarded and
				// OnCallbackLoad also parses the bytes.
				MonoSingleton<WWWManager>.Instance.eventProgress += UpdateProcessing;
				MonoSingleton<WWWManager>.Instance.LoadWWWAsync(m_activatedDownload.target_url, OnCallbackLoad);
			}else
			{
				MonoSingleton<WWWManager>.Instance.LoadWWWAsync(m_activatedDownload.target_url, OnCallbackDownload);
			}
		}else
		{
			// Reached when the queue is empty or after a failure. Progress is reset with None and
			// 0, and then the end callback receives is_success.
			Utility.SafeInvoke(m_eventProcessing, VersionType.None, 0f);
			Utility.SafeInvoke(m_eventEnd, is_success);
		}
	}

	/// <summary>
	/// File 만들기
	/// </summary>
	void OnCallbackDownload(WWWManager.WWWObject data)
	{
		if(MonoSingleton<WWWManager>.Instance.IsSuccess(data))
		{
			// Only entries with a network version are written; bundled entries have no target
			// version.
			var version_data = m_activatedDownload.type == VersionType.Asset ? m_AssetData : m_ResourceData;
			if(string.IsNullOrEmpty(m_activatedDownload.target_version) ==false)
				WriteData(data, string.Format("{0}{1}", m_activatedDownload.target_version, version_data.extension));

			m_activatedDownload = null;
			SetNextDownload(true);
		}else
		{
			if (m_activatedDownload.try_count >= TRY_MAX_COUNT)
			{
				// Removes the request that WWWManager queued again after the failure, which ends
				// its retries before the queue goes on with a failure result.
				MonoSingleton<WWWManager>.Instance.Clear(m_activatedDownload.target_url);
				m_activatedDownload = null;
				SetNextDownload(false);
			}
			else
			{
				m_activatedDownload.try_count++;
			}
		}
	}

    /// <summary>
	/// File에 해당하는 데이터를 로딩시켜준다
	/// </summary>
    /// <param name="data"></param>
	void OnCallbackLoad(WWWManager.WWWObject data)
	{
		if(MonoSingleton<WWWManager>.Instance.IsSuccess(data))
		{
			// Progress is unsubscribed on success and on the final failure, but not between
			// retries, so progress keeps coming while the same entry is retried.
			MonoSingleton<WWWManager>.Instance.eventProgress -= UpdateProcessing;
			var version_data = m_activatedDownload.type == VersionType.Asset ? m_AssetData : m_ResourceData;
			if(string.IsNullOrEmpty(m_activatedDownload.target_version) == false)
			{
				WriteData(data, string.Format("{0}{1}", m_activatedDownload.target_version, version_data.extension));
			}

			switch(m_activatedDownload.type)
			{
				case VersionType.Asset:
					// asset_using is true only for the bundled copy, which has no target version.
					// That copy is loaded without recording a revision, while a downloaded version
					// is saved as the revision in use before the list loads.
					bool asset_using = true;
					if (string.IsNullOrEmpty(m_activatedDownload.target_version) == false)
						asset_using = false;
					if (m_AssetData.attached == m_activatedDownload.target_version || asset_using == false)
					{
						Singleton<LocalData>.Instance.SaveString(LocalData.DataType.UsingAssetRevision, version_data.target);
					}
					MonoSingleton<ResourceManager>.Instance.LoadAssetList(asset_using, data.www.bytes);
					break;
				case VersionType.Resource:
					// Resource always records the server target as the revision in use, including
					// when the bundled file was loaded because it matched.
					Singleton<LocalData>.Instance.SaveString(LocalData.DataType.UsingResourceRevision, version_data.target);
					Singleton<TableManager>.Instance.LoadTables(data.www.bytes);
					break;
			}

			m_activatedDownload = null;
			SetNextDownload(true);
		}else
		{
			if (m_activatedDownload.try_count >= TRY_MAX_COUNT)
			{
				MonoSingleton<WWWManager>.Instance.Clear(m_activatedDownload.target_url);
				MonoSingleton<WWWManager>.Instance.eventProgress -= UpdateProcessing;
				m_activatedDownload = null;
				SetNextDownload(false);
			}
			else
			{
				m_activatedDownload.try_count++;
			}
		}
	}

	void UpdateProcessing(float rate)
	{
		if(m_activatedDownload != null)
			Utility.SafeInvoke(m_eventProcessing, m_activatedDownload.type, rate);
	}

	bool WriteData(WWWManager.WWWObject data, string target_file_name)
	{
		string file_path = string.Format("{0}{1}", GetVersionFilePath(), target_file_name);

		// A file that already exists is kept and counts as success, so each version is written
		// once. A failed write deletes the partial file and returns false.
		if(File.Exists(file_path) == false)
		{
			try
			{
				using (FileStream Fs = new FileStream(file_path, FileMode.Create))
				{
					var temp_data = data.www.bytes;
					Fs.Write(temp_data, 0, temp_data.Length);
				}
			}
			catch (Exception e)
			{
				Debug.LogError(e);
				try { File.Delete(file_path); } catch (Exception) { }
				return false;
			}
		}

		return true;
	}
	public string GetFullVersion()
	{
		var full_version = string.Format("{0}.{1}.{2}", GetBundleVersion(), GetResourceVersion(), GetAssetVersion());

		return full_version;
	}
	public string GetBundleVersion()
	{
		return VersionValues.BuildVersion;
    }
	public string GetResourceVersion()
	{
		// The revision saved after the last load wins; before any load, the version shipped in the
		// build is reported.
		var cur_revision = Singleton<LocalData>.Instance.LoadString(LocalData.DataType.UsingResourceRevision);
		if(string.IsNullOrEmpty(cur_revision))
		{
			cur_revision = m_ResourceData.attached;
		}
		return cur_revision;
	}
	public string GetAssetVersion()
	{
		var cur_revision = Singleton<LocalData>.Instance.LoadString(LocalData.DataType.UsingAssetRevision);
		if(string.IsNullOrEmpty(cur_revision))
		{
			cur_revision = m_AssetData.attached;
		}
		return cur_revision;
	}

	/// <summary>
	/// Walks from UnityPlayer's current activity to its application context and PackageManager,
	/// then asks for this package's PackageInfo with the GET_ACTIVITIES flag. The Java bridge works
	/// only in an Android player.
	/// </summary>
	AndroidJavaObject GetPackageInfo () {
		var jcUnityPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		var joCurrentActivity = jcUnityPlayer.GetStatic<AndroidJavaObject> ("currentActivity");
		var joContext = joCurrentActivity.Call<AndroidJavaObject> ("getApplicationContext");
		var joPackageManager = joContext.Call<AndroidJavaObject> ("getPackageManager");
		var joPackageInfo = joPackageManager.Call<AndroidJavaObject> ("getPackageInfo", joContext.Call<string> ("getPackageName"), joPackageManager.GetStatic<int> ("GET_ACTIVITIES"));
		return joPackageInfo;
	}
}
