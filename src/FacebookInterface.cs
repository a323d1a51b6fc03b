/// <summary>
/// Wraps the Facebook Unity SDK for two login flows that share the single m_callback field. With no
/// callback, Login asks for read permissions, OnLoginCallback then queries the Graph API for first
/// name and email, and OnGetInfoCallback reports the email and attaches the account through
/// GameObjectNetworkFrame. With a callback, Login handles the token in one of three ways: it reuses
/// a stored token that is valid for more than ten days, refreshes one that is closer to expiry, or
/// logs in anew. Every one of these routes ends by passing the token and user ID, or two empty
/// strings, to that callback. Init has to run first so the SDK is ready.
/// </summary>
public class FacebookInterface : Singleton<FacebookInterface>
{
	/// <summary>
	/// Set on every Login call, so a second Login made before the first finishes replaces the
	/// callback that the pending SDK result will call.
	/// </summary>
	private System.Action<string, string> m_callback;

	public FacebookInterface()
		: base()
	{
	}

	public void Init()
	{
		if (!Facebook.Unity.FB.IsInitialized)
		{
			// The SDK calls OnInitCallback when initialization ends, and OnHideUnity whenever an
			// SDK view hides or reveals the game.
			Facebook.Unity.FB.Init(new Facebook.Unity.InitDelegate(this.OnInitCallback), new Facebook.Unity.HideUnityDelegate(this.OnHideUnity), null);
		}
		else
		{
			// The SDK is already initialized, so the app-activation event is logged at once
			// instead of waiting for OnInitCallback.
			Facebook.Unity.FB.ActivateApp();
		}
	}

	public void Login(System.Action<string, string> callback = null)
	{
		// Stored even when null, because the null path never reads it.
		this.m_callback = callback;
		if (callback == null)
		{
			System.Collections.Generic.List<string> perms = new System.Collections.Generic.List<string>();
			perms.Add("public_profile");
			perms.Add("email");
			perms.Add("user_friends");
			System.Collections.Generic.List<string> permissions = perms;
			Facebook.Unity.FB.LogInWithReadPermissions(permissions, new Facebook.Unity.FacebookDelegate<Facebook.Unity.ILoginResult>(this.OnLoginCallback));
		}
		else
		{
			Facebook.Unity.AccessToken currentAccessToken = Facebook.Unity.AccessToken.CurrentAccessToken;
			if (currentAccessToken == null || string.IsNullOrEmpty(currentAccessToken.UserId))
			{
				System.Collections.Generic.List<string> perms2 = new System.Collections.Generic.List<string>();
				perms2.Add("public_profile");
				perms2.Add("email");
				perms2.Add("user_friends");
				System.Collections.Generic.List<string> permissions2 = perms2;
				Facebook.Unity.FB.LogInWithReadPermissions(permissions2, new Facebook.Unity.FacebookDelegate<Facebook.Unity.ILoginResult>(this.OnAuthCallback));
			}
			else if (currentAccessToken.ExpirationTime < System.DateTime.UtcNow.AddDays(10.0))
			{
				// The token exists but expires less than ten days from now, so it is refreshed and
				// OnRefeshCallback answers the caller. For example, an expiry 5 days away gives 5
				// < 10.
				Facebook.Unity.FB.Mobile.RefreshCurrentAccessToken(new Facebook.Unity.FacebookDelegate<Facebook.Unity.IAccessTokenRefreshResult>(this.OnRefeshCallback));
			}
			else
			{
				// The token is valid for at least ten more days, so the caller is answered
				// synchronously without contacting the SDK.
				Utility.SafeInvoke<string, string>(callback, currentAccessToken.TokenString, currentAccessToken.UserId);
			}
		}
	}

	private void OnInitCallback()
	{
		if (Facebook.Unity.FB.IsInitialized)
		{
			Facebook.Unity.FB.ActivateApp();
		}
	}

	private void OnHideUnity(bool isGameShown)
	{
		if (!isGameShown)
		{
			// Freezes game time while an SDK view covers the game; setting 1 restores normal
			// speed.
			UnityEngine.Time.timeScale = 0f;
		}
		else
		{
			UnityEngine.Time.timeScale = 1f;
		}
	}

	private void OnAuthCallback(Facebook.Unity.ILoginResult result)
	{
		if (Facebook.Unity.FB.IsLoggedIn)
		{
			Facebook.Unity.AccessToken currentAccessToken = Facebook.Unity.AccessToken.CurrentAccessToken;
			this.m_callback(currentAccessToken.TokenString, currentAccessToken.UserId);
		}
		else
		{
			// On a failed login the callback gets two empty strings in place of the token and user
			// ID.
			Utility.SafeInvoke<string, string>(this.m_callback, string.Empty, string.Empty);
		}
	}

	private void OnRefeshCallback(Facebook.Unity.IAccessTokenRefreshResult result)
	{
		if (Facebook.Unity.FB.IsLoggedIn)
		{
			Facebook.Unity.AccessToken currentAccessToken = Facebook.Unity.AccessToken.CurrentAccessToken;
			Utility.SafeInvoke<string, string>(this.m_callback, currentAccessToken.TokenString, currentAccessToken.UserId);
		}
		else
		{
			Utility.SafeInvoke<string, string>(this.m_callback, string.Empty, string.Empty);
		}
	}

	private void OnLoginCallback(Facebook.Unity.ILoginResult result)
	{
		if (Facebook.Unity.FB.IsLoggedIn)
		{
			// Cancelled or failed logins stop here and no callback runs; on success only
			// first_name and email are requested.
			Facebook.Unity.FB.API("/me?fields=first_name,email", Facebook.Unity.HttpMethod.GET, new Facebook.Unity.FacebookDelegate<Facebook.Unity.IGraphResult>(this.OnGetInfoCallback), null);
		}
	}

	private void OnGetInfoCallback(Facebook.Unity.IGraphResult result)
	{
		if (string.IsNullOrEmpty(result.Error) && !result.Cancelled)
		{
			Facebook.Unity.AccessToken currentAccessToken = Facebook.Unity.AccessToken.CurrentAccessToken;
			if (currentAccessToken != null && !string.IsNullOrEmpty(currentAccessToken.UserId))
			{
				System.Collections.Generic.Dictionary<string, object> dictionary = (System.Collections.Generic.Dictionary<string, object>)result.ResultDictionary;
				string text = string.Empty;
				// A missing email becomes an empty string, which is still passed to
				// EventUserEmail.
				if (dictionary.ContainsKey("email"))
				{
					text = dictionary["email"].ToString();
				}
				MonoSingleton<MCGoliathManager>.Instance.EventUserEmail(text);
				// The session ID is the fallback name when the profile has no first_name.
				string sessionName = Singleton<UserManager>.Instance.LocalUser.playerData.SessionID.ToString();
				if (dictionary.ContainsKey("first_name"))
				{
					sessionName = dictionary["first_name"].ToString();
				}
				Singleton<GameObjectNetworkFrame>.Instance.RequestAttachFacebook(currentAccessToken.UserId, currentAccessToken.TokenString, sessionName);
			}
		}
	}
}
