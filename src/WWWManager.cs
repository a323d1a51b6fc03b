/*
 * Runs one download at a time from a first-in, first-out list of requests, each with its own
 * callback. StartDownload starts a loading coroutine and a timeout coroutine for the first entry.
 * Whichever ends first stops the other and moves the entry to a result queue. IvkProcessCallback
 * then delivers that result and starts the next entry. A failed request is added again before its
 * callback runs, so it retries until the caller removes it with Clear. The saga region exchanges
 * saved saga data with a server through encrypted query strings.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WWWManager : MonoSingleton<WWWManager>
{
	public class WWWObject
	{
		public WWW www;
		public string path;
		public System.Action<WWWObject> eventLoaded;

		public static WWWObject Get(string filepath, System.Action<WWWObject> eventDownloaded)
		{
			WWWObject obj = new WWWObject {
				path = filepath,
				eventLoaded = eventDownloaded,
			};
			return obj;
		}
	}
	public delegate void CallbackLoadComplete(WWWObject www);

	/// <summary>
	/// Measured from the start of each request, so a slow but live download is also cut off.
	/// </summary>
	public float TIMEOUT_TIME = 60.0f;	// 60초 안에 로딩이 다 되지 않는다면 타임아웃 시킨다.

	/// <summary>
	/// Receives the active request's progress every frame and a final 1 when loading completes; a
	/// request that times out sends no final 1.
	/// </summary>
	public System.Action<float> eventProgress;

	private Queue<WWWObject> m_queueLoadedData = new Queue<WWWObject>();
	private List<WWWObject> m_listLoading = new List<WWWObject>();

	//설정된 경로가 있으면 그 경로에서 다운을 받고
	private string m_baseWebPath;

	/// <summary>
	/// Stays true from the start of a request until its callback has run; this flag is what keeps
	/// downloads to one at a time.
	/// </summary>
	private bool m_isProcessing;

	protected override void OnAwake()
	{
		DontDestroyOnLoad(this);
	}

	public void SetBaseWebPath(string basePath)
	{
		m_baseWebPath = basePath;
	}

	public void LoadWWWAsync(string wwwPath, System.Action<WWWObject> eventLoaded)
	{
		m_listLoading.Add(WWWObject.Get(wwwPath, eventLoaded));

		StartDownload();
	}

	public void Clear(string wwwPath)
	{
		if(string.IsNullOrEmpty(wwwPath)) return;

		// When several entries share the path, index ends on the last match, so only that one is
		// removed.
		int index = -1;
		for (int i = 0, max = m_listLoading.Count; i < max; i++)
		{
			if (string.Compare(m_listLoading[i].path, wwwPath) == 0)
				index = i;
		}
		
		if (index >= 0)
		{
			m_listLoading.RemoveAt(index);
		}
	}
	
	public void ClearAll()
	{
		// Coroutines are stopped first so they cannot touch the requests disposed below. Resetting
		// m_isProcessing lets the next LoadWWWAsync start at once.
		StopAllCoroutines();

		while (m_queueLoadedData.Count > 0)
		{
			var data = m_queueLoadedData.Dequeue();

			if (data.www != null)
			{
				data.www.Dispose();
				data.www = null;
			}
		}
		
		for (int i = 0, max = m_listLoading.Count; i < max; i++)
		{
			if (m_listLoading[i].www != null)
			{
				m_listLoading[i].www.Dispose();
				m_listLoading[i].www = null;
			}
		}

		m_listLoading.Clear();

		CancelInvoke("IvkProcessCallback");
		m_isProcessing = false;
	}

	/// <summary>
	/// 다운로드 성공 유무
	/// </summary>
	public bool IsSuccess(WWWObject obj)
	{
		// A timed-out request has a null www, so it counts as a failure just like one with an
		// error.
		return obj.www != null && string.IsNullOrEmpty(obj.www.error);
	}

	void StartDownload()
	{
		if(m_isProcessing) return;

		if(m_listLoading.Count > 0)
		{
			m_isProcessing = true;
			var data = m_listLoading[0];
			// Both coroutines are started by name because they are stopped by name; StopCoroutine
			// with a string only stops coroutines started that way.
			StartCoroutine("StartLoadAsync", data);
			StartCoroutine("CheckTimeOutAsync", data);
		}
	}

	void IvkProcessCallback()
	{
		if(m_queueLoadedData.Count > 0)
		{
			var data = m_queueLoadedData.Dequeue();
			if(data.www != null)
			{
				// A failed result goes back to the end of the loading list before its callback
				// runs, so the callback can remove it with Clear; otherwise it is fetched again.
				if(!string.IsNullOrEmpty(data.www.error))
				{
					m_listLoading.Add(data);
				}
				Utility.SafeInvoke(data.eventLoaded, data);

				// The www is disposed after the callback, so a callback must use its bytes before
				// returning.
				data.www.Dispose();
				data.www = null;
			}else
			{
				m_listLoading.Add(data);
				Utility.SafeInvoke(data.eventLoaded, data);
			}
		}

		m_isProcessing = false;
		StartDownload();
	}

	/// <summary>
	/// 웹에서 받아온 것을 Load시켜주는 함수
	/// </summary>
	/// <param name="data"></param>
	IEnumerator StartLoadAsync(WWWObject data)
	{
		string _fullpath = GetWebPath(data.path);
		data.www = new WWW(_fullpath);
		while(data.www != null && data.www.isDone == false)
		{
			Utility.SafeInvoke(eventProgress, data.www.progress);
			yield return null;
		};
		Utility.SafeInvoke(eventProgress, 1f);
		// Stops the paired timeout so it cannot finish the same request a second time.
		StopCoroutine("CheckTimeOutAsync");

		ProcessNext(data);
		yield break;
	}

	IEnumerator CheckTimeOutAsync(WWWObject data)
	{
		yield return new WaitForSeconds(TIMEOUT_TIME);
		StopCoroutine("StartLoadAsync");	//@ 연결에 실패하거나, timeout이 다 지나버린 경우 중단시켜 줘야 한다.

		if(data.www != null)
		{
			data.www.Dispose();
			data.www = null;
		}

		ProcessNext(data);
		yield break;
	}

	void ProcessNext(WWWObject data)
	{
		m_listLoading.Remove(data);

		m_queueLoadedData.Enqueue(data);
		if(!IsInvoking("IvkProcessCallback"))
		{
			Invoke("IvkProcessCallback", 0);
		}
	}
	
	string GetWebPath(string path)
	{
		if(IsProtocolPath(path)) return path;

		return m_baseWebPath + path;
	}

	bool IsProtocolPath(string path)
	{
		// Uses Contains, so scheme text anywhere in the path skips the base path.
		if (path.Contains("http://") || path.Contains("https://") || path.Contains("file://"))
			return true;
		return false;
	}

	#region 사가


	/// <summary>
	/// Skipped in offline mode. Otherwise the saga is turned into JSON, encrypted and sent as a
	/// query parameter; a null encryption result sends an empty value. The response is never read.
	/// </summary>
	public void RequestUpdateSaga(long session_id, JSONSaga saga_data)
	{
		if (Singleton<GlobalData>.Instance.game_mode == CommonDefines.GameMode.Offline)
			return;
		string data_json = JsonUtility.ToJson(saga_data);
		string encodeData = BraveRix.TS_APIEncryptor.Encrypt(data_json);
		string url = UrlData.GetSagaServer() + "sagaInsert.aspx?pid=" + session_id + "&data=" + ((encodeData == null) ? "" : encodeData);
		StartCoroutine("SendUpdateSaga", url);
	}

	IEnumerator SendUpdateSaga(string url)
	{
		using (WWW www = new WWW(url))
		{
			yield return www;
		}
	}


	public void RequestUpdateSagaLog(Dictionary<string, object> data)
	{
		string dataJson = Prime31.Json.encode(data);
		string encodeData = BraveRix.TS_APIEncryptor.Encrypt(dataJson);
		string url = UrlData.GetSagaServer() + "sendLog.aspx?data=" + ((encodeData == null) ? "" : encodeData);
		StartCoroutine("SendUpdateSagaLog", url);
	}

	IEnumerator SendUpdateSagaLog(string url)
	{
		using (WWW www = new WWW(url))
		{
			yield return www;
		}
	}


	public void RequestSagaInfo(long session_id, System.Action<bool> callback)
	{
		if (Singleton<GlobalData>.Instance.game_mode == CommonDefines.GameMode.Offline)
		{
			Utility.SafeInvoke(callback, true);
			return;
		}

		StartCoroutine("LoadSagaData", new KeyValuePair<long, System.Action<bool>>(session_id, callback));
	}

	IEnumerator LoadSagaData(KeyValuePair<long, System.Action<bool>> data)
	{
		using (WWW www = new WWW(UrlData.GetSagaServer() + "sagaCheck.aspx?pid=" + data.Key))
		{
			yield return www;
			if (string.IsNullOrEmpty(www.error))
			{
				string decryptData = BraveRix.TS_APIEncryptor.Decrypt(www.text);
				// Removes CRLF followed by two spaces from the decrypted text before parsing. The
				// saga itself arrives as JSON text inside returnData.
				string result_data = decryptData.Replace("\r\n  ", string.Empty);
				JSONSagaServer server_check_data = JsonUtility.FromJson<JSONSagaServer>(result_data);
				string server_result = server_check_data.returnData;
				JSONSaga _client_data = Singleton<GlobalData>.Instance.GetSagaDataInLocal(); //클라

				// If both copies exist and share a pid, the server copy is saved locally when its
				// time is equal or newer; otherwise the newer local copy is sent up. If the pids
				// differ, the server copy is taken. A copy that exists on only one side is saved
				// locally or sent up.
				if (!string.IsNullOrEmpty(server_result) && _client_data != null) //로컬데이터, 서버 데이터 둘 다 있으면
				{
					JSONSaga server_data = JsonUtility.FromJson<JSONSaga>(server_result);
					if (server_data.pid == _client_data.pid) //식별자가 일치하면
					{
						if (server_data.time >= _client_data.time)         //최신일 때만 저장
						{
							Singleton<GlobalData>.Instance.SaveSagaDataInLocal(server_data);
						}
						else if (server_data.time < _client_data.time)     //로컬이 최신이라 서버 업데이트
						{
							RequestUpdateSaga(Singleton<UserManager>.Instance.LocalUser.playerData.SessionID, _client_data);
						}
					}
					else //식별자가 다르면
					{           //서버로 식별
						Singleton<GlobalData>.Instance.SaveSagaDataInLocal(server_data);
					}
				}
				else if (!string.IsNullOrEmpty(server_result)) //서버 존재, 로컬 데이터 없음
				{
					JSONSaga server_data = JsonUtility.FromJson<JSONSaga>(server_result);
					Singleton<GlobalData>.Instance.SaveSagaDataInLocal(server_data);
				}
				else if (_client_data != null) //서버데이터 없음, 로컬 서버 데이터 업데이트
				{
					RequestUpdateSaga(Singleton<UserManager>.Instance.LocalUser.playerData.SessionID, _client_data);
				}

				// The callback reports only whether the check request succeeded, not which side
				// won.
				Utility.SafeInvoke(data.Value, true);
			}
			else
			{
				Utility.SafeInvoke(data.Value, false);
			}
		}
	}
	#endregion
}
