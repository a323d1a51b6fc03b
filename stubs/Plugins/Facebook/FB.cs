// Stand-in for the Facebook SDK for Unity. Sign-in is not rebuilt: the SDK initialises, the user is
// never logged in, a login answers as cancelled, and graph and token calls answer with an error.
// Callbacks are made at once.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET }

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult { }
    public interface IGraphResult : IResult { }
    public interface IAccessTokenRefreshResult : IResult { }

    public class AccessToken
    {
        // No one logs in, so there is never a current token.
        public static AccessToken CurrentAccessToken => null;
        public string UserId { get; }
        public string TokenString { get; }
        public DateTime ExpirationTime { get; }
    }

    public static class FB
    {
        const string NotLoggedIn = "Not logged in";

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void ActivateApp() => Debug.Log("Facebook: app activated");

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback) =>
            callback?.Invoke(new Result(null, true));

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, IDictionary<string, string> formData = null) =>
            callback?.Invoke(new Result(NotLoggedIn, false));

        public static class Mobile
        {
            public static void RefreshCurrentAccessToken(FacebookDelegate<IAccessTokenRefreshResult> callback) =>
                callback?.Invoke(new Result(NotLoggedIn, false));
        }

        class Result : ILoginResult, IGraphResult, IAccessTokenRefreshResult
        {
            public Result(string error, bool cancelled) { Error = error; Cancelled = cancelled; }
            public string Error { get; }
            public bool Cancelled { get; }
            public IDictionary<string, object> ResultDictionary { get; } = new Dictionary<string, object>();
        }
    }
}
