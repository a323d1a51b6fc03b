/*
 * Runs the startup sequence as a state machine that moves from the version check through connect,
 * login, data load and in-app purchase recovery to loading the main scene. SetState stores the
 * next state and starts a coroutine that shows the wait UI, waits out the delay and then acts on
 * whatever m_nextState holds at that moment. Web, network and store callbacks move the machine
 * forward. The End state advances only when saga info has arrived, and OnResSagaInfo covers the
 * case where that data comes later. Pending purchases are sent one at a time, and each waits for
 * the server result or the consume callback before the next goes out.
 */
using NetworkCommon;
using Nettention.Proud;
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class InitScene : MonoBehaviour, IMessageListener
{
	/// <summary>
	/// The number of failed review checks that are only counted. The error shows on the fourth
	/// failure, when the count is already 3.
	/// </summary>
	private const int TRY_MAX_COUNT = 3;
	/// <summary>
	/// Values with no case in the SetState switch fall through and do nothing.
	/// </summary>
	private enum State
	{
		None = 0,
		CheckVersion = 1,
		Connect = 2,
		CheckPatch = 3,
		Patch = 4,
		PatchEnd = 5,
		LogIn = 6,
		Load = 7,
		CheckInApps = 8,
		ProcessInAppItems = 9,
		End = 10,
		NextScene = 11,

	}

	/// <summary>
	/// Created in Init and released in OnDestroy.
	/// </summary>
	public MessageListener Listener { get; private set; }

	//Call back function
	[ProtocolMethod((RmiID)1300, NetworkCommon.eMethodSequence.Second)]
	private void OnRegistResult(Pack_FrontServerRegistResult packet)
	{
		scriptTitle.Wait(false);
		scriptTitle.LoginBtn(true);
		StartCoroutine("LoginResult");
	}

	void InitListener()
	{
		Listener = new MessageListener(this);
	}

	void ReleaseListener()
	{
		if (Listener != null)
		{
			Listener.RemoveListener();
		}
	}

	[SerializeField]
	private TitleScript scriptTitle;

	/// <summary>
	/// Shared by both SetState overloads and by OnResSagaInfo. The coroutine reads it only after
	/// its delay, so if SetState runs again during a wait, the last value set wins.
	/// </summary>
	private State m_nextState = State.None;

	private int m_check_vserver_count = 0;		//Vserver 체크 실패 횟수
	/// <summary>
	/// Set by OnResSagaInfo whether or not the request succeeded. Both End and OnResSagaInfo check
	/// it, so the scene change happens whichever of the two comes second.
	/// </summary>
	private bool m_isGetSagaInfo = false;
	/// <summary>
	/// Both End and OnResSagaInfo can request NextScene, and this flag keeps Main from loading
	/// twice.
	/// </summary>
	private bool m_isNextSceneLoaded = false;

	//-- MonoBehaviour Function

	void Awake()
	{

	}

	void Start()
	{
		// Sends an analytics event with the user category, the start-game action and the bundle
		// version.
		GoogleAnalytics.SendEvent(new string[] { AnalyticsDefine.Category.User.ToString(), AnalyticsDefine.Action.StartGame.ToString(), Singleton<VersionManager>.Instance.GetBundleVersion() });
		Init();
	}
	/// <summary>
	/// Makes LoginResult move to Load only once, even if the coroutine is started again.
	/// </summary>
	private bool _isInit = false;
	/// <summary>
	/// Removes the handlers from the static InAppManager events. A static event would otherwise
	/// keep calling into this destroyed object.
	/// </summary>
	void OnDestroy()
	{
		Singleton<VersionManager>.Instance.SetCallback(null);
		ReleaseListener();
		InAppManager.OnCheckInventoryCompleteEvent -= OnInvenCheckComplete;
		InAppManager.OnConsumeCompleteEvent -= OnInAppConsume;

		UIPopupPanelManager.CloseAll();
	}
	//--
	private void Init()
	{
		// Checks through Instance_noneCreate so that a TableManager is not created just to be
		// cleared.
		if (Singleton<TableManager>.Instance_noneCreate != null)
		{
			Singleton<TableManager>.Instance.Clear();
		}

		// Sends download progress from the version manager to the title UI. OnDestroy clears this
		// callback.
		Singleton<VersionManager>.Instance.SetCallback(scriptTitle.UpdateDownloadState);

		m_check_vserver_count = 0;
		m_isGetSagaInfo = false;

		UIPopupPanel title_popup = Singleton<PopupUI>.Instance.GetPanel("Title");
		UIPopupPanelManager.Play(title_popup);

		// These subscriptions are matched by the unsubscribes in OnDestroy.
		InAppManager.OnCheckInventoryCompleteEvent += OnInvenCheckComplete;
		InAppManager.OnConsumeCompleteEvent += OnInAppConsume;
		InitListener();

		SetState(State.CheckVersion, 0f);
	}

	private void SetState(State next, float delay = 0f)
	{
		m_nextState = next;
		StartCoroutine(SetState(delay));
	}

	/// <summary>
	/// Before every state it shows the wait indicator and disables login. OnRegistResult is what
	/// re-enables the button.
	/// </summary>
	private IEnumerator SetState(float delay)
	{
		scriptTitle.Wait(true);
		scriptTitle.LoginBtn(false);

		yield return new WaitForSeconds(delay);

		switch (m_nextState)
		{
			case State.CheckVersion:
				{
					// Users marked as live skip the review check and go straight to the non-review
					// server.
					bool _re = Singleton<LocalData>.Instance.LoadBool(LocalData.DataType.IsLiveUser, false);
					if (_re)
					{
						SetConnectState(false);
					}
					else
					{
						// Any other user fetches the review URL, and OnResCheckVServer compares
						// the response with the bundle version. An empty URL means no check is
						// made.
						string _url = UrlData.GetCheckReviewUrl();
						if (!string.IsNullOrEmpty(_url))
							WWWManager.Instance.LoadWWWAsync(_url, OnResCheckVServer);
						else
							SetConnectState(false);
					}
				}
				break;

			case State.Connect:
				// The network frames are initialized before the server URL request, and the
				// response goes to the Authenticator callback.
				Singleton<GameObjectNetworkFrame>.Instance.Init();
				Singleton<MatchNetworkFrame>.Instance.Init();
				string url = UrlData.VServerURL(default(KeyValuePair<string, int>));

				WWWManager.Instance.LoadWWWAsync(url, Authenticator.Instance.WWWCallback);
				break;

			case State.Load:
				{
					// Sends the saga info request and moves on to LogIn after 1 second without
					// waiting for the response. That response is waited for only at End.
					scriptTitle.Wait(true);
					scriptTitle.LoginBtn(false);
					WWWManager.Instance.RequestSagaInfo(Singleton<UserManager>.Instance.LocalUser.ID, OnResSagaInfo);
					ResourceManager.Instance.Initialize();

					SetState(State.LogIn, 1f);
				}
				break;

			case State.LogIn:
				string fbIDForBusiness = "<facebook-business-id-1>";
				fbIDForBusiness = "<facebook-business-id-2>";

				// 캐릭터 생성 이전에 바인드 하면 Null로 나옥ㅁ.패치중 ㄲ사이기 때문
				Singleton<UserManager>.Instance.LocalUser.playerData.ValidateItems();
				// The static fields are filled in before the prefab is instantiated, and only when
				// no instance exists yet.
				if (GameGoliath.Instance == null)
				{
					GameGoliath.user_id = Singleton<UserManager>.Instance.LocalUser.ID.ToString();
					GameGoliath.sessionId = Authenticator.Instance_noneCreate.IntantGUIDKey;
					GameGoliath.facebookIdnr = Singleton<UserManager>.Instance.LocalUser.playerData.FBUserID;
					GameGoliath.facebookBusinessIdnr = fbIDForBusiness;
					Instantiate(Resources.Load("Prefab/MCGoliathObject"));
				}

				SetState(State.CheckInApps, 0f);
				break;

			case State.CheckInApps:
				// The local offset from UTC. For example, UTC+9 gives 9 hours. Rounding absorbs
				// the few ticks between the two clock reads.
				TimeSpan dt = DateTime.Now.Subtract(DateTime.UtcNow);	//local time - UTC time
				GCMManager.Setup(Singleton<UserManager>.Instance.LocalUser.ID.ToString(), Mathf.RoundToInt((float)dt.TotalHours));

				// Passes the product IDs from the store table to InAppManager. No state is set
				// here; the machine goes on when OnInvenCheckComplete fires.
				List<TableHeader.TableHeader_Store> _list = Singleton<TableManager>.Instance.GetInAppItems();
				if (_list != null)
				{
					string[] _data = new string[_list.Count];
					for (int i = 0, _max = _list.Count; i < _max; i++)
						_data[i] = _list[i].ProductID;

					InAppManager.Instance.Clear();
					InAppManager.Instance.Init(_data);
				}
				break;

			case State.ProcessInAppItems:
				// If purchases are pending, RePurchaseProcess runs and moves to End through
				// OnRePurchaseProcessEnd. Otherwise it moves to End at once.
				bool _check = CheckExistProductsToConsume(OnRePurchaseProcessEnd);
				if (!_check)
					SetState(State.End, 0f);

				break;

			case State.End:
				// If saga info has not arrived yet, m_nextState stays End, and OnResSagaInfo moves
				// to NextScene when the data arrives.
				if (m_isGetSagaInfo)
				{
					SetState(State.NextScene, 0f);
				}
				break;

			case State.NextScene:
				{
					if (m_isNextSceneLoaded)
						break;
					m_isNextSceneLoaded = true;

					// When the intro tutorial is needed, Main loads additively and this scene
					// stays loaded. Otherwise Main replaces this scene.
					bool _play_tutorial = Singleton<TutorialManager>.Instance.IsNeedPlayTutorial(TutorialManager.Type.Init);

					if (_play_tutorial)
						SceneManager.LoadScene(CommonDefines.Scenes.Main.ToString(), LoadSceneMode.Additive);
					else
						SceneManager.LoadScene(CommonDefines.Scenes.Main.ToString());
				}
				break;
		}
	}

	/// <summary>
	/// Picks the review or live server, starts a localization version check if a checker exists,
	/// then goes to Connect.
	/// </summary>
	private void SetConnectState(bool is_review_version)
	{
		UrlData.SetReviewServer(is_review_version);
		if (VolatileMonoSingleton<LocalizationVersionChecker>.Instance_noneCreate != null)
		{
			VolatileMonoSingleton<LocalizationVersionChecker>.Instance_noneCreate.CheckLocalizationVersion();
		}
		SetState(State.Connect, 0f);
	}

	private void OnRePurchaseProcessEnd()
	{
		SetState(State.End, 0f);
	}

	/// <summary>
	/// Compares the dot-separated version parts as strings. The build counts as the review build
	/// only if both have the same number of parts and every part matches. For example, "1.2.3"
	/// against "1.2.3" is review, while "1.2.4" or "1.2" is not.
	/// </summary>
	private void OnResCheckVServer(WWWManager.WWWObject data)
	{
		if (WWWManager.Instance.IsSuccess(data))
		{
			m_check_vserver_count = 0;

			bool is_review_version = false;
			string bundle_ver = Singleton<VersionManager>.Instance.GetBundleVersion();
			// The response is compared as raw text, so a trailing newline or a leading zero such
			// as "02" makes a part differ.
			String vserver_ver = data.www.text;

			if (!string.IsNullOrEmpty(bundle_ver) && !string.IsNullOrEmpty(vserver_ver))
			{
				string[] owner_ver_code = bundle_ver.Split('.');
				string[] check_ver_code = vserver_ver.Split('.');

				if (owner_ver_code.Length == check_ver_code.Length)
				{
					bool ver_check = true;

					for (int i = 0, count = owner_ver_code.Length; i < count; i++)
					{
						if (owner_ver_code[i] != check_ver_code[i])
						{
							ver_check = false;
							break;
						}
					}

					is_review_version = ver_check;
				}
			}

			SetConnectState(is_review_version);
		}
		else
		{
			// WWWManager queues a failed download again by itself, so failures only count up here;
			// once the count passes TRY_MAX_COUNT, the queued request is cleared and the error shows.
			if (m_check_vserver_count < TRY_MAX_COUNT)
				++m_check_vserver_count;
			else
			{
				// PATCHURL이 실패하면 타이틀 화면으로 돌아가기 때문에 실패한 URL를 Cache에서 지운다.
				WWWManager.Instance.Clear(UrlData.GetCheckReviewUrl());
				// Resets the count so a later attempt gets the full number of retries again.
				m_check_vserver_count = 0;
				BasePhase.ProcessError(LocalizationManager.GetTermTranslation("Network_Error"), LocalizationManager.GetTermTranslation("Network_ErrorInfo"));
			}
		}
	}

	private void RetryFacebookLoginWhenError306(string errorCode)
	{
		Singleton<FacebookInterface>.Instance.Login(null);
	}

	/// <summary>
	/// A successful inventory check leads to purchase processing, and a failed one skips to End.
	/// </summary>
	private void OnInvenCheckComplete(bool result)
	{
		if (result)
			SetState(State.ProcessInAppItems, 0f);
		else
			SetState(State.End, 0f);
	}

	/// <summary>
	/// The success flag is ignored; saga info counts as received either way.
	/// </summary>
	private void OnResSagaInfo(bool success)
	{
		m_isGetSagaInfo = true;

		if (m_nextState == State.End)
		{
			SetState(State.NextScene, 0f);
		}
	}

	// 인앱 결재 결과 수신 콜백
	[ProtocolMethod((RmiID)1400, NetworkCommon.eMethodSequence.Second)]
	void OnPurchaseItemResult(Pack_PurchaseItems packet)
	{
		// The server result for the product at the head of m_listProducts.
		SetConsumeProcess(packet.errCode);
	}

	/// <summary>
	/// Fires when a consume completes. It drops the head product and lets RePurchaseProcess send
	/// the next one.
	/// </summary>
	private void OnInAppConsume(string id)
	{
		SetNextInappProduct(id);
	}


	/// <summary>
	/// Polls every frame until the already_login preference is non-empty. On server index 5 it
	/// marks the user as live, so later launches skip the review check in CheckVersion.
	/// </summary>
	IEnumerator LoginResult()
	{
		while (true)
		{
			string already_login = PlayerPrefs.GetString("already_login");
			if (!_isInit && !string.IsNullOrEmpty(already_login))
			{
				if (UrlData.ActiveServerIndex == 5)
				{
					Singleton<LocalData>.Instance.SaveBool(LocalData.DataType.IsLiveUser, true);
				}
				_isInit = true;
				SetState(State.Load, 0f);
				yield break;
			}
			else
			{
				yield return null;
			}
		}
	}


	//--

	private bool m_isRePurchaseProcessing = false;
	private List<InAppManager.PurchasedProductInfo> m_listProducts = null;

	/// <summary>
	/// Called when RePurchaseProcess has emptied the list.
	/// </summary>
	private Action m_actionProcessEnd = null;


	/// <summary>
	/// Returns true only when the purchased list is not empty and the coroutine has been started.
	/// It returns false for an empty list and leaves m_listProducts null.
	/// </summary>
	bool CheckExistProductsToConsume(Action action)
	{
		m_listProducts = null;

		List<InAppManager.PurchasedProductInfo> list = InAppManager.Instance.GetPurchasedList();

		if (list.Count > 0)
		{
			m_listProducts = list;
			m_actionProcessEnd = action;

			StartCoroutine("RePurchaseProcess");
		}

		return m_listProducts != null;
	}

	/// <summary>
	/// A duplicated receipt, no error and an item already owned all count as delivered, so the head
	/// item is consumed. Any other error drops the item without consuming it.
	/// </summary>
	void SetConsumeProcess(ErrCode error_code)
	{
		switch (error_code)
		{
			case ErrCode.Receipt_Verify_Duplicated:
			case ErrCode.ErrorNone:
			case ErrCode.AlreadyHaveItem:
				InAppManager.Instance.ConsumeItem(m_listProducts[0].productID, m_listProducts[0].purchaseKey);
				break;

			default:
				SetNextInappProduct(null);
				break;
		}
	}

	/// <summary>
	/// product_id is not used; the head entry is always the one removed. Clearing the flag lets
	/// RePurchaseProcess send the next request on its next frame.
	/// </summary>
	void SetNextInappProduct(string product_id)
	{
		if (m_listProducts != null && m_listProducts.Count > 0)
		{
			m_listProducts.RemoveAt(0);
		}

		m_isRePurchaseProcessing = false;
	}

	/// <summary>
	/// Blocks touch input and handles one product per request. It sends the request, sets the flag,
	/// then yields frames until SetNextInappProduct clears the flag. A table ID of 0 means the
	/// product is not in the table, so that product is dropped without a request.
	/// </summary>
	IEnumerator RePurchaseProcess()
	{

		m_isRePurchaseProcessing = false;
		Singleton<PopupUI>.Instance.PlayTouchDefence(PopupUI.TOUCH_DEFENCE_TYPE.INAPP);

		while (m_listProducts.Count > 0)
		{
			if (!m_isRePurchaseProcessing)
			{
				int _table_id = Singleton<TableManager>.Instance.GetInAppItemID(m_listProducts[0].productID);

				// 해당 아이템 아이디가 서버에 없으므로 지울거야
				if (_table_id == 0)
					SetNextInappProduct(null);
				else
				{
					m_isRePurchaseProcessing = true;
					Singleton<GameObjectNetworkFrame>.Instance.RequestPurchaseItem(_table_id, m_listProducts[0].receipt, m_listProducts[0].purchaseKey);
				}
			}

			yield return null;
		}

		Singleton<PopupUI>.Instance.StopTouchDefence(PopupUI.TOUCH_DEFENCE_TYPE.INAPP);

		if (m_actionProcessEnd != null) m_actionProcessEnd();
	}
}
