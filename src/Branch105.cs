/*
 * Shows a two-option branch popup, with one "CALL" option and one "CLOSE" option, and sends the
 * player's choice to the server. Show finds the branch-table rows for the given novel group and
 * turns on the matching option objects. Either button handler starts BtnEffect, which checks the
 * diamond balance and starts CallSelectBranch. It polls the shared response flag each frame. On
 * success it plays the exit animation, invokes the selection callback and destroys the popup.
 * Failed server calls raise a retry counter, and OnPopupOk reads it to either unlock input or send
 * the player to the title scene.
 */
using System.Collections;
using UniRx.Async;
using UnityEngine;

public class Branch105 : MonoBehaviour
{
    #region 인스펙터

    [SerializeField]
    private Animator _animator;

    [SerializeField]
    private UITexture _imageTexture;

    [SerializeField]
    private UILabel _textLabel;

    [SerializeField]
    private GameObject _callObj;

    [SerializeField]
    private GameObject _closeObj;

    #endregion

    #region 변수

    private int _branchIndex;

    private int _selectIndex;

    /// <summary>
    /// Rows found by Show for each option. BtnEffect reads the row that matches _inputCall, and
    /// each field stays null until Show finds a row with that Cmd.
    /// </summary>
    private BranchTableData _callData = null;
    private BranchTableData _closeData = null;

    /// <summary>
    /// Guards both buttons. BtnEffect clears it at once, and only OnPopupOk sets it back, so a
    /// second tap during a request is ignored.
    /// </summary>
    private bool _inputFlag = true;
    /// <summary>
    /// True when the "CALL" button started the current BtnEffect, false for "CLOSE".
    /// </summary>
    private bool _inputCall = false;

    /// <summary>
    /// CallSelectBranch writes these two fields and BtnEffect polls them. The flag says the await
    /// has finished, and the result holds the server's error code.
    /// </summary>
    private bool _apiCallResponse = false;
    private ErrorCode _apiCallResult = ErrorCode.Fail;
    /// <summary>
    /// Counts failed server responses other than maintenance; OnPopupOk compares it against 3.
    /// </summary>
    private int _apiTryCount = 0;

    /// <summary>
    /// Set only when Show found a priced, unbought option and a "Panel_Menu" object exists.
    /// </summary>
    private GameMenu _gamemenu = null;

    #endregion

    #region 이벤트

    public event System.Action<BranchTableData> OnSelectBranch;

    #endregion

    #region 함수

    public void Show(int index, System.Action<BranchTableData> onSelectBranch, string asset, string text)
    {
        _branchIndex = index;
        OnSelectBranch = onSelectBranch;

        // The asset is optional. LoadResource is started without awaiting, so the icon texture
        // appears whenever the load finishes while Show keeps running.
        if (false == string.IsNullOrEmpty(asset))
            LoadResource(asset);

        int count = 0;
        bool bPayShow = false;
        var novel = Singleton<UserManager>.Instance.GetNovel(Singleton<NovelLoader>.Instance.GetNovelIndex(), false);
        _textLabel.text = DramaUtil.CharacterNameConversion(novel, text);
        // Every row whose NovelGroup matches is checked. If two rows share a Cmd, the later one in
        // enumeration replaces the stored row, but count still goes up for both.
        foreach (var data in Singleton<BranchTable>.Instance.DataDic)
        {
            BranchTableData branchData = data.Value;
            if (branchData.NovelGroup == index)
            {
                if (branchData.Cmd.ToUpper() == "CALL")
                {
                    _callObj.SetActive(true);
                    _callData = branchData;

                    if (_callData.Price > 0)
                    {
                        // If the player already bought this branch, its price is set to 0, so
                        // BtnEffect's balance check passes and no diamonds are required again.
                        if (novel.GetSelectedBranch(branchData.NovelGroup, branchData.Index))
                        {
                            _callData.Price = 0;
                        }
                        else
                        {
                            bPayShow = true;
                        }
                    }

                    count++;
                }
                else if (branchData.Cmd.ToUpper() == "CLOSE")
                {
                    _closeObj.SetActive(true);
                    _closeData = branchData;

                    if (_closeData.Price > 0)
                    {
                        if (novel.GetSelectedBranch(branchData.NovelGroup, branchData.Index))
                        {
                            _closeData.Price = 0;
                        }
                        else
                        {
                            bPayShow = true;
                        }
                    }

                    count++;
                }
            }
        }

        // With only one option active, that option is moved to x = 0, keeping its y, so it sits
        // centered.
        if (count == 1)
        {
            if (_callObj.activeSelf == true)
            {
                _callObj.transform.localPosition = new Vector2(0, _callObj.transform.localPosition.y);
            }

            if (_closeObj.activeSelf == true)
            {
                _closeObj.transform.localPosition = new Vector2(0, _closeObj.transform.localPosition.y);
            }
        }

        // The shop menu opens only when at least one option still costs diamonds.
        if (bPayShow)
        {
            GameObject MenuPanel = GameObject.Find("Panel_Menu");

            if (MenuPanel != null)
            {
                _gamemenu = MenuPanel.GetComponent<GameMenu>();
                _gamemenu.ShopMenuOpen();
            }
        }
    }

