/*
 * Drives a consent popup with four toggles, each mirrored by a check mark in checkObjs, indexed 0
 * to 3 as service, privacy, consign and night push. ShowTermsPopup must run first: it clears the
 * flags and captures the parent object that the notice popups attach to. Each toggle flips its
 * flag and check mark, and the first three also call UpdateButton. Once all three required flags
 * are set, UpdateButton swaps the agree-all control for the start button. The optional night-push
 * flag is only sent to the server with the others when the start button is clicked.
 */
using UnityEngine;
using UniRx.Async;

public class TermsPopup : BasePopup {
	[SerializeField]
	private GameObject[] checkObjs;
	[SerializeField]
	private GameObject allCheckObj;
	[SerializeField]
	private UIButton startButton;
	[SerializeField]
	private UISprite startButtonSprite;

	// 서비스 약관
	private bool serviceChecked = false;
	// 개인정보 취급방침
	private bool privacyChecked = false;
	// 개인정보위탁 동의
	private bool consignChecked = false;
	// 야간혜택 정보수신 안내
	private bool nighPushChecked = false;
	// 전체 동의
	private bool allChecked = false;

	public delegate void OnStart();
	public OnStart onStart;

	private GameObject uiRoot;

	public void ShowTermsPopup() {
		serviceChecked = false;
		privacyChecked = false;
		consignChecked = false;
		nighPushChecked = false;
		checkObjs[0].SetActive(serviceChecked);
		checkObjs[1].SetActive(privacyChecked);
		checkObjs[2].SetActive(consignChecked);
		checkObjs[3].SetActive(nighPushChecked);

		allCheckObj.SetActive(true);
		startButton.gameObject.SetActive(false);

		// uiRoot is assigned only here, so the OnCheck handlers depend on ShowTermsPopup having
		// run first.
		uiRoot = this.transform.parent.gameObject;
		this.Show();
	}

	public void OnCheck1() {
		serviceChecked = !serviceChecked;
		checkObjs[0].SetActive(serviceChecked);
		UpdateButton();

		// Shows a consent or withdrawal notice that carries the current date in yyyy.MM.dd form.
		if (serviceChecked) {
            PopupManager.Instance.ShowSimplePopup(uiRoot, LocaleTable.GetString("terms_push", System.DateTime.Now.ToString("yyyy.MM.dd")));
        } else {
			PopupManager.Instance.ShowSimplePopup(uiRoot, LocaleTable.GetString("terms_push_ban", System.DateTime.Now.ToString("yyyy.MM.dd")));
		}
    }

	public void OnCheck2() {
		privacyChecked = !privacyChecked;
		checkObjs[1].SetActive(privacyChecked);
		UpdateButton();
    }

	public void OnCheck3() {
		consignChecked = !consignChecked;
		checkObjs[2].SetActive(consignChecked);
		UpdateButton();
    }

	/// <summary>
	/// Night push is optional, so this handler leaves the start button state unchanged.
	/// </summary>
	public void OnCheck4() {
		nighPushChecked = !nighPushChecked;
		checkObjs[3].SetActive(nighPushChecked);

		if (nighPushChecked) {
			PopupManager.Instance.ShowSimplePopup(uiRoot, LocaleTable.GetString("terms_push_night", System.DateTime.Now.ToString("yyyy.MM.dd")));
		} else {
			PopupManager.Instance.ShowSimplePopup(uiRoot, LocaleTable.GetString("terms_push_night_ban", System.DateTime.Now.ToString("yyyy.MM.dd")));
		}
	}

	public void OnCheckAll() {
		allChecked = true;
		allCheckObj.SetActive(false);
		startButton.gameObject.SetActive(true);

		serviceChecked = allChecked;
		checkObjs[0].SetActive(serviceChecked);

		privacyChecked = allChecked;
		checkObjs[1].SetActive(privacyChecked);

		consignChecked = allChecked;
		checkObjs[2].SetActive(consignChecked);

		// The night notice appears only when the flag was off, so pressing agree-all a second time
		// does not show it again.
		if (!nighPushChecked) {
			PopupManager.Instance.ShowSimplePopup(uiRoot, LocaleTable.GetString("terms_push_night", System.DateTime.Now.ToString("yyyy.MM.dd")));
        }

		nighPushChecked = allChecked;
		checkObjs[3].SetActive(nighPushChecked);

		UpdateButton();
    }

	public void OnOk1() {
		PopupManager.Instance.ShowWebviewPopup(this.transform.parent.gameObject, GameConfig.Instance.SERVICE_URL);
	}
	public void OnOk2() {
		PopupManager.Instance.ShowWebviewPopup(this.transform.parent.gameObject, GameConfig.Instance.PRIVACY_URL);
	}
	public void OnOk3() {
		PopupManager.Instance.ShowWebviewPopup(this.transform.parent.gameObject, GameConfig.Instance.PRIVACY_CONSIGNMENT_URL);
	}

	private void UpdateButton() {
		// Night push is not part of this check. Once the start button is shown, it stays visible
		// even if a term is later unchecked; only its sprite changes.
		bool isAllTrue = serviceChecked && privacyChecked && consignChecked;

		if (isAllTrue) {
			allCheckObj.SetActive(false);
			startButton.gameObject.SetActive(true);
			startButtonSprite.spriteName = "btn_001";
        }
        else {
			startButtonSprite.spriteName = "btn_005";
		}
    }

	/// <summary>
	/// The required flags are checked again because the start button can stay visible after a term
	/// is unchecked. onStart fires and the popup hides only when the server call returns a success
	/// code; otherwise the popup stays open.
	/// </summary>
	public async void OnStartClick() {
		// 게임시작
		if (serviceChecked && privacyChecked && consignChecked) {
			var errorCode = await Singleton<UserManager>.Instance.AgreeToPolicies(serviceChecked, privacyChecked, consignChecked, nighPushChecked);
			if (ErrorCodeHelper.IsSuccess(errorCode)) {
				onStart?.Invoke();
				Hide(true);
			}
		} else {
			PopupManager.Instance.ShowSimplePopup(uiRoot, LocaleTable.GetString("terms_all_required_check"));
		}
	}
}
