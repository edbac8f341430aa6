// Stand-in for the Facebook SDK's login (Facebook.Unity): init, read-permission login, token refresh
// and logout, answering on the frame loop with a stand-in token; a test may make the login cancel.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    /// <summary>
    /// Imitates Facebook login on the frame loop: where the real SDK shows a login dialog, a login
    /// here gets a fixed token at once, or reports a cancel when a test sets CancelLogin.
    /// </summary>
    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    class LoginResult : ILoginResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public AccessToken AccessToken { get; set; }
    }

    public class AccessToken
    {
        public string TokenString { get; private set; }
        public DateTime ExpirationTime { get; private set; }

        /// <summary>The signed-in person's token, or null.</summary>
        public static AccessToken CurrentAccessToken { get { return FB.state.Value.token; } }

        internal static AccessToken Issue()
        {
            return FB.state.Value.token = new AccessToken { TokenString = "facebook-stand-in-token", ExpirationTime = DateTime.Now.AddDays(60) };
        }
    }

    public static class FB
    {
        internal class State { public bool initialized, cancel; public AccessToken token; }
        internal static readonly PerRun<State> state = new PerRun<State>();

        /// <summary>Set by a test: the person closes the login dialog, so the login reports a cancel.</summary>
        public static bool CancelLogin { get { return state.Value.cancel; } set { state.Value.cancel = value; } }

        public static bool IsInitialized { get { return state.Value.initialized; } }
        public static bool IsLoggedIn { get { return state.Value.token != null; } }

        /// <summary>
        /// Here onHideUnity is never called and authResponse is ignored, unlike the SDK.
        /// </summary>
        public static void Init(Action onInitComplete, Action<bool> onHideUnity = null, string authResponse = null)
        {
            Engine.Post(() =>
            {
                state.Value.initialized = true;
                onInitComplete?.Invoke();
            });
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, Action<ILoginResult> callback)
        {
            Debug.Log("[Facebook] login asks for " + string.Join(",", permissions));
            Engine.Post(() => callback(CancelLogin ? new LoginResult { Cancelled = true } : new LoginResult { AccessToken = AccessToken.Issue() }));
        }

        public static void LogOut() { state.Value.token = null; }

        public static class Mobile
        {
            public static void RefreshCurrentAccessToken(Action<ILoginResult> callback)
            {
                Engine.Post(() => callback(IsLoggedIn ? new LoginResult { AccessToken = AccessToken.Issue() } : new LoginResult { Error = "no access token to refresh" }));
            }
        }
    }
}
