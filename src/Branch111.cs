/*
 * Runs a reward branch: it finds one branch table entry for the given novel group and sends it to
 * the select-branch API while a loading text shows. It then reports the branch that the user's
 * novel records as selected for that group. An EQUIP command may update the target character's
 * dress, and a GALLERY command only changes the text; after one second and the out animation, the
 * callback gets that entry and the popup destroys itself. A missing group or missing selection is
 * logged and destroys the popup, and network errors show a popup whose OK also destroys it.
 */
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;
using UnityEngine.UI;

//보상 갤러리 아이템 뽑기 분기 클래스
public class Branch111 : MonoBehaviour
{
	[SerializeField] private Animator _animator = null;
	[SerializeField] private UILabel _textLabel = null;
	
	[SerializeField] private GameObject _loadingObj = null;
	[SerializeField] private GameObject _checkObj = null;

	private BranchTableData _branchTableData = null;
	private CharacterManager _characterManager = null;
	
	private int _branchIndex = 0;

	private bool _apiCallResponse = false;
	private ErrorCode _apiCallResult = ErrorCode.Fail;

	public event Action<BranchTableData> OnSelectBranch = null; // 선택 했을때 콜백 & 겔러리 팝업 콜백
	
	public void Show(int index, Action<BranchTableData> onSelectBranch, CharacterManager characterManager)
	{
		_branchIndex = index;
		OnSelectBranch = onSelectBranch;
        _characterManager = characterManager;
		// 분기 리스트에 해당 인덱스가 없을 경우 에러 처리
		bool found = false;
		// The first matching entry found while enumerating the table is the one sent to the API.
		foreach (var data in Singleton<BranchTable>.Instance.DataDic)
		{
			BranchTableData branchData = data.Value;
			if (branchData.NovelGroup == index)
			{
				found = true;
				_branchTableData = branchData;
				break;
			}
		}

		if (!found)
		{
			Debug.LogError("해당 분기 인덱스가 존재하지 않습니다. index = " + index);
			// Show returns without starting BtnEffect, so no API call is made for an unknown
			// group.
			Destroy(this.gameObject);
		}
		else
		{
			if (!_loadingObj.activeSelf)
				_loadingObj.SetActive(true);
			_textLabel.text = LocaleTable.GetString("compensation_branch_check1_text");
			StartCoroutine(BtnEffect());
		}
	}

	private IEnumerator BtnEffect()
	{
		CallSelectBranch();
        yield return new WaitForSeconds(1.0f);
		
		while (_apiCallResponse == false) yield return new WaitForEndOfFrame();
	    // The reward shown comes from the novel's recorded selection for the group, looked up
	    // again in the branch table, not from _branchTableData.
	    if (ErrorCodeHelper.IsSuccess(_apiCallResult))
	    {
			UserNovel novel = Singleton<UserManager>.Instance.GetNovel(Singleton<NovelLoader>.Instance.GetNovelIndex(), false);

			if (novel.SelectedBranches.ContainsKey(_branchIndex))
			{
				BranchTableData branchData = Singleton<BranchTable>.Instance.Get(novel.GetSelectedBranch(_branchIndex));
				
				if (branchData != null)
				{
					if (_loadingObj.activeSelf)
						_loadingObj.SetActive(false);
					if (!_checkObj.activeSelf)
						_checkObj.SetActive(true);
					
					if (branchData != null)
					{
						switch (branchData.Cmd.ToUpper())
						{
							case "EQUIP":
								_textLabel.text = LocaleTable.GetString("compensation_branch_item_text");
								 Debug.Log("아이템을 획득 하였습니다. 아이템 index = " + branchData.Param);
								ItemData itemData = Singleton<ItemTable>.Instance.Get(branchData.Param);
								
								if (itemData != null)
								{
									// The item must be unrestricted (character 0) or belong to the
									// entry's target, and the entry sent to the API must itself
									// have a positive TargetIndex; otherwise only an error is
									// logged.
									if ((itemData.CharacterIndex == 0 || itemData.CharacterIndex == branchData.TargetIndex) && _branchTableData.TargetIndex > 0)
									{
										_characterManager.UpdateCharacterDress(branchData.TargetIndex);
									}
									else
									{
										Debug.LogError("해당 아이템은 해당 캐릭터 착용 불가 아이템 입니다.");
										Debug.Log(string.Format("item index = {0} / 요청 캐릭터 index = {1}", branchData.Param, branchData.TargetIndex));
									}
								}
								break;
							case "GALLERY":
								_textLabel.text = LocaleTable.GetString("compensation_branch_gallery_text");
								Debug.Log("갤러리 이미지를 획득 하였습니다. 갤러리 index = " + branchData.Param);
								break;
						}
					}
					
					yield return new WaitForSeconds(1.0f);
					
					_animator.Play("Popup_BranchNotice_out");
					// The new state takes effect on the next update, so its length is read a frame later.
					yield return null;
					float duration = _animator.GetCurrentAnimatorStateInfo (0).length;

					// Waits for the out clip's length so the callback and Destroy run after it has
					// played.
					yield return new WaitForSeconds(duration);
			
					if (branchData != null)
						if (OnSelectBranch != null)
							OnSelectBranch(branchData);

					Destroy(this.gameObject);	
				}
				else
				{
					Debug.LogError("선택된 분기 데이터가 없습니다. branchIndex = " + novel.SelectedBranches[_branchIndex]);
					Destroy(this.gameObject);	
				}
			}
			else 
			{
				Debug.LogError("알 수 없는 에러. api 성공했으나 해당 브런치 선택 정보가 없습니다.");
		    	Destroy(this.gameObject);	
			}
	    }
	    else 
	    {
				if (TestVars.useApiServer == false)
				{
					Debug.Log("api 버전으로 테스트 해야합니다.");
				}
				else
				{
					// Maintenance goes to the common error handler and leaves the popup in place;
					// other errors go through OnPopupOk.
					if (_apiCallResult == ErrorCode.UnderMaintenance)
					{
						GameObject popupNode = GameObject.Find("Panel_Popup_50");
						PopupManager.Instance.HandleCommonError(popupNode, _apiCallResult);
					}
					else
					{
						GameObject popupNode = GameObject.Find("Panel_Popup_50");
						PopupManager.Instance.ShowNoticePopup(popupNode, LocaleTable.GetString("api_network_error"), OnPopupOk);
					}
				}
	    }
	}
	
	public async UniTask CallSelectBranch()
	{
		_apiCallResponse = false;

		// Sends the novel index, the group index given to Show and the table index of the chosen
		// entry.
		_apiCallResult = await Singleton<UserManager>.Instance.SelectBranch(Singleton<NovelLoader>.Instance.GetNovelIndex(), _branchIndex, _branchTableData.Index);

		_apiCallResponse = true;
	}
	
	public void OnPopupOk()
	{
		Destroy(this.gameObject);
	}
}
