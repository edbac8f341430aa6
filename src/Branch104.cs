/*
 * Shows a phone-style choice of up to two buttons for one novel group: the call button for a CALL
 * or HANG entry and the close button for a CLOSE entry. Show fills the buttons from the branch
 * table, makes already-chosen priced branches free and opens the shop menu when an unpaid one is
 * shown. A press runs BtnEffect, which checks the diamond balance, starts CallSelectBranch and
 * polls _apiCallResponse until the server answers, then passes the pick to OnSelectBranch.
 * _inputFlag blocks presses while a request runs, and OnPopupOk restores it or leaves for the
 * title after three network failures.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using UniRx.Async;

public class Branch104 : MonoBehaviour
{
    /// <summary>
    /// Show assigns the handler rather than adding it, so only the last caller's handler receives
    /// the chosen entry.
    /// </summary>
    public event Action<BranchTableData> OnSelectBranch;

    [SerializeField]
    Animator _animator;

    [SerializeField]
    GameObject _callObj;

    [SerializeField]
    UILabel _callLabel;

    [SerializeField]
    GameObject _callBuyObj;

    [SerializeField]
    UILabel _callBuyLabel;

    [SerializeField]
    GameObject _closeObj;

    [SerializeField]
    UILabel _closeLabel;

    [SerializeField]
    BoxCollider2D _closeBtnBox;

    [SerializeField]
    GameObject _closeBuyObj;

    [SerializeField]
    UILabel _closeBuyLabel;

    /// <summary>
    /// Starts at 2 and drops to 1 when Show finds exactly one matching entry; BtnEffect uses it to
    /// pick the single or double calling animation.
    /// </summary>
    int _btnCount = 2;
    int _branchIndex = 0;
    BranchTableData _callData = null;
    BranchTableData _closeData = null;

    /// <summary>
    /// Cleared at the start of BtnEffect and by StopBranch; only OnPopupOk sets it again, so after
    /// a success both buttons stay unresponsive.
    /// </summary>
    bool _inputFlag = true;
    /// <summary>
    /// True after the call button and false after the close button; BtnEffect reads it to pick
    /// _callData or _closeData.
    /// </summary>
    bool _inputCall = false;

    GameMenu _gamemenu = null;

    private bool _apiCallResponse = false;
    private ErrorCode _apiCallResult = ErrorCode.Fail;
    private int _apiTryCount = 0;

    public void Show(Action<BranchTableData> onSelectBranch, int index)
    {
        OnSelectBranch = onSelectBranch;
        _branchIndex = index;

        int count = 0;

        bool buyBranch = false;

        // The user's record for the current novel, used to tell whether a priced branch was
        // already selected.
        var novel = UserManager.Instance.GetNovel(NovelLoader.Instance.GetNovelIndex());

        foreach (KeyValuePair<int, BranchTableData> data in BranchTable.Instance.DataDic)
        {
            BranchTableData branch = data.Value;

            if (branch.NovelGroup == index)
            {
                // ToUpper makes the command match case-insensitive. CALL and HANG share the call
                // button, so if both exist the one enumerated last sets the label and data, while
                // count takes in both.
                if (branch.Cmd.ToUpper() == "CALL")
                {
                    _callLabel.text = LocaleTable.GetString("phone_branch_call");
                    _callObj.SetActive(true);
                    _callData = branch;

                    if (_callData.Price > 0)
                    {
                        if (novel.GetSelectedBranch(branch.NovelGroup, branch.Index))
                        {
                            // The branch was already selected, so the price is zeroed on the table
                            // entry object itself, and BtnEffect then treats it as affordable at
                            // any non-negative balance.
                            _callData.Price = 0;
                        }
                        else
                        {
                            // An unpaid priced branch: its price badge is shown, and the shop menu
                            // is opened at the end of Show.
                            buyBranch = true;

                            _callBuyObj.SetActive(true);
                            _callBuyLabel.text = _callData.Price.ToString();
                        }
                    }

                    count++;
                }
                else if (branch.Cmd.ToUpper() == "HANG")
                {
                    _callLabel.text = LocaleTable.GetString("phone_branch_hang");
                    _callObj.SetActive(true);
                    _callData = branch;

                    if (_callData.Price > 0)
                    {
                        if (novel.GetSelectedBranch(branch.NovelGroup, branch.Index))
                        {
                            _callData.Price = 0;
                        }
                        else
                        {
                            buyBranch = true;

                            _callBuyObj.SetActive(true);
                            _callBuyLabel.text = _callData.Price.ToString();
                        }
                    }

                    count++;
                }
                else if (branch.Cmd.ToUpper() == "CLOSE")
                {
                    _closeLabel.text = LocaleTable.GetString("phone_branch_close");
                    _closeObj.SetActive(true);
                    _closeData = branch;

                    if (_closeData.Price > 0)
                    {
                        if (novel.GetSelectedBranch(branch.NovelGroup, branch.Index))
                        {
                            _closeData.Price = 0;
                        }
                        else
                        {
                            buyBranch = true;

                            _closeBuyObj.SetActive(true);
                            _closeBuyLabel.text = _closeData.Price.ToString();
                        }
                    }

                    count++;
                }
            }
        }

        // Hides a button left active when no entry of its kind was found for this group.
        if (_callData == null)
        {
            if (_callObj.activeSelf) _callObj.SetActive(false);
        }

        if (_closeData == null)
        {
            if (_closeObj.activeSelf) _closeObj.SetActive(false);
        }

        // With one entry the visible button is moved to x = 0, keeping its height, and the
        // single-button idle animation plays; with no entries nothing is laid out.
        if (count == 1)
        {
            _btnCount = 1;

            if (_callObj.activeSelf)
            {
                _callObj.transform.localPosition = new Vector2(0, _callObj.transform.localPosition.y);
            }

            if (_closeObj.activeSelf)
            {
                _closeObj.transform.localPosition = new Vector2(0, _closeObj.transform.localPosition.y);
            }

            _animator.Play("UI_Event_Phone_Btn_single_idle");
        }

        if(buyBranch)
        {
            // When Panel_Menu is missing, _gamemenu stays null and BtnEffect falls back to a
            // notice popup for a short balance.
            var menu = GameObject.Find("Panel_Menu");

            if (menu != null)
            {
                _gamemenu = menu.GetComponent<GameMenu>();
                _gamemenu.ShopMenuOpen();
            }
        }
    }

    public void StopBranch()
    {
        _inputFlag = false;
    }

    public void OnCallBtn()
    {
        // Ignored while _inputFlag is false, so a second tap during a request starts no second
        // coroutine.
        if (_inputFlag)
        {
            Debug.Log("OnCallBtn()");

            _inputCall = true;
            StartCoroutine(BtnEffect());
        }
    }

    public void OnCloseBtn()
    {
        if (_inputFlag)
        {
            Debug.Log("OnCloseBtn()");

            _inputCall = false;
            StartCoroutine(BtnEffect());
        }
    }

    IEnumerator BtnEffect()
    {
        _inputFlag = false;

        bool bPayPass = false;

        int lackDiamond = 0;

        int needDiamond = 0;

        // A branch is affordable when its price is at most the balance; for a price of 30 and a
        // balance of 12, needDiamond is 30 and lackDiamond is 18.
        if (_inputCall)
        {
            if(_callData.Price <= UserManager.Instance.User.Diamond)
            {
                bPayPass = true;
            }
            else
            {
                needDiamond = _callData.Price;
                lackDiamond = _callData.Price - UserManager.Instance.User.Diamond;
            }
        }
        else
        {
            if (_closeData.Price <= UserManager.Instance.User.Diamond)
            {
                bPayPass = true;
            }
            else
            {
                needDiamond = _closeData.Price;
                lackDiamond = _closeData.Price - UserManager.Instance.User.Diamond;
            }
        }
        

        if(!bPayPass)
        {
            if (_gamemenu != null)
            {
                // The recommendation is shown over the shop menu and OnPopupOk runs at once,
                // re-enabling the buttons without changing _apiTryCount.
                _gamemenu.RecommendShow(needDiamond, lackDiamond);

                OnPopupOk();
            }
            else
            {
                var popupNode = GameObject.Find("Panel_Popup_50");

                // Without a shop menu, the buttons are re-enabled only when this popup calls
                // OnPopupOk.
                PopupManager.Instance.ShowNoticePopup(popupNode, "다이아가 부족합니다.", OnPopupOk);
            }
        }
        else
        {
            // Balance before the request; after a success, the difference is what was charged.
            int poketDiamond = UserManager.Instance.User.Diamond;

            // The returned task is not awaited; the loop below waits on the flag that
            // CallSelectBranch sets when its await finishes.
            if (_inputCall)
                CallSelectBranch(_callData);
            else
                CallSelectBranch(_closeData);

            while (!_apiCallResponse) yield return new WaitForEndOfFrame();

            // 호출 성공
            if (ErrorCodeHelper.IsSuccess(_apiCallResult))
            {
                if (poketDiamond != UserManager.Instance.User.Diamond)
                {
                    // For example, 50 diamonds before and 20 after are reported as 30 spent.
                    int useDiamond = poketDiamond - UserManager.Instance.User.Diamond;
                    var userNovel = UserManager.Instance.GetNovel(NovelLoader.Instance.GetNovelIndex());
                    BranchManager.Instance.SendSelectPaidBranchEvent(userNovel, 104, useDiamond);
                }

                yield return new WaitForSeconds(0.5f);

                if (_inputCall)
                {
                    OnSelectBranch?.Invoke(_callData);
                }
                else
                {
                    OnSelectBranch?.Invoke(_closeData);
                }

                if (_btnCount == 1)
                {
                    _animator.Play("UI_Event_Phone_Btn_single_calling");
                }
                else
                {
                    _animator.Play("UI_Event_Phone_Btn_double_calling");
                }

                if (_gamemenu != null) _gamemenu.ShopMenuClsoe();

                // Disables the close button's collider so it takes no more taps once a branch is
                // chosen.
                _closeBtnBox.enabled = false;
            }
            // 호출 실패
            else
            {
                // Without the API server only a log is written and no popup calls OnPopupOk, so
                // input stays locked.
                if (!TestVars.useApiServer)
                {
                    Debug.Log("api 버전으로 테스트 해야합니다.");
                }
                else
                {
                    // 점검 시간화.
                    if (_apiCallResult == ErrorCode.UnderMaintenance)
                    {
                        // Maintenance goes to the common handler without an OnPopupOk callback and
                        // is not counted as a try.
                        var popupNode = GameObject.Find("Panel_Popup_50");
                        PopupManager.Instance.HandleCommonError(popupNode, _apiCallResult);
                    }
                    else
                    {
                        // On the third such failure, OnPopupOk sends the player to the title
                        // instead of re-enabling the buttons.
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
    /// Clears _apiCallResponse before the request so that a true left from an earlier call cannot
    /// end BtnEffect's wait early, then stores the result and sets the flag. The branch's group and
    /// entry index are sent with a trailing 0.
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

    /// <summary>
    /// Re-enables the buttons while fewer than three network failures have occurred; at the third
    /// it unloads the game sound and returns to the title.
    /// </summary>
    public void OnPopupOk()
    {
        if(_apiTryCount < 3)
        {
            _inputFlag = true;
        }
        else
        {
            SoundManager.Instance.UnloadGameSound();
            SceneChanger.GoToTitle();
        }
    }
}
