/*
 * Shows two to four branch choices, or a single one, in a layout chosen by their count, and uses a
 * separate confirm button to commit the pick. Show gathers up to four matching rows, records the
 * count in _slotCnt, creates the hidden confirm slot and may open the shop menu; SlotEffect then
 * spawns the choice slots under the matching layout. OnSelectBtn only previews a choice and leaves
 * input open, OnSelectDone starts BtnEffect, and BtnEffect checks diamonds and confirms with the
 * server by polling flags that CallSelectBranch sets. After a failure only the confirm button is
 * restored, and the third network failure leads to the title scene.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Branch107 : MonoBehaviour
{
	[SerializeField]
	private GameObject _slotPrefab;
	[SerializeField]
	private GameObject _selectPrefab;  // 선택지에 선택된 프리팹 
	/// <summary>
	/// Created once in Show from _selectPrefab and wired to OnSelectDone; it stays hidden until a
	/// choice is previewed.
	/// </summary>
	private Branch101Slot _selectSlot;
	[SerializeField]
	private GameObject[] _slotList;
	[SerializeField]
	private GameObject[] _slot_1_List;
	[SerializeField]
	private GameObject[] _slot_2_List;
	[SerializeField]
	private GameObject[] _slot_3_List;
	[SerializeField]
	private GameObject[] _slot_4_List;
	[Header("- Question -")]
	[SerializeField]
	private GameObject _question;
	[SerializeField]
	private UILabel _questionLabel;
	[SerializeField]
	private GameObject _notice;
	[SerializeField]
	private UILabel _noticeLabel;
	[Header("- Select -")]
	[SerializeField]
	private GameObject _selectSlotRoot;
	[SerializeField]
	private GameObject _selectKey;

	private int _branchIndex;
	private int _selectIndex;   // 선택된 슬롯의 인덱스 
	private bool _active = false;
	private bool _apiCallResponse = false;
	private ErrorCode _apiCallResult = ErrorCode.Fail;
	private int _apiTryCount = 0;
	/// <summary>
	/// Set by Show to the number of matched rows, 0 to 4, and read by SlotEffect to pick the layout
	/// container.
	/// </summary>
	public int _slotCnt = 0;

    private List<Branch107Slot> _slot = new List<Branch107Slot>();
	private List<BranchTableData> _brnchTableData = new List<BranchTableData>();
	public event System.Action<BranchTableData> OnSelectBranch;

	private GameMenu _gamemenu = null;
	
	public void Show(int index, System.Action<BranchTableData> onSelectBranch, string text)
	{
		_branchIndex = index;
		this.OnSelectBranch = onSelectBranch;

		if (!string.IsNullOrEmpty(text))
		{
			_notice.SetActive(true);
			_noticeLabel.text = text;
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

			if (data.NovelGroup == index)
			{
				if (data.Price > 0)
				{
					// A paid row already recorded as selected for this novel is shown as free.
					if (selectNovel.GetSelectedBranch(data.NovelGroup, data.Index))
					{
						data.Price = 0;
					}
					else
					{
						checkDiamond = true;
					}
				}

				_brnchTableData.Add(data);
				count++;
				
				// Up to four rows are kept, one per layout size.
				if (count >= 4)
					break;
			}
		}

		_slotCnt = count;
		// The confirm slot gets index 0, empty text and price 0 here; OnSelectBtn later copies the
		// chosen row's text and price onto it.
		GameObject slotObj = NGUITools.AddChild(_selectSlotRoot, _selectPrefab);

		if(slotObj)
		{
			_selectSlot = slotObj.GetComponent<Branch101Slot>();
			_selectSlot.DataSet(OnSelectDone, 0, "", 0);
			slotObj.SetActive(false);
		}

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
		yield return new WaitForSeconds(0.1f);

		// For a count of n, _slotList[n-1] is activated and slot i is parented under the n-slot
		// list at position i, in row order. A single choice appears at once, larger sets 0.2
		// seconds apart; with no matching row no slot is made, but input is still enabled.
		if(_slotCnt == 1)
		{
			_slotList[0].SetActive(true);
			GameObject slot = NGUITools.AddChild(_slot_1_List[0], _slotPrefab);
			Branch107Slot slotObj = slot.GetComponent<Branch107Slot>();
			_slot.Add(slotObj);
			slotObj.DataSet(this, 0, _brnchTableData[0].Price, _brnchTableData[0].Asset);
		}
		else if (_slotCnt == 2)
		{
			_slotList[1].SetActive(true);

			for (int i = 0; i < _brnchTableData.Count; i++)
			{
				GameObject slot = NGUITools.AddChild(_slot_2_List[i], _slotPrefab);
				Branch107Slot slotObj = slot.GetComponent<Branch107Slot>();
				_slot.Add(slotObj);
				slotObj.DataSet(this, i, _brnchTableData[i].Price, _brnchTableData[i].Asset);
				yield return new WaitForSeconds(0.2f);
			}
		}
		else if (_slotCnt == 3)
		{
			_slotList[2].SetActive(true);

			for (int i = 0; i < _brnchTableData.Count; i++)
			{
				GameObject slot = NGUITools.AddChild(_slot_3_List[i], _slotPrefab);
				Branch107Slot slotObj = slot.GetComponent<Branch107Slot>();
				_slot.Add(slotObj);
				slotObj.DataSet(this, i, _brnchTableData[i].Price, _brnchTableData[i].Asset);
				yield return new WaitForSeconds(0.2f);
			}
		}
		
		else if (_slotCnt == 4)
		{
			_slotList[3].SetActive(true);

			for (int i = 0; i < _brnchTableData.Count; i++)
			{
				GameObject slot = NGUITools.AddChild(_slot_4_List[i], _slotPrefab);
				Branch107Slot slotObj = slot.GetComponent<Branch107Slot>();
				_slot.Add(slotObj);
				slotObj.DataSet(this, i, _brnchTableData[i].Price, _brnchTableData[i].Asset);
				yield return new WaitForSeconds(0.2f);
			}
		}
			_active = true;
	}
	
	/// <summary>
	/// _active stays raised, so the player can switch choices freely; each click highlights the
	/// picked slot, hides the question and shows that row on the confirm button.
	/// </summary>
	public void OnSelectBtn(int index)
	{
		if (_active == true)
		{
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

			if(_question.activeSelf) _question.SetActive(false);

			if(_selectSlot)
			{
				_selectSlot.gameObject.SetActive(true);
				_selectSlot.DataShift(_brnchTableData[index].Text, _brnchTableData[index].Price);
			}
		}
	}

	/// <summary>
	/// The argument is ignored; the pick is whatever index OnSelectBtn stored last.
	/// </summary>
	public void OnSelectDone(int dummy)
	{
		if (_active == true)
			StartCoroutine(BtnEffect());
	}

	IEnumerator BtnEffect()
	{
		// Lowered on the first step, before any wait, so a second confirm press cannot start
		// another BtnEffect.
		_active = false;
		
		if (_brnchTableData[_selectIndex].Price > UserManager.Instance.User.Diamond)
		{
			if(_gamemenu != null)
			{
				// With Price 40 and 25 diamonds, lackDiamond is 15; no retry is counted on this
				// path.
				int lackDiamond = _brnchTableData[_selectIndex].Price - UserManager.Instance.User.Diamond;
				_gamemenu.RecommendShow(_brnchTableData[_selectIndex].Price, lackDiamond);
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

			if(_selectSlot) _selectSlot.SetSelectBtn(true);
			// Not awaited; after one second the loop polls _apiCallResponse every frame until the
			// server call returns.
			CallSelectBranch(_brnchTableData[_selectIndex]);
			yield return new WaitForSeconds(1f);

			while (_apiCallResponse == false)
				yield return new WaitForEndOfFrame();

			if (ErrorCodeHelper.IsSuccess(_apiCallResult))
			{
				// 다이아 소비 된 경우 이벤트 전송 * 선택한 분기와 소비하진 다이아량을 로그에 기록하기 위해
				if (poketDiamond != UserManager.Instance.User.Diamond)
				{
					// Diamonds spent are the balance before minus after, e.g. 90 to 60 gives 30.
					int useDiamond = poketDiamond - UserManager.Instance.User.Diamond;
					UserNovel userNovel = UserManager.Instance.GetNovel(NovelLoader.Instance.GetNovelIndex());
					BranchManager.Instance.SendSelectPaidBranchEvent(userNovel, 107, useDiamond);
				}

				for (int i = 0; i < _slot.Count; i++)
				{
					_slot[i].SetCloseBtn();
				}
				
				if(_selectSlot)
				{
					_selectSlot.SetCloseBtn();
				}
					
				yield return new WaitForSeconds(0.5f);

				if (OnSelectBranch != null) OnSelectBranch(_brnchTableData[_selectIndex]);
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
						// The third such failure makes OnPopupOk leave for the title scene.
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

	/// <summary>
	/// Only the confirm button is set idle and re-armed; the choice slots are not touched, so the
	/// earlier pick stays stored in _selectIndex.
	/// </summary>
	IEnumerator SlotIdleEffect()
	{
		// 슬롯들을 선택되지 않은 상태로 (Idle) 연출 
		if(_selectSlot) _selectSlot.SetIdleBtn();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		// 리스너 재설정 
		if(_selectSlot) _selectSlot.RestartBtn();
		
		_active = true;
	}

}
