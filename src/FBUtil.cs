/*
 * Wraps the Facebook Unity SDK to produce an access token string for the caller. Login initializes
 * the SDK when needed, then _Login reuses the cached token while unexpired, refreshes it once
 * expired, or asks the user to log in when no token exists. Every failure path passes null to the
 * callback instead of throwing. Logout does nothing before initialization and completes only after
 * the SDK reports the session as ended.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using UniRx.Async;
using UnityEngine;

public class FBUtil
{
    public static bool IsLogin()
    {
        return FB.IsLoggedIn;
    }

    /// <summary>
    /// The callback receives either a token string or null, and it may run later, after
    /// initialization finishes.
    /// </summary>
    public static void Login(Action<string> onResult)
    {
        if (FB.IsInitialized)
        {
            _Login(onResult);
        }
        else
        {
            // IsInitialized is checked again inside the callback to tell a successful init from a
            // failed one. The visibility handler does nothing.
            FB.Init(delegate ()
            {
                if (FB.IsInitialized)
                {
                    _Login(onResult);
                }
                else
                {
                    Debug.Log("FB: fail to Init");
                    onResult(null);
                }
            }, isGameShown => { }, null);
        }
    }

    static void _Login(Action<string> onResult)
    {
        Debug.Log($"FB: IsLoggedIn {FB.IsLoggedIn} IsInitialized {FB.IsInitialized}");
        // A null current token means there is no session. A non-null token may still be expired,
        // which is handled below.
        AccessToken token = AccessToken.CurrentAccessToken;

        if (token == null)
        {
            Debug.Log("FB: current token null");
            // Only the public_profile read permission is requested.
            FB.LogInWithReadPermissions(new List<string>() { "public_profile" }, result =>
            {
                // Null, error and cancel are checked in that order, and AccessToken is read only
                // after all three pass.
                if (result == null)
                {
                    Debug.Log("FB: login result null");
                    onResult(null);
                    return;
                }
                else if (!string.IsNullOrEmpty(result.Error))
                {
                    Debug.Log($"FB: login result Error {result.Error}");
                    onResult(null);
                    return;
                }
                else if (result.Cancelled)
                {
                    Debug.Log("FB: login cancel");
                    onResult(null);
                    return;
                }
                else
                {
                    Debug.Log("FB: login access token received");
                    onResult(result.AccessToken.TokenString);
                }
            });
        }
        else
        {
            // The check uses local DateTime.Now. A token whose expiry is still ahead is returned
            // right away, without a refresh.
            if (System.DateTime.Now < token.ExpirationTime)
            {
                Debug.Log("FB: cached access token used");
                onResult(token.TokenString);
            }
            else
            {
                Debug.Log($"FB: cached access token expired ExpirationTime: {token.ExpirationTime}");
                // The refresh result goes through the same null, error and cancel checks as the
                // login result.
                FB.Mobile.RefreshCurrentAccessToken( result =>
                {
                    if (result == null)
                    {
                        Debug.Log("FB: refresh result null");
                        onResult(null);
                        return;
                    }
                    else if (!string.IsNullOrEmpty(result.Error))
                    {
                        Debug.Log($"FB: refresh result Error {result.Error}");
                        onResult(null);
                        return;
                    }
                    else if (result.Cancelled)
                    {
                        Debug.Log("FB: refresh cancel");
                        onResult(null);
                        return;
                    }
                    else
                    {
                        Debug.Log("FB: refresh access token received");
                        onResult(result.AccessToken.TokenString);
                    }

                });
            }
        }

    }

    public async static UniTask Logout()
    {
        if(!FB.IsInitialized)
        {
            return;
        }

        FB.LogOut();

        // IsLoggedIn is polled every Update frame, so an awaiting caller resumes only once the
        // logout has taken effect.
        await UniTask.WaitWhile(() => FB.IsLoggedIn, PlayerLoopTiming.Update);
    }

    protected static void HandleResult(IResult result)
    {

    }
}
