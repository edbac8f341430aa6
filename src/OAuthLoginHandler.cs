/*
 * Receives login callbacks from Java through AndroidJavaProxy, keeps the access token on success,
 * and reports the outcome through onResult.
 */
using System;
using UnityEngine;

internal class OAuthLoginHandler : AndroidJavaProxy
{
  public Action<bool> onResult;
  public string accessToken;

  public OAuthLoginHandler() : base(
    "me.cyvatec.maybe.LoginCallback")
  {
  }

  public void onSuccess(string accessToken, string refreshToken, long expiresAt)
  {
    Debug.Log($"Success {expiresAt}");
    // The token is stored before onResult fires, so handlers can read it.
    this.accessToken = accessToken;
    onResult?.Invoke(true);
  }

  public void onFail(string errorCode)
  {
    Debug.Log("Fail " + errorCode);
    onResult?.Invoke(false);
  }
}
