/*
 * Runs a character-based branch choice screen. Show groups one novel group's branch entries by
 * target character, then builds a button and loads a Spine model for each character found in the
 * character table. It also creates a hidden choice slot under each slot root and loads the
 * background. SlotEffect then slides in the current character and fills up to three slots with
 * that character's choices, each showing the share of the love maximum it needs, after which input
 * opens. Picking a character replays SlotEffect for that character. Picking a slot checks the
 * user's love, calls the select-branch API and polls for its result; on success it reports the
 * chosen entry and destroys the screen.
 */
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;
using UnityEngine.UI;
using DG.Tweening;

public class Branch110 : MonoBehaviour
{
	[SerializeField] private Animator _animator = null;
	[SerializeField] private UITexture _imageTexture = null;
	private int _branchIndex = 0;
	private int _selectIndex = 0;

	/// <summary>
	/// Starts at 100, and Show lowers it to the smallest TargetIndex below that. It then names the
	/// character whose choices are shown and whose entries the love check and the API call use.
	/// </summary>
	private int _selectGroupIndex = 100;
	
	[SerializeField] private UIGrid _characterGrid = null;
	[SerializeField] private UIGrid _slotGrid = null;
	private GameObject _viewCharObj = null;
	private List<Branch101Slot> _slot = new List<Branch101Slot>();
	// 각 캐릭터 분기값 초기화
	private Dictionary<int, List<BranchTableData>> branchList = new Dictionary<int, List<BranchTableData>>();

	/* 분기에 따른 UI Color */
	[SerializeField] UIWidget[] colorButtonWidgets;
    
	[SerializeField] UILabel charDescLabel;
	[SerializeField] UILabel charNameLabel;
	
	[SerializeField] UILabel loveTitleLabel;
	[SerializeField] UILabel loveLabel;
	[SerializeField] UISlider loveSlider;

    private CharacterManager _characterManager = null;
	[SerializeField] private GameObject _characterSeat = null;
    private Dictionary<int, GameObject> _charDic;
	[SerializeField] private GameObject _characterSlotRootNode = null;
	[SerializeField] private GameObject _characterSlotPrefab = null;
	[SerializeField] private GameObject _slotPrefab = null;
	[SerializeField] private GameObject[] _slotList = null;

	public event Action<BranchTableData> OnSelectBranch = null; // 선택 했을때 콜백 & 겔러리 팝업 콜백

	private bool _inputFlag = false; // true일 경우 캐릭터, 버튼 선택 가능
	private bool _play = false;	// 슬롯 플레이중일 경우 false
	
	private bool _apiCallResponse = false;
	private ErrorCode _apiCallResult = ErrorCode.Fail;
	/// <summary>
	/// Counts failed API calls other than maintenance; OnPopupOk sends the user to the title once
	/// it reaches 3.
	/// </summary>
	private int _apiTryCount = 0;

	private Vector3 _frontCharScale; // 레터박스 처리
	
