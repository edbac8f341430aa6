/*
 * Bridges Unity to an Android Java login class through static JNI calls, keeping the activity, the
 * Java class, one shared handler and the logged-in flag in static fields. Login loads the activity
 * and class on first use and reports null if the activity is missing. It then points the handler's
 * callback at the caller's delegate and runs Init once. A non-empty token from the Java Login call
 * is reported at once; otherwise the result comes later through the handler. Logout calls do
 * nothing until Login has loaded the class.
 */
using System;
using UnityEngine;

public class NaverUtil
{
    private static AndroidJavaClass loginClass = null;
    private static AndroidJavaObject currentActivity = null;
    private static bool isInitiated = false;
    private static OAuthLoginHandler handler;
    private static bool isLogin = false;

    public static bool IsLogin()
    {
        return isLogin;
    }

    public static void Login(Action<string> onResult)
    {
        if (currentActivity == null)
        {
            AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            if (currentActivity == null)
            {
                onResult?.Invoke(null);
                return;
            }
        }

        if (loginClass == null)
        {
            loginClass = new AndroidJavaClass("me.cyvatec.maybe.NaverLogin");
            if (loginClass == null)
            {
                onResult?.Invoke(null);
                return;
            }
        }

        if (handler == null)
        {
            handler = new OAuthLoginHandler();
        }

        // Reassigned on each call, so only the latest caller's delegate receives later handler
        // results.
        handler.onResult = (result) =>
        {
            isLogin = result;
            if (result)
            {
                onResult?.Invoke(handler.accessToken);
            }
            else
            {
                onResult?.Invoke(null);
            }
        };

        // The flag is static and never reset, so Init runs once per process, even across logouts.
        if (isInitiated == false)
        {
            loginClass.CallStatic("Init", currentActivity, handler);
            isInitiated = true;
        }

        string state = loginClass.CallStatic<string>("GetState");
        Debug.Log("Naver state: " + state);

        string accessToken = loginClass.CallStatic<string>("Login");
        Debug.Log("accessToken (cached) " + !string.IsNullOrEmpty(accessToken));

        // A null or empty token gives no immediate result, so the caller waits for the handler
        // callback.
        if (!string.IsNullOrEmpty(accessToken))
        {
            isLogin = true;
            onResult?.Invoke(accessToken);
        }
    }

    public static void Logout()
    {
        if (loginClass == null)
        {
            return;
        }

        loginClass.CallStatic("Logout");
        isLogin = false;
    }

    public static void LogoutComplete()
    {
        if (loginClass == null)
        {
            return;
        }

        loginClass.CallStatic("LogoutComplete");
        isLogin = false;
    }
}
