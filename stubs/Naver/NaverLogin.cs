// Stand-in for Naver's login plugin on Android (its Java login class, reached through the Java
// bridge): signs in with a stand-in token and reports to the registered callback on the frame loop;
// a test may make the login cancel.
using System;

namespace UnityEngine
{
    public sealed class NaverLoginPlugin : JavaClass
    {
        static readonly PerRun<NaverLoginPlugin> run = new PerRun<NaverLoginPlugin>();
        internal static NaverLoginPlugin Class { get { return run.Value; } }

        /// <summary>Set by a test: the person closes Naver's login screen, so the callback hears a failure.</summary>
        public static bool CancelLogin { get { return Class.cancel; } set { Class.cancel = value; } }

        /// <summary>The callback that Init registered. The game registers it once per process, so it outlives a run.</summary>
        static AndroidJavaProxy callback;
        bool cancel;
        string token;

        public override object CallStatic(string method, object[] args)
        {
            switch (method)
            {
                case "Init":
                    callback = (AndroidJavaProxy)args[1];
                    return null;
                case "GetState":
                    return token == null ? "NEED_LOGIN" : "OK";
                case "Login":
                    // A token kept from before is given at once; otherwise the login screen answers later.
                    if (token != null) return token;
                    Engine.Post(() =>
                    {
                        if (cancel)
                        {
                            callback?.Invoke("onFail", "user_cancel");
                            return;
                        }
                        token = "naver-stand-in-token";
                        callback?.Invoke("onSuccess", token, "naver-stand-in-refresh", DateTimeOffset.Now.AddHours(1).ToUnixTimeSeconds());
                    });
                    return "";
                case "Logout":
                case "LogoutComplete":
                    token = null;
                    return null;
            }
            return null;
        }
    }
}