	public void Show(int index, Action<BranchTableData> onSelectBranch, string asset, CharacterManager characterManager)
	{
		_branchIndex = index;
		OnSelectBranch = onSelectBranch;
        _characterManager = characterManager;
		// Pixels between the top of the safe area and the top of the screen; any such inset picks
		// the smaller character scale.
		float letterboxProperty = Screen.height - Screen.safeArea.height - Screen.safeArea.y;
		// 레터박스 비율에 따라 보정치 다름
		if (letterboxProperty > 0)
		{
			_frontCharScale = new Vector3(85, 85, 85);
		}
		else
		{
			_frontCharScale = new Vector3(88, 88, 88);
		}
		
		_charDic = new Dictionary<int, GameObject>();

		// 분기에 따른 데이터 정렬(해당 분기 Index의 TargetIndex에 따라 리스트를 만든다.
		foreach (var data in Singleton<BranchTable>.Instance.DataDic)
		{
			BranchTableData branchData = data.Value;
			if (branchData.NovelGroup == index)
			{
				// Entries without a positive TargetIndex are logged and left out, so they never
				// get a character or a slot.
				if (branchData.TargetIndex > 0)
				{
					if (branchData.TargetIndex < _selectGroupIndex)
					{
						_selectGroupIndex = branchData.TargetIndex;
					}
					
					if (branchList.ContainsKey(branchData.TargetIndex))
					{
						branchList[branchData.TargetIndex].Add(branchData);
					}
					else
					{
						branchList.Add(branchData.TargetIndex, new List<BranchTableData>() { branchData });
					}
				}
				else
				{
					Debug.LogError("110 분기에 TargetIndex는 필수. 브런치 테이블 Index = " + data.Key + " 확인");
				}
			}
		}

		int characterCount = 0;
		foreach (KeyValuePair<int, List<BranchTableData>> data in branchList)
		{
			CharacterData characterData = Singleton<CharacterTable>.Instance.Get(data.Key);
			if (characterData != null)
			{
				GameObject obj = NGUITools.AddChild(_characterSlotRootNode, _characterSlotPrefab);
				Branch110CharacterSlot branchSlot = obj.GetComponent<Branch110CharacterSlot>();
				
				branchSlot.SetData(characterData, OnCharacterSelectBtn);
                StartCoroutine(LoadSpine(data.Key));
				characterCount++;
			}
		}
		// With six or more characters the grid wraps after two per line.
		if (characterCount >= 6)
			_characterGrid.maxPerLine = 2;
		
		// 시작 캐릭터 설정 (분기 100 다음 중 가장 작은 순서로 선택된 캐릭터)
		SetSharacter(_selectGroupIndex);
		
		// 슬롯 최대치를 3 고정으로 한다
		for (int i = 0; i < _slotList.Length; i++)
		{
			GameObject obj = NGUITools.AddChild(_slotList[i], _slotPrefab);
			Branch101Slot branchSlot = obj.GetComponent<Branch101Slot>();
			_slot.Add(branchSlot);
			// Slots are created with indexes 2, 1, 0 and no price, and stay hidden until
			// SlotEffect fills them with LoveDataShift, which replaces the index.
			branchSlot.DataSet(OnSelectBtn, (2 - i), "", 0);
			_slotList[i].SetActive(false);
		}
		if (!string.IsNullOrEmpty(asset))
		{
			LoadResource(asset);
		}
		else
		{
			Debug.LogError("110 분기에 배경(asset)이 지정되어 있지 않습니다.");
			
			StartCoroutine(SlotEffect());
		}
	}

	private async UniTask LoadResource(string asset)
	{
		Texture2D texture = await Singleton<NovelLoader>.Instance.LoadBranchImgAsync(asset);
		_imageTexture.mainTexture = texture;
		_animator.enabled = true;

	   StartCoroutine(SlotEffect());
	}
	
	// 슬롯 인아웃 연출
	private IEnumerator SlotEffect()
	{
		_play = false;
		while (_animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f) yield return new WaitForEndOfFrame();
		
		// Reached once the animator's first layer has played its current state through; every slot
		// is hidden again before the refill, so a character change starts from an empty list.
		for (int i = 0; i < _slotList.Length; i++)
		{
			_slotList[i].SetActive(false);
		}
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		
		ViewCharacterChange(_selectGroupIndex);
		
		_characterGrid.Reposition();
		
		int slotIndex = 0;
		if (branchList.ContainsKey(_selectGroupIndex))
		{
			// Entry n goes to slot N-1-n, N being the entry count capped at the three slots; with
			// three entries, entry 0 fills the last slot. At most three entries are shown.
			for (int i = Math.Min(branchList[_selectGroupIndex].Count, 3) - 1; i >= 0; i--)
			{
				if (slotIndex <= 2)
				{
					// For example, an entry Value of 300 against a LoveMax of 400 gives 0.75 and a
					// badge of "75%". A Value of 500 is capped at 100%, and a Value of 0 hides the
					// badge.
					CharacterData characterData = Singleton<CharacterTable>.Instance.Get(_selectGroupIndex);
					float requiredLovePercent = (float)branchList[_selectGroupIndex][slotIndex].Value / characterData.LoveMax;
					if (requiredLovePercent > 1)
						requiredLovePercent = 1f;
					
					_slotList[i].SetActive(true);
					_slot[i].LoveDataShift(slotIndex, branchList[_selectGroupIndex][slotIndex].Text, (int)(requiredLovePercent * 100));
				
					slotIndex++;
				
					yield return new WaitForSeconds(0.2f);	
				}
			}	
		}
		
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		
		_slotGrid.Reposition();
		_play = true;
		
		_inputFlag = true;
	}

	public void OnCharacterSelectBtn(int idx)
	{
		if (!_inputFlag || !_play)
			return;
		
		_selectGroupIndex = idx;
	    
		SetSharacter(idx);
		ViewCharacterChange(idx);
	    
		StartCoroutine(SlotEffect());
	}

