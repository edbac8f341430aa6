/*
 * Wraps Google Play Games sign-in and reads one value from a purchase receipt. IsLogin and Login
 * set up and activate the Play Games platform the first time either runs, asking for an ID token.
 * Login then passes the token, or null, to a callback. ParseReceipt digs through nested JSON for
 * an event group index and falls back to 0.
 */
using System;
using System.Collections.Generic;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.Purchasing;

public class GoogleUtil
{
    /// <summary>
    /// Set by Init. IsLogin and Login check it, so the platform is configured only on the first
    /// call to either of them.
    /// </summary>
    private static bool isInitiated = false;

    public static bool IsLogin()
    {
        if (!isInitiated)
            Init();
        return PlayGamesPlatform.Instance.IsAuthenticated();
    }

    private static void Init()
    {
        Debug.Log("Google Init");
        // RequestIdToken lets GetIdToken return a token after sign-in. The config is installed
        // before Activate.
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
            .RequestIdToken()
            .Build();
        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.DebugLogEnabled = true;
        PlayGamesPlatform.Activate();
        isInitiated = true;
    }

    public static void Login(Action<string> onResult, bool slient)
    {
        if (!isInitiated)
            Init();

        // If an earlier sign-in left a non-empty token, it is passed straight to onResult without
        // authenticating again.
        string token = PlayGamesPlatform.Instance.GetIdToken();
        
        if (string.IsNullOrEmpty( token ))
        {
            // slient goes to Authenticate as its second argument. onResult runs only inside the
            // callback, with null if sign-in fails or returns no token.
            PlayGamesPlatform.Instance.Authenticate((bool success) =>
            {
                if (success)
                {
                    token = PlayGamesPlatform.Instance.GetIdToken();
                    Debug.Log("Google: login result " + success);
                    if (string.IsNullOrEmpty(token))
                        onResult.Invoke(null);
                    else
                        onResult.Invoke(token);
                }
                else
                {
                    Debug.Log("Google: login result null");
                    onResult.Invoke(null);
                }
            }, slient);
        } else
        {
            Debug.Log( "Google: cached token" );
            onResult.Invoke(token);
        }        
    }

    public static void Logout()
    {
        PlayGamesPlatform.Instance.SignOut();
    }

    /// <summary>
    /// The receipt's Payload is JSON text. Its json field is JSON text, whose developerPayload is
    /// JSON. That JSON's developerPayload is Base64 of UTF-8 JSON holding eventGroupIndex. Bad
    /// top-level JSON, a missing key or bad Base64 all yield groupIndex 0.
    /// </summary>
    public static void ParseReceipt(string str, out int groupIndex)
    {
        var dic = MiniJson.JsonDecode(str) as Dictionary<string, object>;
        if (dic == null)
        {
            groupIndex = 0;
            return;
        }

        try
        {
            string payLoad = dic["Payload"] as string;
            Dictionary<string, object> dicPayload = MiniJson.JsonDecode(payLoad) as Dictionary<string, object>;
            string json = dicPayload["json"] as string;
            Dictionary<string, object> dicJson = MiniJson.JsonDecode(json) as Dictionary<string, object>;

            string payloadStr = dicJson["developerPayload"] as string;
            Dictionary<string, object> dicPayloadStr = MiniJson.JsonDecode(payloadStr) as Dictionary<string, object>;

            byte[] decodedBytes = Convert.FromBase64String(dicPayloadStr["developerPayload"] as string);
            string ddd = System.Text.Encoding.UTF8.GetString(decodedBytes);
            Dictionary<string, object> dic2 = MiniJson.JsonDecode(ddd) as Dictionary<string, object>;

            var temp = dic2["eventGroupIndex"];

            int val;
            // The value is parsed from its string form, so both 3 and "3" give 3. Text like "abc"
            // gives 0.
            if (int.TryParse(temp.ToString(), out val))
                groupIndex = val;
            else
                groupIndex = 0;
        }
        catch (Exception)
        {
            groupIndex = 0;
        }
    }

    
}
