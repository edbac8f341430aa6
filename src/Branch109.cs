/*
 * Resolves a branch without a player choice. It shows a checking text and a loading indicator,
 * sends a select request for the group with branch index 0, then reads the branch recorded for
 * that group in the user's novel record and shows its text. After a one-second pause and the out
 * animation, it passes that entry to OnSelectBranch and destroys itself. Missing data ends in a
 * logged error and destruction without the callback.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UniRx.Async;

public class Branch109 : MonoBehaviour
{
    public enum GroupType
    {
        None,
        And,
        Or
    }

    public enum TermsType
    {
        None,
        AndOver,
        AndLess,
        Have,
        Default
    }

    [SerializeField]
    Animator _animator;

    [SerializeField]
    UILabel _textLabel;

    [SerializeField]
    GameObject _loadingObj;

    [SerializeField]
    GameObject _checkObj;

    int _branchIndex = 0;

    int _selectGroupIndex = 0;

    Dictionary<int, List<BranchTableData>> branchList = new Dictionary<int, List<BranchTableData>>();
    Dictionary<int, int> branchType = new Dictionary<int, int>();

    public event Action<BranchTableData> OnSelectBranch;

    BranchTableData _defaultData;

    private bool _apiCallResponse = false;
    private ErrorCode _apiCallResult = ErrorCode.Fail;

    /// <summary>
    /// Stores the group index and handler, shows the loading indicator and first text, and starts
    /// the request at once.
    /// </summary>
    public void Show(int index, Action<BranchTableData> onSelectBranch)
    {
        _branchIndex = index;

        OnSelectBranch = onSelectBranch;

        if (!_loadingObj.activeSelf) _loadingObj.SetActive(true);

        _textLabel.text = LocaleTable.GetString("favorin_crease_check1_text");

        StartCoroutine(BtnEffect());
    }

    IEnumerator BtnEffect()
    {
        // Not awaited; the coroutine waits at least 2 s and then polls the flag that the request
        // sets.
        CallSelectBranch();

        yield return new WaitForSeconds(2.0f);

        // 수신대기
        while (!_apiCallResponse) yield return new WaitForEndOfFrame();

        // 호출 성공
        if (ErrorCodeHelper.IsSuccess(_apiCallResult))
        {
            var novel = UserManager.Instance.GetNovel(NovelLoader.Instance.GetNovelIndex());

            // Success alone is not enough: the group must also have a selection in the novel
            // record, and that selection's branch index is looked up in the table.
            if(novel.SelectedBranches.ContainsKey(_branchIndex))
            {
                var data = BranchTable.Instance.Get(novel.GetSelectedBranch(_branchIndex));

                if (data != null)
                {
                    if (_loadingObj.activeSelf) _loadingObj.SetActive(false);

                    // The chosen entry's text fills the placeholder of the localized format
                    // string.
                    _textLabel.text = string.Format(LocaleTable.GetString("favorin_crease_check2_text"), data.Text);

                    if (!_checkObj.activeSelf) _checkObj.SetActive(true);

                    yield return new WaitForSeconds(1.0f);

                    _animator.Play("Popup_BranchNotice_out");

                    // The new state takes effect on the next update, so its length is read a frame later.
                    yield return null;

                    float duration = _animator.GetCurrentAnimatorStateInfo(0).length;

                    // Waiting for the clip length lets the out animation finish before the
                    // callback and destruction.
                    yield return new WaitForSeconds(duration);

                    OnSelectBranch?.Invoke(data);

                    Destroy(gameObject);
                }
                else
                {
                    // This path and the one below destroy the object without calling
                    // OnSelectBranch.
                    Debug.LogError("선택된 분기 데이터가 없습니다. branchIndex = " + novel.SelectedBranches[_branchIndex]);

                    Destroy(gameObject);
                }
            }
            else
            {
                Debug.LogError("알 수 없는 에러. api 성공했으나 해당 브런치 선택 정보가 없습니다.");

                Destroy(gameObject);
            }
        }
        // 호출 실패
        else
        {
            if (!TestVars.useApiServer)
            {
                // Without the API server only a log is written, and the object stays.
                Debug.Log("api 버전으로 테스트 해야합니다.");
            }
            else
            {
                // 점검 시간화.
                if (_apiCallResult == ErrorCode.UnderMaintenance)
                {
                    var popupNode = GameObject.Find("Panel_Popup_50");
                    // Maintenance passes no callback, so OnPopupOk does not destroy the object on
                    // this path.
                    PopupManager.Instance.HandleCommonError(popupNode, _apiCallResult);
                }
                else
                {
                    // 알 수 없는 오류 ( 네트워크 오류 )
                    var popupNode = GameObject.Find("Panel_Popup_50");
                    PopupManager.Instance.ShowNoticePopup(popupNode, LocaleTable.GetString("api_network_error"), OnPopupOk);
                }
            }
        }
    }

    /// <summary>
    /// Clears the flag first so an earlier true cannot end the wait, then sends the group index
    /// with 0 as the branch index and the last argument; the picked branch is read afterwards from
    /// the novel record.
    /// </summary>
    public async UniTask CallSelectBranch()
    {
        _apiCallResponse = false;

        _apiCallResult = await UserManager.Instance.SelectBranch(
            NovelLoader.Instance.GetNovelIndex(),
            _branchIndex,
            0,
            0);

        _apiCallResponse = true;
    }

    public void OnPopupOk()
    {
        // A network error ends this view without calling OnSelectBranch.
        Destroy(gameObject);
    }
}