	/// <summary>
	/// Fills the info panel for one character: name, description, a love title chosen by Type, the
	/// love percentage and slider, and the tint of every colour widget.
	/// </summary>
	private void SetSharacter(int index)
	{
		CharacterData characterData = Singleton<CharacterTable>.Instance.Get(index);

		charNameLabel.text = characterData.FirstName;
		charDescLabel.text = characterData.Text;

		UserNovel novel = Singleton<UserManager>.Instance.GetNovel(Singleton<NovelLoader>.Instance.GetNovelIndex());
		int currentLove = novel.GetLove(index);
		float loveRate = currentLove / (float)characterData.LoveMax;
		if (loveRate > 1)
			loveRate = 1f;

		if (characterData.Type == 1)
		{
			loveTitleLabel.text =LocaleTable.GetString("lobby_love_main");
		}
		else
		{
			loveTitleLabel.text = LocaleTable.GetString("lobby_love_sub");
		}

		// Integer arithmetic: a love of 150 against a LoveMax of 400 gives 15000 / 400 = 37, and a
		// LoveMax of 0 shows 0.
		int currentPercent = (characterData.LoveMax > 0) ? Mathf.Clamp(Mathf.CeilToInt((100 * currentLove) / characterData.LoveMax), 0, 100) : 0;
        loveLabel.text = currentPercent.ToString();
		
		Color newColor;
		// The colour is applied only when the table string parses as an HTML colour such as
		// "#RRGGBB"; otherwise the widgets keep their current colour.
		if (ColorUtility.TryParseHtmlString(characterData.Color, out newColor))
		{
			for (int i = 0; i < colorButtonWidgets.Length; i++)
				colorButtonWidgets[i].color = newColor;
		}
			
		loveSlider.value = loveRate;
	}
	
	  /// <summary>
	  /// Loads one character's Spine model under the character seat at x 2200 and records it in
	  /// _charDic, which ViewCharacterChange needs before it can show that character.
	  /// </summary>
	  private IEnumerator LoadSpine(int idx)
    {
        GameObject spineChar = null;
        yield return StartCoroutine(Singleton<NovelLoader>.Instance.LoadCharacterAnim(idx, delegate (GameObject obj)
        {
            spineChar = obj;
            spineChar.layer = 5;
            spineChar.transform.SetParent(_characterSeat.transform);
            spineChar.transform.localPosition = new Vector3(2200, -2600, 1);
            // Every axis uses twice the x of _frontCharScale, so 85 becomes 170.
            spineChar.transform.localScale = new Vector3(_frontCharScale.x*2, _frontCharScale.x*2, _frontCharScale.x*2);
        }));

        // Waits a frame before dressing the model; if the loader never supplied an object, the
        // character is never registered and cannot be shown.
        yield return new WaitForEndOfFrame();

        if (spineChar != null)
        {
            UserNovel userNovel = Singleton<UserManager>.Instance.GetNovel(Singleton<NovelLoader>.Instance.GetNovelIndex(), false);
            SkeletonAnimation spineAni = spineChar.GetComponent<SkeletonAnimation>();
            DramaSpine.UpdateDress(userNovel, idx, spineAni, _characterManager.GetCharacterAcc());
            DramaSpine.DefaultAction(spineAni);
            DramaSpine.ChangeShader(spineAni, false);
            spineChar.GetComponent<MeshRenderer>().sortingLayerName = "Branch Spine";
            _charDic.Add(idx, spineChar);
        }
    }
	
	/// <summary>
	/// Slides the chosen model from x 2200 to 0 over one second and sends the previous one back to
	/// 2200. Does nothing if that character's model has not finished loading.
	/// </summary>
	private void ViewCharacterChange(int idx)
	{
		if (_charDic.ContainsKey(idx))
		{
			GameObject seletedChar = _charDic[idx];

			if (_viewCharObj != null)
			{
				// Pending tweens are killed first, so a slide still running from a quick earlier
				// change does not compete with the new one.
				_viewCharObj.transform.DOKill(false);
				_viewCharObj.transform.DOLocalMoveZ(1f, 0);
				_viewCharObj.transform.DOLocalMoveX(2200, 1f).SetEase(Ease.OutCubic);	
			}
			seletedChar.transform.DOKill(false);
			seletedChar.gameObject.transform.localPosition = new Vector3(2200,-2600,2);
			seletedChar.transform.DOLocalMoveX(0, 1f).SetEase(Ease.OutCubic);

			_viewCharObj = seletedChar;
		}
	}

