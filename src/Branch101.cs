/*
 * Shows up to three branch choices for one group, lets the player pick one and confirms the pick
 * with the server before passing the chosen row back to the caller. Show gathers the matching
 * table rows and activates slot containers, SlotEffect spawns the buttons, OnSelectBtn locks input
 * and starts BtnEffect, and BtnEffect checks diamonds, starts CallSelectBranch and polls its
 * flags. The _active flag gates every click and is raised again only when the slots finish
 * appearing or SlotIdleEffect restores them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Branch101 : MonoBehaviour
{
	[SerializeField]
	private GameObject _slotPrefab;
	[SerializeField]
	private GameObject[] _slotList;
	[SerializeField]
	private UIGrid _grid;     // 선택지 정렬 순서 

	private int _branchIndex;
	private int _selectIndex;   // 선택된 슬롯의 인덱스 

	private List<Branch101Slot> _slot = new List<Branch101Slot>();
	private List<BranchTableData> _branchTableData = new List<BranchTableData>();

	public event System.Action<BranchTableData> OnSelectBranch;

	private GameMenu _gamemenu = null;
	private bool _active = false;
	private bool _apiCallResponse = false;
	private ErrorCode _apiCallResult = ErrorCode.Fail;
	/// <summary>
	/// Counts network failures across retries; OnPopupOk compares it with 3, and only the generic
	/// server-error path raises it.
	/// </summary>
	private int _apiTryCount = 0;

	public void Show(int index, System.Action<BranchTableData> onSelectBranch)
	{
		_branchIndex = index;
		this.OnSelectBranch = onSelectBranch;

		// Branch 데이터 매치 
		int count = 0;
		bool checkDiamond = false;
		UserNovel selectNovel = UserManager.Instance.GetNovel(NovelLoader.Instance.GetNovelIndex());
		
		foreach (KeyValuePair<int, BranchTableData> pair in BranchTable.Instance.DataDic)
		{
			BranchTableData data = pair.Value;

			// Rows are taken in dictionary enumeration order, and the loop stops at the third
			// match, one per slot container.
			if (data.NovelGroup == index)
			{
				if (data.Price > 0)
				{
					if (selectNovel.GetSelectedBranch(data.NovelGroup, data.Index))
					{
						// A paid branch that this novel has already recorded as selected is shown
						// and handled as free.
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

		// The shop menu opens only when some choice still costs diamonds; otherwise _gamemenu
		// stays null, and that later decides how a diamond shortfall is shown.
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

		// Containers are filled from last to first while rows are read from first to last: with
		// three rows, container 2 gets row 0 and container 0 gets row 2. _slot is appended in row
		// order, so a slot's position in _slot equals the index passed to DataSet and its row in
		// _branchTableData.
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
		if (_active == true)
		{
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
	}

	IEnumerator BtnEffect()
	{
		// With Price 50 and 30 diamonds, lackDiamond is 20; this path adds no retry, so OnPopupOk
		// restores the slots.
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

			// The task is not awaited; after a fixed one-second pause the loop polls
			// _apiCallResponse, which CallSelectBranch sets once the server call returns.
			CallSelectBranch(_branchTableData[_selectIndex]);
			yield return new WaitForSeconds(1f);

			while (_apiCallResponse == false)
				yield return new WaitForEndOfFrame();

			if (ErrorCodeHelper.IsSuccess(_apiCallResult))
			{
				// 다이아 소비 된 경우 이벤트 전송 * 선택한 분기와 소비하진 다이아량을 로그에 기록하기 위해
				if (poketDiamond != UserManager.Instance.User.Diamond)
				{
					// Spent diamonds are the drop in balance across the call, e.g. 100 before and
					// 70 after gives 30.
					int useDiamond = poketDiamond - UserManager.Instance.User.Diamond;
					UserNovel userNovel = UserManager.Instance.GetNovel(NovelLoader.Instance.GetNovelIndex());
					BranchManager.Instance.SendSelectPaidBranchEvent(userNovel, 101, useDiamond);
				}

				for (int i = 0; i < _slot.Count; i++)
				{
					_slot[i].SetCloseBtn();
				}
				
				yield return new WaitForSeconds(0.5f);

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
						// On the third failure OnPopupOk goes to the title scene instead of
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
		// Below three failures the slots are reset and re-armed; otherwise game sound is unloaded
		// and the title scene loaded.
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

		// Two frame waits separate the idle reset from restoring listeners, which then happens one
		// slot every 0.2 seconds.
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
