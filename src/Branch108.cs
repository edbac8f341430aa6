/*
 * Lists up to five branch choices of one novel group as slots; picking one pays for it if priced,
 * submits it to the server and hands the entry to OnSelectBranch before the object destroys
 * itself. Show gathers the entries and activates slot holders, and SlotEffect fills the holders
 * with slot prefabs one by one before accepting clicks. _active gates clicks: OnSelectBtn clears
 * it and starts BtnEffect, and only SlotEffect or SlotIdleEffect sets it again. Unaffordable or
 * failed picks reset the slots through OnPopupOk, or leave for the title after three network
 * failures.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System;
using System.Linq;
using UniRx.Async;
public class Branch108 : MonoBehaviour
{
    int _branchIndex = 0;
    int _selectIndex = 0;
    public event Action<BranchTableData> OnSelectBranch;
    [SerializeField]
    GameObject _slotPrefab;
    /// <summary>
    /// Holders for the slots; Show activates one per matched entry, so there must be at least as
    /// many holders as matched entries, up to five.
    /// </summary>
    [SerializeField]
    GameObject[] _slotList;
    [SerializeField]
    UIGrid _grid;
    [SerializeField]
    GameObject _notice;
    [SerializeField]
    UILabel _noticeLabel;

    GameMenu _gamemenu = null;

    List<Branch101Slot> _slot = new List<Branch101Slot>();
    List<BranchTableData> _branchTableData = new List<BranchTableData>();

    /// <summary>
    /// True only while the slots accept a click: set at the end of SlotEffect and SlotIdleEffect,
    /// and cleared by OnSelectBtn.
    /// </summary>
    bool _active = false;

    private bool _apiCallResponse = false;
    private ErrorCode _apiCallResult = ErrorCode.Fail;
    private int _apiTryCount = 0;

    public void Show(int index, Action<BranchTableData> onSelectBranch, string text)
    {
        _branchIndex = index;
        OnSelectBranch = onSelectBranch;

        // A non-empty text shows the notice with that text; null or empty text hides the notice.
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

        int pos = 0;

        bool buyBranch = false;

        var novel = UserManager.Instance.GetNovel(NovelLoader.Instance.GetNovelIndex());

        foreach (KeyValuePair<int, BranchTableData> data in BranchTable.Instance.DataDic)
        {
            BranchTableData branch = data.Value;

            if (branch.NovelGroup == index)
            {
                if (branch.Price > 0)
                {
                    // An already-selected priced branch is zeroed on the table entry object
                    // itself, so it is free to pick again.
                    if (novel.GetSelectedBranch(branch.NovelGroup, branch.Index))
                    {
                        branch.Price = 0;
                    }
                    else
                    {
                        buyBranch = true;
                    }
                }

                _branchTableData.Add(branch);
                _slotList[pos].SetActive(true);
                pos++;

                // Only the first five matches in dictionary order are kept; any later ones are
                // ignored.
                if (pos >= 5) break;
            }
        }

        if(buyBranch)
        {
            var menu = GameObject.Find("Panel_Menu");

            if (menu != null)
            {
                _gamemenu = menu.GetComponent<GameMenu>();
                _gamemenu.ShopMenuOpen();
            }
        }

        StartCoroutine(SlotEffect());
    }

    IEnumerator SlotEffect()
    {
        // Waits 0.1 s, repositions the grid over the holders that Show activated, and waits 0.1 s
        // more before creating slots.
        yield return new WaitForSeconds(0.1f);

        _grid.Reposition();

        yield return new WaitForSeconds(0.1f);

        int idx = 0;

        // Holders are filled from last to first while idx counts up, so with three entries, entry
        // 0 goes into holder 2 and entry 2 into holder 0. _slot[i] still shows _branchTableData[i]
        // and reports i when clicked.
        for (int pos = _branchTableData.Count - 1; pos >= 0; pos--)
        {
            var obj = NGUITools.AddChild(_slotList[pos], _slotPrefab);
            var slotObj = obj.GetComponent<Branch101Slot>();

            _slot.Add(slotObj);

            slotObj.DataSet(OnSelectBtn, idx, _branchTableData[idx].Text, _branchTableData[idx].Price);

            idx++;

            yield return new WaitForSeconds(0.2f);
        }

        _active = true;
    }

    public void OnSelectBtn(int index)
    {
        if(_active)
        {
            _active = false;

            _selectIndex = index;

            for(int pos = 0; pos < _slot.Count; pos++)
            {
                if(pos == index)
                {
                    _slot[pos].SetSelectBtn(true);
                }
                else
                {
                    _slot[pos].SetSelectBtn(false);
                }
            }

            StartCoroutine(BtnEffect());
        }
    }
    IEnumerator BtnEffect()
    {
        // A price above the balance is unaffordable; a price of 40 with 25 diamonds reports 15
        // lacking.
        if(_branchTableData[_selectIndex].Price > UserManager.Instance.User.Diamond)
        {
            if(_gamemenu != null)
            {
                int lackDiamond = _branchTableData[_selectIndex].Price - UserManager.Instance.User.Diamond;

                _gamemenu.RecommendShow(_branchTableData[_selectIndex].Price, lackDiamond);
                
                // With the shop menu, the recommendation is shown and the slots are reset at once
                // through OnPopupOk, without counting a network try.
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
            int poketDiamond = UserManager.Instance.User.Diamond;

            // The task is not awaited; after a fixed 1 s, the coroutine polls the flag that
            // CallSelectBranch sets.
            CallSelectBranch(_branchTableData[_selectIndex]);

            yield return new WaitForSeconds(1f);

            // 수신대기
            while (!_apiCallResponse) yield return new WaitForEndOfFrame();

            // 호출 성공
            if (ErrorCodeHelper.IsSuccess(_apiCallResult))
            {
                // A changed balance is reported as spent; for example, 60 before and 20 after
                // gives 40.
                if (poketDiamond != UserManager.Instance.User.Diamond)
                {
                    int useDiamond = poketDiamond - UserManager.Instance.User.Diamond;
                    var userNovel = UserManager.Instance.GetNovel(NovelLoader.Instance.GetNovelIndex());
                    BranchManager.Instance.SendSelectPaidBranchEvent(userNovel, 108, useDiamond);
                }

                for (int pos = 0; pos < _slot.Count; pos++)
                {
                    // Puts every slot into its closing state before the half-second wait and the
                    // callback.
                    _slot[pos].SetCloseBtn();
                }

                yield return new WaitForSeconds(0.5f);

                OnSelectBranch?.Invoke(_branchTableData[_selectIndex]);

                if (_gamemenu != null) _gamemenu.ShopMenuClsoe();

                // Destroys this object after the callback; _active stays false, so no further
                // click is handled.
                Destroy(gameObject);
            }
            // 호출 실패
            else
            {
                if (!TestVars.useApiServer)
                {
                    Debug.Log("api 버전으로 테스트 해야합니다.");
                }
                else
                {
                    // 점검 시간화.
                    if (_apiCallResult == ErrorCode.UnderMaintenance)
                    {
                        var popupNode = GameObject.Find("Panel_Popup_50");
                        PopupManager.Instance.HandleCommonError(popupNode, _apiCallResult);
                    }
                    else
                    {
                        _apiTryCount++;

                        // 알 수 없는 오류 ( 네트워크 오류 )
                        var popupNode = GameObject.Find("Panel_Popup_50");
                        PopupManager.Instance.ShowNoticePopup(popupNode, LocaleTable.GetString("api_network_error"), OnPopupOk);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clears the flag before the request so that an old true cannot end BtnEffect's wait early;
    /// sends the branch's group and entry index with a trailing 0.
    /// </summary>
    public async UniTask CallSelectBranch(BranchTableData branch)
    {
        _apiCallResponse = false;

        _apiCallResult = await UserManager.Instance.SelectBranch(
            NovelLoader.Instance.GetNovelIndex(),
            branch.NovelGroup,
            branch.Index,
            0);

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
    /// Resets every slot to idle, waits two frame ends, then restarts the slots 0.2 s apart before
    /// accepting clicks again.
    /// </summary>
    IEnumerator SlotIdleEffect()
    {
        for (int pos = 0; pos < _slot.Count; pos++)
        {
            _slot[pos].SetIdleBtn();
        }

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        for (int pos = 0; pos < _slot.Count; pos++)
        {
            _slot[pos].RestartBtn();

            yield return new WaitForSeconds(0.2f);
        }

        _active = true;
    }
}
