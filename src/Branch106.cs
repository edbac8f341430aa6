/*
 * Shows up to three branch options in a grid of pooled slots and sends the chosen one to the
 * server. Show collects the matching table rows, records how many were found and starts
 * SlotEffect. SlotEffect builds the three slots once, then fills or hides them and unlocks input.
 * A slot tap goes through OnSelectBtn to BtnEffect, which checks diamonds, polls
 * CallSelectBranch's response flag, invokes the callback and calls Close. Close resets the
 * component for the next Show rather than destroying it, and failures come back through OnPopupOk
 * and SlotIdleEffect.
 */
using System.Collections;
using System.Collections.Generic;
using UniRx.Async;
using UnityEngine;

public class Branch106 : MonoBehaviour
{
    #region 인스펙터

    [SerializeField]
    private GameObject _slotPrefab;

    [SerializeField]
    private UIGrid _grid;

    [SerializeField]
    private GameObject _textLine;

    #endregion

    #region 변수

    /// <summary>
    /// True from Show until Close; GetOpen exposes it.
    /// </summary>
    private bool _open = false;

    /// <summary>
    /// Pool of three slots, created on the first SlotEffect and reused by later Shows.
    /// </summary>
    private List<Branch106Slot> _slot = new List<Branch106Slot>();
    /// <summary>
    /// Number of options from the last Show; it bounds the loops in OnSelectBtn and Close, and
    /// Close resets it to 0.
    /// </summary>
    public int _slotCnt = 0;

    private int _branchIndex;
    private int _selectIndex;

    /// <summary>
    /// Rows for the current options, where list index i matches slot i. Show appends to it and
    /// Close clears it.
    /// </summary>
    private List<BranchTableData> _branchTableData = new List<BranchTableData>();

    private GameMenu _gamemenu = null;

    /// <summary>
    /// Starts false and becomes true only at the end of SlotEffect or SlotIdleEffect.
    /// </summary>
    private bool _inputFlag = false;
    private bool _apiCallResponse = false;
    private ErrorCode _apiCallResult = ErrorCode.Fail;
    private int _apiTryCount = 0;

    #endregion

    #region 이벤트

    public event System.Action<BranchTableData> OnSelectBranch;

    #endregion

    #region 함수

    public bool GetOpen()
    {
        return _open;
    }

    public int GetSlotCount()
    {
        return _slotCnt;
    }

    /// <summary>
    /// The list is appended to, not cleared, here, so Close must have run since the previous Show.
    /// </summary>
    public void Show(int index, System.Action<BranchTableData> onSelectBranch)
    {
        _branchIndex = index;
        OnSelectBranch = onSelectBranch;

        int count = 0;
        bool bPayShow = false;
        var novel = Singleton<UserManager>.Instance.GetNovel(Singleton<NovelLoader>.Instance.GetNovelIndex(), false);
        foreach (var data in Singleton<BranchTable>.Instance.DataDic)
        {
            BranchTableData branchData = data.Value;
            if (branchData.NovelGroup == index)
            {
                if (branchData.Price > 0)
                {
                    // A branch the player already bought gets price 0, so it passes BtnEffect's
                    // balance check.
                    if (novel.GetSelectedBranch(branchData.NovelGroup, branchData.Index))
                    {
                        branchData.Price = 0;
                    }
                    else
                    {
                        bPayShow = true;
                    }
                }

                _branchTableData.Add(branchData);

                count++;

                // Takes at most three rows in dictionary enumeration order; a group with four rows
                // yields three.
                if (count >= 3)
                {
                    break;
                }
            }
        }

        _slotCnt = count;
        _open = true;

        if (bPayShow)
        {
            GameObject MenuPanel = GameObject.Find("Panel_Menu");

            if (MenuPanel != null)
            {
                _gamemenu = MenuPanel.GetComponent<GameMenu>();
                _gamemenu.ShopMenuOpen();
            }
        }

        StartCoroutine(SlotEffect());
    }

    private IEnumerator SlotEffect()
    {
        // The three slots are created only on the first call; later calls reuse them.
        if (_slot.Count == 0)
        {
            for (int i = 0; i < 3; i++)
            {
                GameObject obj = NGUITools.AddChild(_grid.gameObject, _slotPrefab);
                var slot = obj.GetComponent<Branch106Slot>();
                _slot.Add(slot);
            }
        }

        // Slot i receives row i along with the index i that selects it.
        for (int i = 0; i < _branchTableData.Count; i++)
        {
            if (_slot[i].gameObject.activeSelf == false)
                _slot[i].gameObject.SetActive(true);

            _slot[i].DataSet(this, i, _branchTableData[i].Text, _branchTableData[i].Price);
        }

        // Hides the slots left over. For example, with two rows, slot 2 is hidden.
        for (int i = _branchTableData.Count; i < 3; i++)
        {
            if (_slot[i].gameObject.activeSelf == true)
                _slot[i].gameObject.SetActive(false);
        }

        // Waits two frames after the activation changes before the grid is repositioned and input
        // is unlocked.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        _grid.Reposition();

        if (_textLine.activeSelf == true)
            _textLine.SetActive(false);

        _inputFlag = true;
    }

