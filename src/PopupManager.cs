/*
 * Creates NGUI popups as children of a UI root the caller passes in, and remembers the latest
 * notice, reward, simple and webview popup. The singleton is loaded from Resources on first access
 * and kept across scene loads. Network errors reach ShowErrorPopup through the handler installed
 * by SetDefaultNetworkHandler. ShowErrorPopup first lets HandleCommonError deal with session,
 * suspension, withdrawal and maintenance codes, then maps the remaining codes to localized
 * messages. Notice, error and confirm popups use a separate prefab when the active scene name
 * contains "ViewerScene".
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class PopupManager : MonoBehaviour
{
	private static PopupManager _instance = null;
	public static PopupManager Instance
	{
		get
		{
			// Unity's bool test on an object is false for a destroyed object as well as for null,
			// so a destroyed instance is loaded again.
			if (!_instance)
			{
				_instance = Resources.Load<PopupManager>("Objects/PopupManager");
				DontDestroyOnLoad(_instance.gameObject);
				_instance.Init();
			}
			return _instance;
		}
	}

	[SerializeField]
	private GameObject noticePopupPrefab;
	[SerializeField]
	private GameObject loadingPanelPrefab;
	[SerializeField]
	private GameObject commonLoadingPanelPrefab;
    [SerializeField]
    private GameObject gameNoticePopupPrefab;
    [SerializeField]
    private GameObject couponPopupPrefab;
	[SerializeField]
	private GameObject rewardPopupPrefab;
	[SerializeField]
	private GameObject webviewPopupPrefab;
	[SerializeField]
	private GameObject simplePopupPrefab;

	private SimplePopup lastSimplePopup = null;
	/// <summary>
	/// Holds the realtimeSinceStartup value at which the last simple popup was shown; it starts at
	/// zero.
	/// </summary>
	[System.NonSerialized]
	private float lastSimplePopupTime = 0.0f;

	private NoticePopup lastNoticePopup = null;
	private RewardPopup lastRewardPopup = null;
	private WebviewPopup lastWebviewPopup = null;

	private void Init()
	{
		lastSimplePopupTime = 0.0f;
	}

	/// <summary>
	/// A null uiRoot returns without creating anything, as in every Show method here.
	/// </summary>
	public void ShowNoticePopup(GameObject uiRoot, string text, System.Action onClick = null)
	{
		if (uiRoot == null)
		{
			return;
		}

		GameObject popupObj;

        var scene = SceneManager.GetActiveScene();

        if (scene.name.Contains("ViewerScene"))
            popupObj = NGUITools.AddChild(uiRoot, gameNoticePopupPrefab);
        else
            popupObj = NGUITools.AddChild(uiRoot, noticePopupPrefab);

        NoticePopup popup = popupObj.GetComponent<NoticePopup>();
		if (popup == null)
		{
			return;
		}

		lastNoticePopup = popup;
		popup.ShowNoti(text, onClick);
	}

    /// <summary>
    /// The coupon popup gets no setup and is not tracked, so HideLastPopup does not close it.
    /// </summary>
    public void ShowCouponPopup(GameObject uiRoot)
    {
        if (uiRoot == null)
        {
            return;
        }

        GameObject popupObj = NGUITools.AddChild(uiRoot, couponPopupPrefab);

        CouponPopup popup = popupObj.GetComponent<CouponPopup>();
        if (popup == null)
        {
            return;
        }
    }

    public void ShowCouponRewardPopup(GameObject uiRoot)
	{
		if (uiRoot == null)
		{
			return;
		}

		GameObject popupObj = NGUITools.AddChild(uiRoot, rewardPopupPrefab);

		RewardPopup popup = popupObj.GetComponent<RewardPopup>();
		if (popup != null)
		{
			lastRewardPopup = popup;
			popup.CouponRewardShow();
		}
	}

	public void ShowEventRewardPopup(GameObject uiRoot, RewardEventTableData rewardData)
	{
		if (uiRoot == null)
		{
			return;
		}

		GameObject popupObj = NGUITools.AddChild(uiRoot, rewardPopupPrefab);

		RewardPopup popup = popupObj.GetComponent<RewardPopup>();
		if (popup != null)
		{
			lastRewardPopup = popup;
			popup.ShowEventReward(rewardData);
		}
	}

	/// <summary>
	/// Throttles simple popups to one per 1.5 real seconds. For example, if the last one was shown
	/// at 10.0 s, a call at 11.0 s has passedTime 1.0 and is dropped unless force is set, in which
	/// case the previous popup is closed and the new one shown; a call at 11.6 s goes through
	/// normally.
	/// </summary>
	public void ShowSimplePopup(GameObject uiRoot, string text, System.Action onEnd = null, bool force = false)
	{
		const float SimplePopupInterval = 1.5f;

		if (uiRoot == null)
		{
			return;
		}

		float realtime = Time.realtimeSinceStartup;
		float passedTime = realtime - lastSimplePopupTime;
		if (passedTime < SimplePopupInterval)
		{
			if (force)
			{
				if (lastSimplePopup != null)
					lastSimplePopup.Close();
			}
			else
			{
				return;
			}
		}

		GameObject popupObj = NGUITools.AddChild(uiRoot, simplePopupPrefab);

		SimplePopup popup = lastSimplePopup = popupObj.GetComponent<SimplePopup>();
		if (popup == null)
		{
			return;
		}

		// The timestamp moves only when a SimplePopup component was found and shown.
		lastSimplePopupTime = realtime;
		popup.Show(text, onEnd);
	}

	/// <summary>
	/// Returns true after showing its own popup when errorCode is one of the account or maintenance
	/// codes listed below. Returns false for a null uiRoot or any other code, leaving the message
	/// to the caller. In LoadingScene the logout-and-return-to-title action is left out, so the
	/// popup there only closes.
	/// </summary>
	public bool HandleCommonError(GameObject uiRoot, ErrorCode errorCode)
	{
		if (uiRoot == null)
		{
			return false;
		}

		string textMessage = null;
		System.Action onClick = null;

		bool handled = false;

		bool isLoadingScene = SceneManager.GetActiveScene().name.Equals("LoadingScene");

		switch (errorCode)
		{
			// 토큰, 유저 오류
			case ErrorCode.Unauthorized:
			case ErrorCode.InvalidToken:
			case ErrorCode.InvalidUid:
				textMessage = LocaleTable.GetString("error_session_invalid");

				if (!isLoadingScene)
				{
					onClick = () =>
					{
						UserManager.Instance.Logout();
						SceneChanger.GoToTitle();
					};
				}

				handled = true;
				break;

			case ErrorCode.SuspendedUser:
				// The fallback text uses a date seven days from now; it is replaced when the last
				// response holds an expireDate that parses.
				textMessage = LocaleTable.GetString("suspend_user", System.DateTime.Now.AddDays(7));

				if (UserManager.Instance.LastResponseData == null)
				{
					Debug.LogError("no LastResponseData");
				}
				else
				{
					string dateString = UserManager.Instance.LastResponseData["expireDate"];

					System.DateTime dateTime;
					if (!string.IsNullOrEmpty(dateString) && System.DateTime.TryParse(dateString, out dateTime))
					{
						string suspendText = LocaleTable.GetString("suspend_user", dateTime.ToString("yyyy.MM.dd HH:mm:ss"));
						string reasonString = "";
						string reason = UserManager.Instance.LastResponseData["reason"];
						if(!string.IsNullOrEmpty(reason))
                        {
							reasonString = LocaleTable.GetString("suspend_reason", reason);
						}

						// When the response has no reason, the second line is empty and the
						// message ends with a newline.
						textMessage = $"{suspendText}\n{reasonString}";
					}
				}

				if (!isLoadingScene)
				{
					onClick = () =>
					{
						UserManager.Instance.Logout();
						SceneChanger.GoToTitle();
					};
				}

				handled = true;
				break;
			case ErrorCode.WithdrawnUser:
				textMessage = LocaleTable.GetString("error_withdraw");

				if (!isLoadingScene)
				{
					onClick = () =>
					{
						UserManager.Instance.Logout();
						SceneChanger.GoToTitle();
					};
				}

				handled = true;
				break;
			case ErrorCode.UnderMaintenance:
				string txt = "";
				if (UserManager.Instance.LastResponseData == null)
				{
					Debug.LogError("no LastResponseData");
				}
				else
				{
					var end = UserManager.Instance.LastResponseData["endDate"];
					System.DateTime dateTime;
					if (!string.IsNullOrEmpty(end) && System.DateTime.TryParse(end, out dateTime))
					{
						txt = LocaleTable.GetString("maintainance_text", dateTime.ToString("yyyy.MM.dd HH:mm"));
					}
				}
				// Maintenance shows a confirm popup itself and leaves textMessage null, so the
				// shared error popup below is skipped. Yes opens the blog URL, logs out and goes
				// to the title; no quits the application. txt stays empty when no endDate parses.
				Instance.ShowConfirmPopup(uiRoot, txt, (isYes) =>
				{
					if (isYes)
					{
						Application.OpenURL(GameConfig.Instance.BLOG_URL);
						UserManager.Instance.Logout();
						SceneChanger.GoToTitle();
					}
					else
					{
						Application.Quit();
					}
				}, LocaleTable.GetString("maintainance_button"), LocaleTable.GetString("common_popup_ok"));
				handled = true;
				break;
		}

		if (handled && textMessage != null)
		{
			ShowErrorPopup(uiRoot, textMessage, onClick);
		}

		return handled;
	}

	public void ShowErrorPopup(GameObject uiRoot, string cmd, ErrorCode errorCode, System.Action onClick = null)
	{
		if (uiRoot == null)
		{
			return;
		}

		string textMessage = null;
		bool ignored = false;

		// Common codes are fully handled there, so none of the cases below ever sees them.
		if (HandleCommonError(uiRoot, errorCode))
		{
			return;
		}

		switch (errorCode)
		{
			// These codes, like any code not listed, leave textMessage null and fall through to
			// the generic message.
			case ErrorCode.InvalidNovel:
			case ErrorCode.InvalidEpisode:
			case ErrorCode.InvalidCharacter:
			case ErrorCode.InvalidItem:
			case ErrorCode.InvalidGalleryItem:
			case ErrorCode.InvalidBranch:
				break;
			case ErrorCode.InvalidReadline:
				// 읽은 점만 올라가지 않은 것이므로 에러메세지를 보여 주지 않습니다.
				ignored = true;
				break;
			case ErrorCode.NovelNotOpen:
			case ErrorCode.EpisodeNotOpen:
			case ErrorCode.ItemNotOpen:
			case ErrorCode.GalleryItemNotOpen:
			case ErrorCode.EpisodeAlreadyOpen:
			case ErrorCode.ItemAlreadyOpen:
			case ErrorCode.GalleryItemAlreadyOpen:
				break;
			case ErrorCode.LackOfMoney:
				textMessage = LocaleTable.GetString("error_lack_dia");
				break;
			case ErrorCode.LackOfLove:
				textMessage = LocaleTable.GetString("error_lack_love");
				break;
			case ErrorCode.AlreadyItemPurchased:
				textMessage = LocaleTable.GetString("error_already_purchased");
				break;
			case ErrorCode.AlreadyLinkedAccount:
				ignored = true;
				break;
			// store
			case ErrorCode.PurchaseFailure:
				textMessage = LocaleTable.GetString("error_purchase_fail");
				break;
			case ErrorCode.Disconnect:
				textMessage = LocaleTable.GetString("error_disconnect");
				break;
			case ErrorCode.LackOfDiamond:
				textMessage = LocaleTable.GetString("error_lack_dia");
				break;
			case ErrorCode.LackOfHeart:
				textMessage = LocaleTable.GetString("error_lack_heart");
				break;
			case ErrorCode.EventItemWrongTime:
				textMessage = LocaleTable.GetString("error_event_wrong_time");
				break;
			case ErrorCode.RewardNotOpen:
				textMessage = LocaleTable.GetString("error_reward_not_open");
				break;
			case ErrorCode.RewardAlreadyGiven:
				textMessage = LocaleTable.GetString("error_reward_already_given");
				break;
			default:
				break;
		}

		// Ignored codes show nothing, and onClick is never called.
		if (ignored)
		{
			return;
		}

		if (string.IsNullOrEmpty(textMessage))
		{
			// 수정전 오류 메세지
			textMessage = LocaleTable.GetString("popup_errorcode_text");
			// Outside the real build, the enum name is added on a second line, for example the
			// generic text followed by "InvalidNovel".
			if (!GameConfig.IsReal())
			{
				textMessage = textMessage + "\n" + errorCode;
			}
		}

		ShowErrorPopup(uiRoot, textMessage, onClick);
	}

	/// <summary>
	/// Uses the same scene-based prefab choice as ShowNoticePopup and tracks the popup as
	/// lastNoticePopup, so HideLastPopup can close it.
	/// </summary>
	private void ShowErrorPopup(GameObject uiRoot, string text, System.Action onClick)
	{
		if (uiRoot == null)
		{
			return;
		}

		GameObject popupObj;

        var scene = SceneManager.GetActiveScene();

        if (scene.name.Contains("ViewerScene"))
            popupObj = NGUITools.AddChild(uiRoot, gameNoticePopupPrefab);
        else
            popupObj = NGUITools.AddChild(uiRoot, noticePopupPrefab);

        NoticePopup popup = popupObj.GetComponent<NoticePopup>();
		if (popup == null)
		{
			return;
		}

		lastNoticePopup = popup;
		popup.ShowNoti(text, onClick);
	}

	public void ShowConfirmPopup(GameObject uiRoot, string text, System.Action<bool> onClick, string yesText = null, string noText = null)
	{
		if (uiRoot == null)
		{
			return;
		}

		GameObject popupObj;

        var scene = SceneManager.GetActiveScene();

        if (scene.name.Contains("ViewerScene"))
            popupObj = NGUITools.AddChild(uiRoot, gameNoticePopupPrefab);
        else
            popupObj = NGUITools.AddChild(uiRoot, noticePopupPrefab);

        NoticePopup popup = popupObj.GetComponent<NoticePopup>();
		if (popup == null)
		{
			return;
		}

		lastNoticePopup = popup;
		popup.ShowConfirm(text, onClick, yesText, noText);
	}

	/// <summary>
	/// Closes the newest webview popup first, otherwise the newest notice popup. Each is forgotten
	/// once closed, so repeated calls work down to false.
	/// </summary>
	public bool HideLastPopup()
	{
		if (lastWebviewPopup != null)
		{
			lastWebviewPopup.Hide(true);
			lastWebviewPopup = null;
			return true;
		}
		else if (lastNoticePopup != null)
		{
			lastNoticePopup.HideForce();
			lastNoticePopup = null;
			return true;
		}
		return false;
	}

	public void ShowWebviewPopup(GameObject uiRoot, string url, string buttonLabel = null)
	{
		if (uiRoot == null)
		{
			return;
		}

		GameObject popupObj = NGUITools.AddChild(uiRoot, webviewPopupPrefab);

		WebviewPopup popup = popupObj.GetComponent<WebviewPopup>();
		if (popup == null)
		{
			return;
		}

		lastWebviewPopup = popup;
		popup.Show(url, buttonLabel);
	}

	/// <summary>
	/// Returns the panel so the caller can hide it later; returns null when uiRoot is null or the
	/// prefab has no LoadingPanel.
	/// </summary>
	public LoadingPanel ShowLoading(GameObject uiRoot)
	{
		if (uiRoot == null)
		{
			return null;
		}

		GameObject popupObj = NGUITools.AddChild(uiRoot, loadingPanelPrefab);

		LoadingPanel popup = popupObj.GetComponent<LoadingPanel>();
		if (popup == null)
		{
			return null;
		}

		popup.Show();
		return popup;
	}

	public CommonLoadingPanel ShowCommonLoading(GameObject uiRoot)
	{
		if (uiRoot == null)
		{
			return null;
		}

		GameObject popupObj = NGUITools.AddChild(uiRoot, commonLoadingPanelPrefab);

		CommonLoadingPanel popup = popupObj.GetComponent<CommonLoadingPanel>();
		if (popup == null)
		{
			return null;
		}

		popup.Show();
		return popup;
	}

	/// <summary>
	/// One panel shared by the network handlers. It is made only when none exists or its GameObject
	/// is gone, so repeated calls reuse it.
	/// </summary>
	private LoadingPanel networkLoadingPanel = null;
	public void SetDefaultNetworkHandler(GameObject uiRoot)
	{
		if (uiRoot == null)
		{
			return;
		}

		Debug.Log("SetDefaultNetworkHandler");

		if (networkLoadingPanel == null || networkLoadingPanel.gameObject == null)
		{
			GameObject popupObj = NGUITools.AddChild(uiRoot, loadingPanelPrefab);
			networkLoadingPanel = popupObj.GetComponent<LoadingPanel>();
		}
		// Starts hidden; the first callback given to UserManager shows it and the second hides it.
		networkLoadingPanel.gameObject.SetActive(false);

		UserManager.Instance.SetNetworkProgressHandler(
			() =>
			{
				networkLoadingPanel.Show();
			},
			() =>
			{
				networkLoadingPanel.Hide(false);
			}
		);
		// The lambda captures this call's uiRoot, so error popups go under that root until the
		// handler is replaced or cleared.
		UserManager.Instance.SetErrorHandler((string cmd, ErrorCode errorCode, System.Action onClick) =>
			{
				ShowErrorPopup(uiRoot, cmd, errorCode, onClick);
			}
		);
	}

	/// <summary>
	/// Drops the panel reference without destroying the panel, and unregisters both UserManager
	/// handlers.
	/// </summary>
	public void ClearDefaultNetworkHandler()
	{
		Debug.Log("ClearDefaultNetworkHandler");
		networkLoadingPanel = null;
		UserManager.Instance.SetNetworkProgressHandler(null, null);
		UserManager.Instance.SetErrorHandler(null);
	}

}
