/*
 * Drives a settings popup. Start fills the version and user-id labels, and Show resets the scroll
 * view, plays the in-animation and loads the toggle states. Show also remembers the push and
 * night-push values seen on open, so OnCloseClick can compare against them and send only the
 * settings that changed. Each login button soft-links a social account; when the server answers
 * that the account is already linked, ShowAccountSelect lets a guest hard-link or switch to it
 * through SetLink. UpdateButtons recomputes which login and logout buttons are visible after every
 * successful link.
 */
using System;
using System.Collections;
using Debug = UnityEngine.Debug;
using UnityEngine;

public class ConfigPopup : MonoBehaviour
{
	[SerializeField] private GameObject fbLogin, fbLogout;
	[SerializeField] private GameObject googleLogin, googleLogout;
	[SerializeField] private GameObject naverLogin, naverLogout;
	[SerializeField] private GameObject restorePurchaseObj, logoutObj;
	[SerializeField] private Animator animator;
	[SerializeField] private UIToggle musicToggle, soundToggle, pushToggle, nightPushToggle;
	[SerializeField] private UILabel versionLabel, uidLabel;
	[SerializeField] private UITable table;
	[SerializeField] private GameObject accountSelectPrefab = null;

	[Header("- size -")]
	[SerializeField] private GameObject menuContentsObj = null;
	[SerializeField] private GameObject scrollViewObj = null;
	[SerializeField] private UIWidget safeareaWidget = null;

	/// <summary>
	/// Created the first time a guest hits an already-linked account and reused afterwards; its
	/// callbacks are reassigned on every call so they capture the current login method.
	/// </summary>
	private AccountSelectPopup accountSelectPopup;
	public delegate void OnButtonClick();
	public OnButtonClick onTermsClick, onAskClick, onResetClick;

	/// <summary>
	/// Parent of this popup, set in Start; every notice, webview or account popup opened here is
	/// attached under it, so those handlers rely on Start having run first.
	/// </summary>
	private GameObject uiRoot;
	private bool isShow;
	/// <summary>
	/// Toggle values captured in Show; OnCloseClick compares against them, so a toggle switched and
	/// switched back causes no subscription or policy call.
	/// </summary>
	private bool openPush;
	private bool openNightPush;
	public bool IsShow => isShow;

	void Start()
	{
		// NOTE : 모바일에서는 APP_VERSION 값과 빌드 버전넘버를 조합해서 표시
		if (Application.platform == RuntimePlatform.Android)
			versionLabel.text = "ver " + BuildVersionManager.Instance._fullVersion + " b" + BuildVersionManager.Instance._androidBuildVersion;
		else if (Application.platform == RuntimePlatform.IPhonePlayer)
			versionLabel.text = "ver " + BuildVersionManager.Instance._fullVersion + " b" + BuildVersionManager.Instance._iosBuildVersion;
		else
			versionLabel.text = "ver " + BuildVersionManager.Instance._fullVersion;

		// Outside the real configuration the profile name is appended in parentheses after the
		// UID.
		if (GameConfig.IsReal())
			uidLabel.text = UserManager.Instance.UID;
		else
			uidLabel.text = string.Format("{0} ({1})", UserManager.Instance.UID, GameConfig.PROFILE);

		uiRoot = transform.parent.gameObject;

		StartCoroutine(StartSize());
	}

	IEnumerator StartSize()
	{
		// The safe-area height is read only after two frames have finished rendering. It is an
		// integer, so the halving truncates: a height of 1921 places the contents at y = 960.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		menuContentsObj.transform.localPosition = new Vector3(0f, safeareaWidget.height / 2, 0f);
	}

	public void Show()
    {
		gameObject.SetActive(true);
		// Position and clip offset are reset together, as NGUI scroll views move both in step, so
		// the list reopens at its top.
		scrollViewObj.transform.localPosition = new Vector3 (0f, 0f, 0f);
		scrollViewObj.GetComponent<UIPanel>().clipOffset = new Vector2(0f, 0f);
		animator.Play("Popup_Menu_in");
		musicToggle.value = OptionData.Instance.IsMusicOn;
		soundToggle.value = OptionData.Instance.IsSoundOn;
		// Setting a toggle value can fire its change callback; OnPushToggle and OnNightPushToggle
		// return early while isShow is false, and ShowEnd has not set it yet, so no terms popup
		// appears during opening.
		pushToggle.value = openPush = PushManager.Instance._subscribed;
		nightPushToggle.value = openNightPush = UserManager.Instance.IsAgreePolicyNightPush();

		restorePurchaseObj.SetActive(Application.platform == RuntimePlatform.IPhonePlayer);

		UpdateButtons();
		StartCoroutine(ShowEnd());
	}