    private async UniTask LoadResource(string asset)
    {
        Texture2D texture = await Singleton<NovelLoader>.Instance.LoadCharacterIconAsync(asset);
        _imageTexture.mainTexture = texture;
    }

    public void OnCallBtn()
    {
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

    private IEnumerator BtnEffect()
    {
        _inputFlag = false;

        bool bPayPass = false;
        // Filled only when the balance is short. For example, Price 30 with Diamond 20 gives
        // needDiamond 30 and lackDiamond 10.
        int lackDiamond = 0;
        int needDiamond = 0;
        if (_inputCall)
        {
            if (_callData.Price <= Singleton<UserManager>.Instance.User.Diamond)
            {
                bPayPass = true;
            }
            else
            {
                needDiamond = _callData.Price;
                lackDiamond = _callData.Price - Singleton<UserManager>.Instance.User.Diamond;
            }
        }
        else
        {
            if (_closeData.Price <= Singleton<UserManager>.Instance.User.Diamond)
            {
                bPayPass = true;
            }
            else
            {
                needDiamond = _closeData.Price;
                lackDiamond = _closeData.Price - Singleton<UserManager>.Instance.User.Diamond;
            }
        }

        if (bPayPass == false)
        {
            // With the game menu present, the recommendation is shown and OnPopupOk runs at once,
            // so input unlocks right away. Otherwise OnPopupOk runs when the notice popup is
            // confirmed.
            if (_gamemenu != null)
            {
                _gamemenu.RecommendShow(needDiamond, lackDiamond);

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
            // Balance snapshot taken before the server call. If the balance changes, the
            // difference is reported as diamonds spent; for example, 50 before and 20 after
            // reports 30 with branch type 105.
            int poketDiamond = Singleton<UserManager>.Instance.User.Diamond;
            if (_inputCall)
            {
                CallSelectBranch(_callData);
            }
            else
            {
                CallSelectBranch(_closeData);
            }

            // Waits one frame at a time until CallSelectBranch sets _apiCallResponse after its
            // await.
            while (_apiCallResponse == false)
                yield return new WaitForEndOfFrame();

            if (ErrorCodeHelper.IsSuccess(_apiCallResult))
            {
                if (poketDiamond != Singleton<UserManager>.Instance.User.Diamond)
                {
                    int useDiamond = poketDiamond - Singleton<UserManager>.Instance.User.Diamond;
                    UserNovel userNovel = Singleton<UserManager>.Instance.GetNovel(Singleton<NovelLoader>.Instance.GetNovelIndex(), false);
                    Singleton<BranchManager>.Instance.SendSelectPaidBranchEvent(userNovel, 105, useDiamond);
                }

                _animator.Play("Popup_MassageNotice_out");

                // Gives the exit animation half a second before the callback runs and the object
                // is destroyed.
                yield return new WaitForSeconds(0.5f);

                if (_inputCall)
                {
                    OnSelectBranch?.Invoke(_callData);
                }
                else
                {
                    OnSelectBranch?.Invoke(_closeData);
                }

                if (_gamemenu != null) _gamemenu.ShopMenuClsoe();
                Destroy(this.gameObject);
            }
            else
            {
                // When the API server is off, the failure is only logged and _inputFlag stays
                // false.
                if (TestVars.useApiServer == false)
                {
                    Debug.Log("api 버전으로 테스트 해야합니다.");
                }
                else
                {
                    // A maintenance result goes to the common error handler without raising
                    // _apiTryCount and without an OnPopupOk callback.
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

    /// <summary>
    /// Resets the response flag before awaiting, so a true value left over from an earlier call
    /// cannot end BtnEffect's polling too early.
    /// </summary>
    public async UniTask CallSelectBranch(BranchTableData branch)
    {
        _apiCallResponse = false;

        _apiCallResult = await Singleton<UserManager>.Instance.SelectBranch(Singleton<NovelLoader>.Instance.GetNovelIndex(), branch.NovelGroup, branch.Index, 0);

        _apiCallResponse = true;
    }

    /// <summary>
    /// Called after a failure or a shortage. The first two failures re-enable input. Once
    /// _apiTryCount reaches 3, game sounds are unloaded and the title scene loads.
    /// </summary>
    public void OnPopupOk()
    {
        if (_apiTryCount < 3)
        {
            _inputFlag = true;
        }
        else
        {
            SoundManager.Instance.UnloadGameSound();
            SceneChanger.GoToTitle();
        }
    }

    #endregion
}