	public void OnSelectBtn(int index)   // 선택지 슬롯 클릭
	{
		
		if (!_play)
			return;
	   
		if (!_inputFlag)
			return;	   
	   
		
		_selectIndex = index;

		// Only active slots are touched: the one whose _index equals the clicked index plays
		// select, the others deselect, and all of them stop taking clicks.
		for (int i = 0 ; i < _slot.Count ; i ++)
		if (_slotList[i].activeSelf == false)
			continue;
		else
		{
			if (_slot[i]._index == index)
				_slot[i].SetSelectBtn(true);
			else
				_slot[i].SetSelectBtn(false);
		}
		
		StartCoroutine(BtnEffect());
	}

	// 선택 연출 IdleIn -> Select -> SelectOut
	private IEnumerator BtnEffect()
	{
		// Blocks character and slot input for the whole choice; it is opened again only through
		// SlotIdleEffect and the SlotEffect it starts.
		_inputFlag = false;
		
		UserNovel novel = Singleton<UserManager>.Instance.GetNovel(Singleton<NovelLoader>.Instance.GetNovelIndex());
		int love = novel.GetLove(_selectGroupIndex);
		
		// The user's current love must reach the entry's Value. Below it no API call is made, and
		// the lack-of-love popup leads back to the idle slots without counting as a failed try.
		if (love >= branchList[_selectGroupIndex][_selectIndex].Value)
		{
			// Not awaited. An async method runs synchronously up to its first await, so the
			// response flag is already false before the wait below; the loop then polls it every
			// frame after at least one second.
			CallSelectBranch(branchList[_selectGroupIndex][_selectIndex]);

			yield return new WaitForSeconds(1.0f);
			while (_apiCallResponse == false) yield return new WaitForEndOfFrame();
		
			if (ErrorCodeHelper.IsSuccess(_apiCallResult))
			{
				for(int i = 0; i < _slot.Count ; i ++)
					if (_slotList[i].activeSelf == false)
						continue;
					else
						_slot[i].SetCloseBtn();
				
				yield return new WaitForSeconds(0.5f);

				if (OnSelectBranch != null)
					OnSelectBranch(branchList[_selectGroupIndex][_selectIndex]);

				Destroy(this.gameObject);
			}
			else 
			{
				if (TestVars.useApiServer == false)
				{
					Debug.Log("api 버전으로 테스트 해야합니다.");
				}
				else
				{
					 
					// Maintenance goes to the common error handler, with no OnPopupOk callback and
					// without counting a try.
					if (_apiCallResult == ErrorCode.UnderMaintenance)
					{
						GameObject popupNode = GameObject.Find("Panel_Popup_50");
						PopupManager.Instance.HandleCommonError(popupNode, _apiCallResult);
					}
					else
					{
						_apiTryCount++;

						GameObject popupNode = GameObject.Find("Panel_Popup_50");
						PopupManager.Instance.ShowNoticePopup(popupNode, LocaleTable.GetString("api_network_error"), OnPopupOk);
					}
				}
			}
		}
		else
		{
			GameObject popupNode = GameObject.Find("Panel_Popup_50");
			PopupManager.Instance.ShowNoticePopup(popupNode, LocaleTable.GetString("error_lack_love"), OnPopupOk);
		}
	}

	/// <summary>
	/// Sends the novel index, the entry's novel group and its table index, and stores the result
	/// for BtnEffect to read once the flag turns true.
	/// </summary>
	public async UniTask CallSelectBranch(BranchTableData branch)
	{
		_apiCallResponse = false;

		_apiCallResult = await Singleton<UserManager>.Instance.SelectBranch(Singleton<NovelLoader>.Instance.GetNovelIndex(), branch.NovelGroup, branch.Index);

		_apiCallResponse = true;
	}
	
	// api호출 실패시 Ok버튼 클릭 -> idle 연출 후 예외 처리
	public void OnPopupOk()
	{
		// Counts only network failures: after the first or second one the slots go back to idle
		// and can be chosen again, and the third unloads game sound and sends the user to the
		// title.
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

	private IEnumerator SlotIdleEffect()
	{
		for(int i = 0; i < _slot.Count ; i ++)
			if (_slotList[i].activeSelf == false)
				continue;
			else
				_slot[i].SetIdleBtn();
		
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		// SlotEffect clears _play before its first yield, so slot clicks and character buttons
		// stay blocked until its slots have appeared.
		StartCoroutine(SlotEffect());
		_inputFlag = true;
	}
}
