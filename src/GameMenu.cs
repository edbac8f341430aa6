/*
 * Runs an in-game overlay menu that slides into view on a touch and slides back up after a
 * 4-second idle timer. It also shows a diamond counter and hosts the shop and
 * purchase-recommendation popups under _shopNode. Update counts the timer down, hides the menu,
 * refreshes the balance and, on Android or in the editor, routes Escape through open popups, the
 * recommendation, the shop and then the back prompt. InputCheck blocks touches for the 0.5-second
 * tween, and Show must run first because every other path checks _init.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx.Async;
using DG.Tweening;
using UnityEngine;

public class GameMenu : MonoBehaviour
{
	[SerializeField] private Animator _animator;
	[SerializeField] private UICamera _uICamera;
	[SerializeField] private GameObject _debugBtn;
	[SerializeField] private SafeAreaNode _safeAreaNode;

	[Header("- Menu -")]
	[SerializeField] private GameObject _menuNode;
	[SerializeField] private BoxCollider2D _closeBtnBox;
	[SerializeField] private GameObject _textObj;
	[SerializeField] private UILabel _textLabel;
	[SerializeField] private ViewerScene _viewerScene;

	[Header("- Shop - Popup -")]
	[SerializeField] private GameObject _endpopupNode = null;
	[SerializeField] private GameObject _shopNode = null;
	[SerializeField] private GameObject _shopPrefab = null;
	[SerializeField] private GameObject _recommendPrefab = null;
	[SerializeField] private GameObject _diamondObj = null;
	[SerializeField] private UILabel _diamondLabel = null;
	[SerializeField] private GameObject _shopBackObj = null;
	public GameObject _rewardDiamondObj;
	[SerializeField] private Animator _rewardAnimator = null;

	/// <summary>
	/// While true, Update stops overwriting the label with the live balance so RewardAdd can count
	/// up from a lower value.
	/// </summary>
	private bool _rewardOpen = false;
	private GameObject _shopObj = null;
	private GameObject _recommendObj = null;

	private int _rewardDiamond = 0;

	/// <summary>
	/// Seconds left before the menu hides; zero or below means it is hidden or sliding away.
	/// </summary>
	private float _showTime = 0f;
	private bool _init = false;
	/// <summary>
	/// False during a slide tween, so touches neither retrigger the slide nor restart the timer.
	/// </summary>
	private bool _inputFlag = true;
	/// <summary>
	/// Shown position captured in Show; the hidden position is this plus 300 and, on notched
	/// screens, the top inset.
	/// </summary>
	private float _menuY;
	private bool _showFlag = false;
	/// <summary>
	/// Set by BackTouch; a second Escape while it is still set exits instead of prompting again.
	/// </summary>
	private bool _backFlag = false;

	private string _episodeText = null;

	private void Update()
	{
		if (!_init) return;

		if (_diamondObj.activeSelf && !_rewardOpen) _diamondLabel.text = UserManager.Instance.User.Diamond.ToString();

		if (_showTime > 0f)
		{
			_showTime -= Time.deltaTime;

			if (_showTime <= 0f)
			{
				if (_inputFlag)
				{
					// A menu at y = -200 with an 80-unit notch inset slides to -200 + 300 + 80 =
					// 180.
					float moveY = 300f;
					if(_safeAreaNode.GetNotch())
						moveY += _safeAreaNode._topsize;

					_menuNode.transform.DOLocalMoveY(_menuY + moveY, 0.5f);
					_showFlag = false;
					_backFlag = false;
					StartCoroutine(InputCheck());
				}
			}
		}

		if (Application.isEditor || Application.platform == RuntimePlatform.Android)
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				// Escape closes the topmost thing first: a managed popup, then the recommendation,
				// then the shop.
				if(PopupManager.Instance.HideLastPopup())
					return;
				
				if (_recommendObj != null)
				{
					RecommendClose();
					return;
				}
				if (_shopObj != null)
				{
					ShopClose();
					return;
				}

				// The first Escape only shows the back prompt. Hiding the menu clears _backFlag,
				// so the second press must come before the timer expires; it confirms the ending
				// popup if one exists, otherwise it leaves the viewer.
				if(_backFlag == false)
					BackTouch();
				else
                {
					var endingPopup = GameObject.Find("Popup_EpisodeEnding");
					if(endingPopup != null)
					{
						EpisodeEndPopup popup = endingPopup.GetComponent<EpisodeEndPopup>();
						popup.ConfirmBtn();
					}
					else
						_viewerScene.BackTouch();
				}
			}
		}
	}

    public void SetEpisodeText(string text)
    {
		_episodeText = text;
    }

	/// <summary>
	/// Runs once; later calls have no effect, so the episode text must be set before the first
	/// call.
	/// </summary>
	public void Show()
	{
		if(!_init)
		{
			_menuNode.SetActive(true);

			if(_episodeText != null)
			{
				_textObj.SetActive(true);
				_textLabel.text = _episodeText;
			}
			else
				_textObj.SetActive(false);

			if (LunarConsolePlugin.LunarConsole.instance != null)
			{
				_debugBtn.SetActive(true);
			}

			_showTime = 4f;

			_menuY = _menuNode.transform.localPosition.y;

			_init = true;
		}
	}

	/// <summary>
	/// Ignored while a shop or ending popup has children. A hidden, idle menu slides down, and a
	/// visible one just gets its 4-second timer restarted.
	/// </summary>
	public void MenuTouch()
	{
		if (!_init) return;
		if (_shopNode.transform.childCount > 0) return;
		if (_endpopupNode.transform.childCount > 0) return;

		if(_showTime <= 0f && _inputFlag)
        {
			if (_episodeText != null)
			{
				_textObj.SetActive(true);
				_textLabel.text = _episodeText;
			}
			else
				_textObj.SetActive(false);

			_menuNode.transform.DOLocalMoveY(_menuY, 0.5f);
			_showFlag = true;
			StartCoroutine(InputCheck());
		}

		if (_inputFlag) _showTime = 4f;
	}

	/// <summary>
	/// Unlike MenuTouch it does not check the ending popup, and it replaces the episode text with
	/// the back prompt.
	/// </summary>
	public void BackTouch()
	{
		if (!_init) return;
		if (_shopNode.transform.childCount > 0) return;

		_textObj.SetActive(true);
		_textLabel.text = LocaleTable.GetString("backbutton_text");
		_backFlag = true;
		if (_showTime <= 0f && _inputFlag)
		{
			_menuNode.transform.DOLocalMoveY(_menuY, 0.5f);
			_showFlag = true;
			StartCoroutine(InputCheck());
		}

		if (_inputFlag) _showTime = 4f;
	}

	/// <summary>
	/// Hiding disables the close button at once, while showing re-enables it after the tween and
	/// resets the timer so the slide time is not counted against the 4 seconds.
	/// </summary>
	IEnumerator InputCheck()
    {
		_inputFlag = false;
		if(!_showFlag)
        {
			_closeBtnBox.enabled = false;
        }
		yield return new WaitForSeconds(0.5f);
		if(_showFlag)
        {
			_closeBtnBox.enabled = true;
			_showTime = 4f;
		}
		_inputFlag = true;
	}

	public void ShopMenuOpen()
    {
		if (!_diamondObj.activeSelf) _diamondObj.SetActive(true);
		_diamondLabel.text = UserManager.Instance.User.Diamond.ToString();
	}

	public void ShopMenuClsoe()
    {
		if (_diamondObj.activeSelf) _diamondObj.SetActive(false);
    }

	public void RewardShow(int value)
    {
		if (!_diamondObj.activeSelf) _diamondObj.SetActive(true);
		// The starting value assumes the balance already includes the reward: a balance of 150
		// with value 50 shows 100, and RewardAdd(50) then shows 150.
		_rewardDiamond = UserManager.Instance.User.Diamond - value;
		_diamondLabel.text = _rewardDiamond.ToString();
		_rewardOpen = true;
	}

	public void RewardClose()
    {
		if (_diamondObj.activeSelf) _diamondObj.SetActive(false);
		_rewardOpen = false;
    }

	public void RewardAdd(int value)
    {
		_rewardAnimator.Play("Goods_Interaction");
		_rewardDiamond += value;
		_diamondLabel.text = _rewardDiamond.ToString();
	}

	public void RecommendShow(int needDiamond, int lackDiamond)
    {
		// Only one recommendation exists at a time; RecommendClose does not clear the field, so it
		// reads as null again only once the popup's object is destroyed.
		if(_recommendObj == null)
        {
			_recommendObj = NGUITools.AddChild(_shopNode, _recommendPrefab);
			RecommendPurchase popup = _recommendObj.GetComponent<RecommendPurchase>();
			popup.Show(needDiamond, lackDiamond);
		}
	}

	public void RecommendClose()
    {
        if (_recommendObj != null)
        {
			RecommendPurchase popup = _recommendObj.GetComponent<RecommendPurchase>();
			popup.Close();
		}
    }

    public void ShopOpen()
    {
		// Fire-and-forget; the returned task is not awaited.
		ShopOpenAsync();
	}

    public async UniTask ShopOpenAsync()
	{
		// Ignored while a reward is counting; any recommendation is closed and the menu hidden
		// before the shop is built once.
		if (_rewardOpen) return;
		if (_recommendObj != null) RecommendClose();
		_menuNode.SetActive(false);

		if (_shopObj == null)
		{
			_shopObj = NGUITools.AddChild(_shopNode, _shopPrefab);
			ShopPanel shopPanel = _shopObj.GetComponent<ShopPanel>();
			shopPanel.Show();

			//UI 그룹 정리
			UIPanel[] panels = _shopObj.GetComponentsInChildren<UIPanel>();
			if (panels.Length != 0)
			{
				for (int i = 0; i < panels.Length; i++)
				{
					panels[i].sortingLayerName = "Branch Up UI";
					panels[i].useSortingOrder = true;
				}
			}

			// 터치 inputmanager 정리
			BoxCollider[] boxs = _shopObj.GetComponentsInChildren<BoxCollider>();
			// 3D box colliders are recorded and destroyed, then replaced by 2D colliders of the
			// same size, dropping z. Destroy takes effect at frame end and Unity refuses a 2D
			// collider on an object still holding a 3D one, hence the two-frame wait.
			if (boxs.Length != 0)
			{
				List<Vector3> boxsizes = new List<Vector3>();
				List<GameObject> boxObjs = new List<GameObject>();
				for (int i = 0; i < boxs.Length; i++)
				{
					boxsizes.Add(boxs[i].size);
					boxObjs.Add(boxs[i].gameObject);
					Destroy(boxs[i]);
				}

				await UniTask.DelayFrame(2);

				for (int i = 0; i < boxsizes.Count; i++)
				{
					BoxCollider2D addbox = boxObjs[i].AddComponent<BoxCollider2D>();
					addbox.size = boxsizes[i];
				}

				boxsizes.Clear();
				boxObjs.Clear();
			}

			//ShopBack 트루
			if (!_shopBackObj.activeSelf) _shopBackObj.SetActive(true);

			//분석서버에 보냄
			BranchManager.Instance.SendSelectStoreEvent("game", "diamond");
		}
	}

	public void ShopClose()
	{
		if (_shopObj != null)
		{
			// Destroying and clearing the field lets the next ShopOpenAsync build a fresh shop.
			Destroy(_shopObj);
			_shopObj = null;
		}
		//下の戻るボタン
		if (_shopBackObj.activeSelf) _shopBackObj.SetActive(false);
		_diamondLabel.text = UserManager.Instance.User.Diamond.ToString();
		_menuNode.SetActive(true);
	}
}