    public void OnSelectBtn(int index)
    {
        if (_inputFlag)
        {
            _selectIndex = index;

            // Only the first _slotCnt slots get a selected or unselected state; the tapped index
            // is selected.
            for (int i = 0; i < _slotCnt; i++)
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

    private IEnumerator BtnEffect()
    {
        _inputFlag = false;
        // For example, Price 30 with Diamond 25 passes 30 as needed and 5 as lacking to
        // RecommendShow.
        if (_branchTableData[_selectIndex].Price > Singleton<UserManager>.Instance.User.Diamond)
        {
            if (_gamemenu != null)
            {
                int lackDiamond = _branchTableData[_selectIndex].Price - Singleton<UserManager>.Instance.User.Diamond;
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
            // Balance before the call. Any change after success is reported as paid use with
            // branch type 106.
            int poketDiamond = Singleton<UserManager>.Instance.User.Diamond;
            CallSelectBranch(_branchTableData[_selectIndex]);

            // Polls each frame until CallSelectBranch finishes its await.
            while (_apiCallResponse == false)
                yield return new WaitForEndOfFrame();

            if (ErrorCodeHelper.IsSuccess(_apiCallResult))
            {
                if (poketDiamond != Singleton<UserManager>.Instance.User.Diamond)
                {
                    int useDiamond = poketDiamond - Singleton<UserManager>.Instance.User.Diamond;
                    UserNovel userNovel = Singleton<UserManager>.Instance.GetNovel(Singleton<NovelLoader>.Instance.GetNovelIndex(), false);
                    Singleton<BranchManager>.Instance.SendSelectPaidBranchEvent(userNovel, 106, useDiamond);
                }

                yield return new WaitForSeconds(0.5f);

                OnSelectBranch?.Invoke(_branchTableData[_selectIndex]);

                // Close runs after the callback, clearing the list that the callback's argument
                // came from.
                Close();
            }
            else
            {
                // With the API server off, the failure is only logged and input stays locked.
                if (TestVars.useApiServer == false)
                {
                    Debug.Log("api 버전으로 테스트 해야합니다.");
                }
                else
                {
                    // Maintenance goes to the common handler without raising the retry count.
                    if (_apiCallResult == ErrorCode.UnderMaintenance)
                    {
                        var popupNode = GameObject.Find("Panel_Popup_50");
                        PopupManager.Instance.HandleCommonError(popupNode, _apiCallResult);
                    }
                    else
                    {
                        _apiTryCount++;
                        var popupNode = GameObject.Find("Panel_Popup_50");
                        PopupManager.Instance.ShowNoticePopup(popupNode, LocaleTable.GetString("api_network_error"), OnPopupOk);
                    }
                }
            }
        }
    }

    public async UniTask CallSelectBranch(BranchTableData branch)
    {
        // Cleared before awaiting, so BtnEffect cannot read a flag left true by an earlier
        // request.
        _apiCallResponse = false;

        _apiCallResult = await Singleton<UserManager>.Instance.SelectBranch(Singleton<NovelLoader>.Instance.GetNovelIndex(), branch.NovelGroup, branch.Index, 0);

        _apiCallResponse = true;
    }

    /// <summary>
    /// Resets state for reuse. Slots stay in the pool but are hidden, _textLine is shown again, and
    /// the shop menu reference is dropped so the next Show looks it up again.
    /// </summary>
    public void Close()
    {
        _open = false;
        _branchTableData.Clear();

        for (int i = 0; i < _slotCnt; i++)
        {
            _slot[i].SetCloseBtn();

            if (_slot[i].gameObject.activeSelf == true)
                _slot[i].gameObject.SetActive(false);
        }

        _slotCnt = 0;

        if (_textLine.activeSelf == false)
            _textLine.SetActive(true);



        if (_gamemenu != null)
        {
            _gamemenu.ShopMenuClsoe();
            _gamemenu = null;
        }
    }

    private IEnumerator BranchOpenEffect()
    {
        yield return new WaitForEndOfFrame();
    }

    private IEnumerator BranchCloseEffect()
    {
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// With fewer than 3 failures, the slots and input are restored through SlotIdleEffect;
    /// otherwise sounds are unloaded and the title scene loads.
    /// </summary>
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
    /// Resets every active slot in the pool, not just the first _slotCnt, then unlocks input one
    /// frame later.
    /// </summary>
    private IEnumerator SlotIdleEffect()
    {
        for (int i = 0; i < _slot.Count; i++)
        {
            if (_slot[i].gameObject.activeSelf == false)
                continue;

            _slot[i].SetIdleBtn();
        }

        yield return new WaitForEndOfFrame();

        _inputFlag = true;
    }
    #endregion
}