	/// <summary>
	/// Waits two frames, then at most one extra frame if the in-animation's normalized time is
	/// still below 1. It does not loop, so isShow can turn true before a long animation ends.
	/// </summary>
	IEnumerator ShowEnd()
    {
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1) yield return new WaitForEndOfFrame();

		isShow = true;
	}


	public void Hide()
    {
		animator.Play("Popup_Menu_out");
		// Cleared immediately so toggle callbacks fired while closing are ignored.
		isShow = false;
	}

	/// <summary>
	/// A guest gets a picker where hard linking or logging in as the other account both go through
	/// SetLink with a different link mode. A linked user only sees a notice and is signed out of
	/// that provider's SDK, which makes UpdateButtons treat the provider as logged out.
	/// </summary>
	void ShowAccountSelect(LoginMethod loginMethod)
    {
		if (UserManager.Instance.LastResponseData == null)
        {
			Debug.LogError("no LastResponseData");
			return;
        }

		if (UserManager.Instance.IsGuest)
		{
			// 게스트 현재 계정
			string lastLoginDateStr = (string)UserManager.Instance.LastResponseData["lastLoginDate"];
			DateTime lastLoginDate;
			// A missing or unparsable date only logs an error; the user sees no popup.
			if (string.IsNullOrEmpty(lastLoginDateStr) == false && DateTime.TryParse(lastLoginDateStr, out lastLoginDate) == true)
            {
				if (accountSelectPopup == null)
				{
					var go = NGUITools.AddChild(uiRoot, accountSelectPrefab);
					accountSelectPopup = go.GetComponent<AccountSelectPopup>();
				}
				accountSelectPopup.onHardLink = () =>
				{
					SetLink(loginMethod, LoginLink.hard);
					accountSelectPopup.Hide(false);
				};
				accountSelectPopup.onLoginAs = () =>
				{
					SetLink(loginMethod, LoginLink.none);
					accountSelectPopup.Hide(false);
				};
				accountSelectPopup.Show(loginMethod, lastLoginDate);
			}
			else
            {
				Debug.LogError("no lastLoginDate");
			}
		}
		else
		{
			// 연동유저 기존 계정
			ShowAlreadyLinked();
			if (loginMethod == LoginMethod.Naver)
			{
				NaverUtil.Logout();
			}
			else if (loginMethod == LoginMethod.Facebook)
			{
				FBUtil.Logout();
			}
			else if (loginMethod == LoginMethod.Google)
			{
				GoogleUtil.Logout();
			}
		}
    }

	/// <summary>
	/// Runs the provider login again and sends the new token with the chosen link mode. On success
	/// with LoginLink.none the session belongs to the other account, so the player is sent to the
	/// title scene; with a hard link only the buttons refresh. A null token or a failing error code
	/// shows the login-fail notice.
	/// </summary>
	async void SetLink(LoginMethod loginMethod, LoginLink loginLink)
    {
		Debug.Log($"SetLink {loginMethod} {loginLink}");

		if (loginMethod == LoginMethod.Naver)
		{
			NaverUtil.Login(async token =>
			{
				if (token == null)
				{
					ShowLoginFailPopup();
				}
				else
				{
					ErrorCode errorCode = await UserManager.Instance.LoginWithNaver(token, loginLink);
					if (ErrorCodeHelper.IsSuccess(errorCode))
					{
						if (loginLink == LoginLink.none)
						{
							// 로그인해봤자 게스트임에도 로그아웃한 경우
							SceneChanger.GoToTitle();
						}
						else
						{
							UpdateButtons();
						}
					}
					else
					{
						ShowLoginFailPopup();
					}
				}
			});
		}
		else if (loginMethod == LoginMethod.Facebook)
		{
			FBUtil.Login(async token =>
			{
				if (token == null)
				{
					ShowLoginFailPopup();
				}
				else
				{
					ErrorCode errorCode = await UserManager.Instance.LoginWithFacebook(token, loginLink);
					if (ErrorCodeHelper.IsSuccess(errorCode))
					{
						if (loginLink == LoginLink.none)
						{
							// 로그인해봤자 게스트임에도 로그아웃한 경우
							SceneChanger.GoToTitle();
						}
						else
						{
							UpdateButtons();
						}
					}
					else
					{
						ShowLoginFailPopup();
					}
				}
			});
		}
		else if (loginMethod == LoginMethod.Google)
		{
			GoogleUtil.Login(async token =>
			{
				if (token == null)
				{
					ShowLoginFailPopup();
				}
				else
				{
					ErrorCode errorCode = await UserManager.Instance.LoginWithGoogle(token, loginLink);
					if (ErrorCodeHelper.IsSuccess(errorCode))
					{
						if (loginLink == LoginLink.none)
						{
							// 로그인해봤자 게스트임에도 로그아웃한 경우
							SceneChanger.GoToTitle();
						}
						else
						{
							UpdateButtons();
						}
					}
					else
					{
						ShowLoginFailPopup();
					}
				}
			}, false);
		}
	}

    /// <summary>
    /// A provider shows its logout button only when both the server-side flag and the SDK session
    /// say logged in; any mismatch shows the login button. Google buttons are hidden entirely on
    /// iPhone.
    /// </summary>
    private void UpdateButtons()
    {
		LoginMethod loginMethod = UserManager.Instance.GetCurLoginMethod();

		if (UserManager.Instance.IsFacebookLoggined && FBUtil.IsLogin())
		{
			// facebook SDK도 login되어있는 경우에만 활성화
			fbLogin.SetActive(false);
			fbLogout.SetActive(true);
		}
		else
		{
			fbLogin.SetActive(true);
			fbLogout.SetActive(false);
		}

		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			googleLogin.SetActive(false);
			googleLogout.SetActive(false);
		}
		else
		{
			if (UserManager.Instance.IsGoogleLoggined && GoogleUtil.IsLogin())
			{
				googleLogin.SetActive(false);
				googleLogout.SetActive(true);
			}
			else
			{
				googleLogin.SetActive(true);
				googleLogout.SetActive(false);
			}
		}

		if (UserManager.Instance.IsNaverLoggined && NaverUtil.IsLogin())
		{
			// Naver SDK도 login되어있는 경우에만 활성화
			naverLogin.SetActive(false);
			naverLogout.SetActive(true);
		}
		else
        {
			naverLogin.SetActive(true);
			naverLogout.SetActive(false);
		}

		// The shared logout entry depends on server flags alone, then the table is repositioned so
		// hidden buttons leave no gaps.
		logoutObj.SetActive(UserManager.Instance.IsFacebookLoggined || UserManager.Instance.IsGoogleLoggined || UserManager.Instance.IsNaverLoggined);
		table.Reposition();
	}

	/// <summary>
	/// The popup hides first and the network calls follow. Push subscription is changed directly,
	/// but night push goes through AgreeToPolicies with its last argument matching the toggle, and
	/// PushManager is updated only when that call succeeds. A failure is not reported to the user.
	/// </summary>
	async public void OnCloseClick()
	{
		Hide();

		if (openPush != pushToggle.value)
		{
			if (pushToggle.value)
			{
				PushManager.Instance.SetSubscription(true);
			}
			else
			{
				PushManager.Instance.SetSubscription(false);
			}
		}

		if (openNightPush != nightPushToggle.value)
		{
			if (nightPushToggle.value)
			{
				var result = await UserManager.Instance.AgreeToPolicies(true, true, true, true);
				if (ErrorCodeHelper.IsSuccess(result))
				{
					PushManager.Instance.SetNightPush(true);
				}
			}
			else
			{
				var result = await UserManager.Instance.AgreeToPolicies(true, true, true, false);
				if (ErrorCodeHelper.IsSuccess(result))
				{
					PushManager.Instance.SetNightPush(false);
				}
			}
		}
	}

	public void OnMusicToggle()
	{
		// UIToggle.current is the toggle raising the NGUI event, so these handlers only work when
		// wired as toggle change callbacks.
		SoundManager.Instance.SetMusicOn(UIToggle.current.value);
	}

	public void OnSoundToggle()
	{
		SoundManager.Instance.SetSoundOn(UIToggle.current.value);
	}

	public void OnPushToggle()
	{
		if (!isShow) return;

		if (pushToggle.value)
		{
			// The notice embeds today's date formatted as year.month.day.
			PopupManager.Instance.ShowSimplePopup(uiRoot, LocaleTable.GetString("terms_push", DateTime.Now.ToString("yyyy.MM.dd")));
		}
		else
		{
			PopupManager.Instance.ShowSimplePopup(uiRoot, LocaleTable.GetString("terms_push_ban", DateTime.Now.ToString("yyyy.MM.dd")));
		}
	}

	public void OnNightPushToggle()
	{
		if (!isShow) return;

		if (nightPushToggle.value)
		{
			PopupManager.Instance.ShowSimplePopup(uiRoot, LocaleTable.GetString("terms_push_night", DateTime.Now.ToString("yyyy.MM.dd")));
		}
		else
		{
			PopupManager.Instance.ShowSimplePopup(uiRoot, LocaleTable.GetString("terms_push_night_ban", DateTime.Now.ToString("yyyy.MM.dd")));
		}
	}

	/// <summary>
	/// Tries a soft link. AlreadyLinkedAccount routes to ShowAccountSelect, and any other failure
	/// shows the fail notice; the Naver and Google handlers below follow the same path.
	/// </summary>
	public void OnFbLoginClick()
    {
		FBUtil.Login(async token =>
		{
			if (token == null)
			{
				ShowLoginFailPopup();
			}
			else
			{
				ErrorCode errorCode = await UserManager.Instance.LoginWithFacebook(token, LoginLink.soft);
				if (ErrorCodeHelper.IsSuccess(errorCode))
				{
					UpdateButtons();
				}
				else if(errorCode == ErrorCode.AlreadyLinkedAccount)
				{
					ShowAccountSelect(LoginMethod.Facebook);
				}
				else
				{
					ShowLoginFailPopup();
				}
			}
		});
	}

	public async void OnFbLogoutClick()
	{
		// 로그아웃 할 수 없게 바꿈
	}

	public void OnNaverLoginClick()
	{
		NaverUtil.Login(async token =>
		{
			if (token == null)
			{
				ShowLoginFailPopup();
			}
			else
			{
				ErrorCode errorCode = await UserManager.Instance.LoginWithNaver(token, LoginLink.soft);
				if (ErrorCodeHelper.IsSuccess(errorCode))
				{
					UpdateButtons();
				}
				else if (errorCode == ErrorCode.AlreadyLinkedAccount)
				{
					ShowAccountSelect(LoginMethod.Naver);
				}
				else
				{
					ShowLoginFailPopup();
				}
			}
		});

    }

	public async void OnNaverLogoutClick()
	{
		// 로그아웃 할 수 없게 바꿈
	}

	public void OnGoogleLoginClick()
	{
		GoogleUtil.Login(async token =>
		{
			if (token == null)
			{
				ShowLoginFailPopup();
			}
			else
			{
				ErrorCode errorCode = await UserManager.Instance.LoginWithGoogle(token, LoginLink.soft);
				if (ErrorCodeHelper.IsSuccess(errorCode))
				{
					UpdateButtons();
				}
				else if (errorCode == ErrorCode.AlreadyLinkedAccount)
				{
					ShowAccountSelect(LoginMethod.Google);
				}
				else
				{
					ShowLoginFailPopup();
				}
			}
		}, false);

	}

	public async void OnGoogleLogoutClick()
	{
		// 로그아웃 할 수 없게 바꿈
	}

	async public void OnLogout()
	{
		// Plain logout passes false; OnWithdrawClick passes true after a successful withdrawal.
		UserManager.Instance.Logout(false);
		SceneChanger.GoToTitle();
	}

	void ShowAlreadyLinked()
	{
		PopupManager.Instance.ShowNoticePopup(uiRoot, LocaleTable.GetString("error_accountpopup_login"), null);
	}

	void ShowLoginFailPopup()
	{
		PopupManager.Instance.ShowNoticePopup(uiRoot, LocaleTable.GetString("error_login"), null);
	}

	public void OnTermsClick()
	{
		PopupManager.Instance.ShowWebviewPopup(uiRoot, GameConfig.Instance.SERVICE_URL, null);
	}
	public void OnPrivacyClick()
	{
		PopupManager.Instance.ShowWebviewPopup(uiRoot, GameConfig.Instance.PRIVACY_URL, null);
	}

	public void OnAskClick()
	{
		// Does nothing unless TestVars.useApiServer is set.
		if (TestVars.useApiServer == false) return;
		string uid = CryptoUtil.AES256(UserManager.Instance.UID, "YOUR_AES_KEY", "");
		// Only '+' and '&' are percent-encoded so the values survive as query parameters; no other
		// character is escaped.
		uid = uid.Replace("+", "%2B").Replace("&", "%26");
		string enc = CryptoUtil.GetMD5Hash(UserManager.Instance.UID);
		enc = enc.Replace("+", "%2B").Replace("&", "%26");
		string url = string.Format("https://support.example/maybe/helpList.php?uid={0}&enc={1}", uid, enc);

		PopupManager.Instance.ShowWebviewPopup(uiRoot, url, LocaleTable.GetString("common_popup_no"));
	}


	public void OnResetClick()
	{
		// With no subscriber the button does nothing.
		onResetClick?.Invoke();
	}

	public void OnWithdrawClick()
	{
		// Withdrawal runs only on a confirmed yes; if the server call fails, nothing further
		// happens and the user stays logged in.
		PopupManager.Instance.ShowConfirmPopup(uiRoot, LocaleTable.GetString("withdraw_desc"), async (isYes) =>
		{
			if (isYes)
			{
				Debug.Log("Withdraw");
				var result = await UserManager.Instance.WithdrawUser();

				if (ErrorCodeHelper.IsSuccess(result))
                {
					UserManager.Instance.Logout(true);
					SceneChanger.GoToTitle();
				}
			}

		}, LocaleTable.GetString("withdraw_yes"), LocaleTable.GetString("withdraw_no"));
	}

	public void OnCouponClick()
    {
		PopupManager.Instance.ShowCouponPopup(uiRoot);
	}

	public void OnRestorePurchase()
	{
		// Restoration happens only through whatever the store initialisation triggers.
		StoreUtil.Instance.Init();
	}
}
