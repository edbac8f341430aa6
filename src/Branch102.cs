/*
 * Shows up to three branch choices with an optional notice line, lets the player pick one and
 * confirms the pick with the server. Show fills the notice, gathers matching rows and activates
 * containers; SlotEffect spawns buttons; OnSelectBtn locks input and starts BtnEffect. BtnEffect
 * checks the diamond balance, starts CallSelectBranch and polls its completion flag; after a
 * confirmed pick it plays a character effect, stronger for a paid choice, then hands the row to
 * the callback and destroys itself. Network failures are retried through OnPopupOk until the
 * third, which leads to the title scene.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Branch102 : MonoBehaviour
{
	[SerializeField]
	private GameObject _flashEffect;
	[SerializeField]
	private GameObject _slotPrefab;
	[SerializeField]
	private GameObject[] _slotList;
	[SerializeField]
	private UIGrid _grid;     // 선택지 정렬 순서 
	[SerializeField]
	private GameObject _notice;
	[SerializeField]
	private UILabel _noticeLabel;
	
	private int _branchIndex;
	private int _selectIndex;   // 선택된 슬롯의 인덱스 

	/// <summary>
	/// Supplied by Show and used only after a confirmed pick, to play the branch effect on the
	/// characters.
	/// </summary>
	private CharacterManager _characterManager;
	private List<Branch101Slot> _slot = new List<Branch101Slot>();
	private List<BranchTableData> _branchTableData = new List<BranchTableData>();

	public event System.Action<BranchTableData> OnSelectBranch;

	private GameMenu _gamemenu = null;
	private bool _active = false;
	private bool _apiCallResponse = false;
	private ErrorCode _apiCallResult = ErrorCode.Fail;
	private int _apiTryCount = 0;

	public void Show(int index, string text, System.Action<BranchTableData> onSelectBranch, CharacterManager characterManager)
	{
		_branchIndex = index;
		this.OnSelectBranch = onSelectBranch;
		_characterManager = characterManager;

		// A non-empty text shows the notice with that text; a null or empty text hides it.
		if (!string.IsNullOrEmpty(text))
		{
			if (!_notice.activeSelf)
			{
				_notice.SetActive(true);
				_noticeLabel.text = text;
			}
			else
			{
				_noticeLabel.text = text;
			}
		}
		else
		{
			if (_notice.activeSelf) _notice.SetActive(false);
		}

		// Branch 데이터 매치 
		int count = 0;
		bool checkDiamond = false;
		UserNovel selectNovel = UserManager.Instance.GetNovel(NovelLoader.Instance.GetNovelIndex());
		
		foreach (KeyValuePair<int, BranchTableData> pair in BranchTable.Instance.DataDic)
		{
			BranchTableData data = pair.Value;

			// At most three matching rows are kept, in dictionary order; a paid row already
			// recorded as selected for this novel is set to price 0.
			if (data.NovelGroup == index)
			{
				if (data.Price > 0)
				{
					if (selectNovel.GetSelectedBranch(data.NovelGroup, data.Index))
					{
						data.Price = 0;
					}
					else
					{
						checkDiamond = true;
					}
				}

				_branchTableData.Add(data);

				_slotList[count].SetActive(true);
				count++;

				if (count >= 3)
					break;
			}
		}

		// _gamemenu is found only when an unpaid choice exists, so with all-free choices it stays
		// null.
		if (checkDiamond)
		{
			GameObject game = GameObject.Find("Panel_Menu");

			if (game != null)
			{
				_gamemenu = game.GetComponent<GameMenu>();
				_gamemenu.ShopMenuOpen();
			}
		}

		StartCoroutine(SlotEffect());
	}

	IEnumerator SlotEffect()
	{
		// 선택지 엇갈림으로 위치 잡기 
		yield return new WaitForSeconds(0.1f);
		_grid.Reposition();	
		yield return new WaitForSeconds(0.1f);

		int index = 0;

		// Rows are placed in reverse container order: with two rows, container 1 gets row 0 and
		// container 0 gets row 1, while _slot keeps row order to match the index given to DataSet.
		for (int i =(_branchTableData.Count - 1); i >= 0; i--)
		{
			GameObject slot = NGUITools.AddChild(_slotList[i], _slotPrefab);
			Branch101Slot slotObj = slot.GetComponent<Branch101Slot>();
			_slot.Add(slotObj);
			slotObj.DataSet(OnSelectBtn, index, _branchTableData[index].Text, _branchTableData[index].Price);
		
			index++;
			yield return new WaitForSeconds(0.2f);
		}

		_active = true;
	}

	public void OnSelectBtn(int index)
	{
		// Ignores clicks while slots are still appearing or a pick is being processed.
		if (_active == false)
			return;

		_active = false;
		_selectIndex = index;
		
		for (int i = 0; i < _slot.Count; i++)
		{
			if (i == index)
			{
				_slot[i].SetSelectBtn(true);
			}
			else
			{
				_slot[i].SetSelectBtn(false);
			}
		}
		
		StartCoroutine(BtnEffect());
	}

	IEnumerator BtnEffect()
	{
		// A shortfall with the shop menu present shows its offer and restores the slots at once;
		// without it a notice popup restores them on OK. Neither path counts as a retry.
		if (_branchTableData[_selectIndex].Price > UserManager.Instance.User.Diamond)
		{
			if(_gamemenu != null)
			{
				int lackDiamond = _branchTableData[_selectIndex].Price - UserManager.Instance.User.Diamond;
				_gamemenu.RecommendShow(_branchTableData[_selectIndex].Price, lackDiamond);
				OnPopupOk();
			}
			else
			{
				var popupNode = GameObject.Find("Panel_Popup_50");
				PopupManager.Instance.ShowNoticePopup(popupNode, "다이아가 부족합니다.", OnPopupOk);
			}
		}
		else
		{
			// 다이아 소모량 계산을 위해 분기 선택 전 소지 다이아량 기록
			int poketDiamond = UserManager.Instance.User.Diamond;

			// Not awaited; the coroutine waits one second, then polls _apiCallResponse every frame
			// until the call returns.
			CallSelectBranch(_branchTableData[_selectIndex]);
			yield return new WaitForSeconds(1f);

			while (_apiCallResponse == false)
				yield return new WaitForEndOfFrame();

			if (ErrorCodeHelper.IsSuccess(_apiCallResult))
			{
				// 다이아 소비 된 경우 이벤트 전송 * 선택한 분기와 소비하진 다이아량을 로그에 기록하기 위해
				if (poketDiamond != UserManager.Instance.User.Diamond)
				{
					// Diamonds spent are the balance before minus after, e.g. 120 to 100 gives 20.
					int useDiamond = poketDiamond - UserManager.Instance.User.Diamond;
					UserNovel userNovel = UserManager.Instance.GetNovel(NovelLoader.Instance.GetNovelIndex());
					BranchManager.Instance.SendSelectPaidBranchEvent(userNovel, 102, useDiamond);
				}

				for (int i = 0; i < _slot.Count; i++)
				{
					_slot[i].SetCloseBtn();
				}
				
				yield return new WaitForSeconds(0.5f);

				// The price tested here is the displayed one, so a branch that was paid before and
				// shown as free plays the plain effect.
				if(_branchTableData[_selectIndex].Price > 0)
				{
					NGUITools.AddChild(this.gameObject, _flashEffect);
					_characterManager.BranchBtnEffect(true);
				}
				else
				{
					_characterManager.BranchBtnEffect(false);
				}
				
				// The callback fires 0.85 seconds after the slots close, giving the flash and
				// character effect time to show.
				yield return new WaitForSeconds(0.35f);

				if (OnSelectBranch != null) OnSelectBranch(_branchTableData[_selectIndex]);
				if (_gamemenu != null) _gamemenu.ShopMenuClsoe();
				Destroy(gameObject);
			}
			else
			{
				if (!TestVars.useApiServer)
				{
					Debug.Log("api 버전으로 테스트 해야합니다.");
				}
				else
				{
					// 서버 판별 결과가 fail (점검 중일 경우)
					if(_apiCallResult == ErrorCode.UnderMaintenance)
					{
						var popupNode = GameObject.Find("Panel_Popup_50");
						PopupManager.Instance.HandleCommonError(popupNode, _apiCallResult);
					}
					else
					{
						// The third such failure makes OnPopupOk go to the title scene instead of
						// restoring the slots.
						_apiTryCount++;

						var popupNode = GameObject.Find("Panel_Popup_50");
						PopupManager.Instance.ShowNoticePopup(popupNode, LocaleTable.GetString("api_network_error"), OnPopupOk);
					}
				}
			}
		}
	}

	public async UniRx.Async.UniTask CallSelectBranch(BranchTableData branch)
	{
		_apiCallResponse = false;

		_apiCallResult = await UserManager.Instance.SelectBranch(NovelLoader.Instance.GetNovelIndex(), branch.NovelGroup, branch.Index, 0);

		_apiCallResponse = true;
	}

	public void OnPopupOk()
	{
		// Under three failures the slots are reset and re-armed one by one; at three, game sound
		// is unloaded and the title scene loaded.
		if (_apiTryCount < 3)
		{
			StartCoroutine(SlotIdleEffect());
		}
		else
		{
			SoundManager.Instance.UnloadGameSound();
			SceneChanger.GoToTitle();
		}
	}

	IEnumerator SlotIdleEffect()
	{
		// 슬롯들을 선택되지 않은 상태로 (Idle) 연출 
		for (int i = 0; i < _slot.Count; i++)
		{
			_slot[i].SetIdleBtn();
		}

		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		// 리스너 재설정 
		for (int i = 0; i < _slot.Count; i++)
		{
			_slot[i].RestartBtn();
			yield return new WaitForSeconds(0.2f);
		}

		_active = true;
	}
}
