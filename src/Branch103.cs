/*
 * Runs a costume-shop branch choice. Show gathers the type-103 branch rows of one novel group and
 * prices each outfit from the item table and from the player's owned and equipped items, then
 * starts two coroutines: one builds the item and exit slot buttons and the other loads the
 * character. Two copies of the Spine character take turns sliding in from the side, each dressed
 * in the outfit at _selectIndex, while arrows or swipes step that index and _move blocks input
 * until a slide ends. Pressing a slot checks diamonds and sends SelectBranch to the server. On
 * success it plays the out animation, calls the OnSelectBranch callback and destroys this object,
 * with _active gating all input between these phases.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using UniRx.Async;

public class Branch103 : MonoBehaviour 
{
    CharacterManager _characterManager;
    
    [SerializeField]
    GameObject _characterSeat;

    [SerializeField]
    GameObject _notice;
    
    [SerializeField]
    UILabel _noticeLabel;

    int           _branchIndex;
    /// <summary>
    /// Index into _branchTableData of the outfit currently shown; LeftBtn and RightBtn keep it
    /// within 0 to _slotCnt - 1.
    /// </summary>
    int           _selectIndex;
    /// <summary>
    /// Slot that was pressed: 0 chooses the shown outfit, 1 is the exit slot built from _exitData.
    /// </summary>
    int           _selectBtnIndex;
    /// <summary>
    /// Gate for every input. It is false until LoadSpine finishes, and false again from a slot
    /// press until SlotIdleEffect sets it back.
    /// </summary>
    bool          _active = false;
    /// <summary>
    /// True while a slide tween runs, so an arrow press or swipe in mid-slide is dropped; MoveDone
    /// clears it from the incoming tween's OnComplete.
    /// </summary>
    bool          _move   = false;
    /// <summary>
    /// _apiCallResponse and _apiCallResult are written by CallSelectBranch and polled by BtnEffect.
    /// </summary>
    bool          _apiCallResponse = false;
    ErrorCode     _apiCallResult   = ErrorCode.Fail;
    /// <summary>
    /// Counts failed SelectBranch calls other than maintenance; OnPopupOk sends the player to the
    /// title once it reaches 3.
    /// </summary>
    int           _apiTryCount     = 0;
    int           _slotIndex       = 0;
    int           _characterIdx    = 0;
    SkeletonAnimation _frontSpineAni = null;
    SkeletonAnimation _backSpineAni  = null;
    /// <summary>
    /// True when _frontSpineAni is the character on screen and _backSpineAni waits off screen; each
    /// slide swaps the roles.
    /// </summary>
    bool          _frontFlag       = true;
    
    public event System.Action<BranchTableData> OnSelectBranch;


    [SerializeField]
    private Animator _animator;

    [SerializeField]
    private GameObject _slotPrefab;

    [SerializeField]
    private GameObject[] _slotList;

    [SerializeField]
    private UIGrid _grid;

    [SerializeField]
    private GameObject _leftArrow;

    [SerializeField]
    private GameObject _rightArrow;
    
    /// <summary>
    /// Index 0 is the item slot, whose text and price follow _selectIndex; index 1, when a CLOSE
    /// row exists, is the exit slot.
    /// </summary>
    List<Branch101Slot> _slot = new List<Branch101Slot>();
    List<BranchTableData> _branchTableData = new List<BranchTableData>();
    /// <summary>
    /// Row whose Cmd is CLOSE; if several rows match, the last one seen in DataDic wins.
    /// </summary>
    BranchTableData _exitData = null;
    /// <summary>
    /// Equals _branchTableData.Count once Show has finished, and bounds RightBtn.
    /// </summary>
    public int _slotCnt = 0;

    /// <summary>
    /// While this node has children, LeftBtn and RightBtn ignore input.
    /// </summary>
    [SerializeField]
    private GameObject _shopRootNode = null;
    GameMenu _gamemenu = null;
    /// <summary>
    /// Base scale chosen in Show from the safe area. CharacterReset doubles its x component, so
    /// Show must set it before LoadSpine runs.
    /// </summary>
    private Vector3 _frontCharScale;

    public void Show( int index, System.Action<BranchTableData> onSelectBranch, int characterIdx, string text, CharacterManager characterManager )
    {
        _branchIndex     = index;
        OnSelectBranch   = onSelectBranch;
        _characterIdx    = characterIdx;
        _characterManager = characterManager;
        
        // Space above the safe area; a positive inset picks the smaller scale of 85, otherwise 88.
        float topInset = Screen.height - Screen.safeArea.height - Screen.safeArea.y;
        if (topInset > 0f)
        {
            _frontCharScale = new Vector3(85, 85, 85);
        }
        else
        {
            _frontCharScale = new Vector3(88, 88, 88);
        }
        
        // The label text is written only when the notice panel is being switched on.
        if ( !string.IsNullOrEmpty(text))
        {
            if (!_notice.activeSelf)
            {
                _notice.SetActive(true);
                _noticeLabel.text = text;
            }
        }
        else
        {
            if (_notice.activeSelf) _notice.SetActive(false);
        }

        int count = 0;

        var userNovel = Singleton<UserManager>.Instance.GetNovel(Singleton<NovelLoader>.Instance.GetNovelIndex(), false);
        var userCharacter = userNovel.GetCharacter(characterIdx);
        // A missing character ends Show before any slot or character is built, so _active stays
        // false and no input is handled.
        if (userCharacter == null)
        {
            Debug.LogError("없는 캐릭터");
            return;
        }

        List<int> equipItems = userCharacter.GetEquipItemList();

        bool hasDefault = false;
        bool equipDefault = false;
        // Each matching row's Price is overwritten on the table data object itself. It becomes 0
        // when the item is equipped or already owned, and the item table price otherwise.
        foreach (var keyData in Singleton<BranchTable>.Instance.DataDic)
        {
            BranchTableData data = keyData.Value;
            if (data.NovelGroup == index && data.Type == 103)
            {
                if (data.Cmd.ToUpper() == "CLOSE")
                {
                    _exitData = data;
                }
                else
                {
                    bool isError = false;
                    // Param 0 marks the default outfit row, which keeps its table price.
                    if (data.Param == 0)
                    {
                        hasDefault = true;
                    }
                    else
                    {
                        // An equipped item is free and also marks that the default row can be
                        // dropped below.
                        if (equipItem(equipItems, data.Param))
                        {
                            data.Price = 0;
                            equipDefault = true;
                        }
                        else
                        {
                            ItemData item = Singleton<ItemTable>.Instance.Get(data.Param);
                            if (item != null)
                            {
                                if (userNovel.Items.IndexOf(data.Param) < 0)
                                {
                                    data.Price = item.Price;

                                }
                                else
                                {
                                    data.Price = 0;
                                }
                            }
                            else
                            {
                                // A row whose item is not in the item table is left out of the
                                // list and of count.
                                isError = true;
                                Debug.LogError(data.Param.ToString() + " 아이템은 존재하지 않습니다.");
                            }
                        }
                    }

                    if (!isError)
                    {
                        _branchTableData.Add(data);

                        count++;
                    }
                }
            }
        }

        // If the character already wears one of the offered items, the Param 0 default entry is
        // dropped. Only the first such entry is removed, because setting i to Count ends the loop.
        // count stays equal to the list count.
        if (hasDefault && equipDefault)
        {
            for (int i = 0; i < _branchTableData.Count; i++)
            {
                if(_branchTableData[i].Param == 0)
                {
                    _branchTableData.RemoveAt(i);
                    count--;
                    i = _branchTableData.Count;
                }    
            }
        }

        _slotCnt = count;

        // With a single outfit there is nothing to step to, so both arrows are hidden.
        if (_slotCnt == 1)
        {
            if (_leftArrow.activeSelf) _leftArrow.SetActive(false);
            if (_rightArrow.activeSelf) _rightArrow.SetActive(false);
        }

        // The shop menu opened here is closed by ShopMenuClsoe in BtnEffect once a branch is
        // chosen.
        var menu = GameObject.Find("Panel_Menu");
        if (menu != null) 
        {
            _gamemenu = menu.GetComponent<GameMenu>();
            _gamemenu.ShopMenuOpen();
        }

        var shop = GameObject.Find("Panel_Shop_15");
        if (shop != null) 
        {
            _shopRootNode = shop;
        }

        // Both coroutines start in the same frame; LoadSpine reads _branchTableData[0], so it
        // relies on Show having kept at least one outfit row.
        StartCoroutine(LoadSpine(characterIdx));

        StartCoroutine(SlotEffect());
    }

    /// <summary>
    /// Linear membership test over the character's equipped item ids.
    /// </summary>
    private bool equipItem(List<int> items, int itemIdx)
    {
        for (int i = 0; i < items.Count; i++)
        {
            if(items[i] == itemIdx)
            {
                return true;
            }
        }

        return false;
    }

    IEnumerator SlotEffect()
    {
        // Slot 0 gets callback index 0 and the first outfit; SelectIndexEffect later rewrites its
        // text and price as _selectIndex changes.
        if(_branchTableData.Count > 0)
        {
            _slotList[0].SetActive(true);
            var obj = NGUITools.AddChild(_slotList[0], _slotPrefab);
            var slotObj = obj.GetComponent<Branch101Slot>();
            _slot.Add(slotObj);

            slotObj.DataSet(OnSelectBtn, 0, _branchTableData[0].Text, _branchTableData[0].Price);
        }

        // The short waits stagger the appearance of the two slots before the grid lays them out.
        yield return new WaitForSeconds(0.2f);

        if (_exitData != null)
        {
            _slotList[1].SetActive(true);
            var obj = NGUITools.AddChild(_slotList[1], _slotPrefab);
            var slotObj = obj.GetComponent<Branch101Slot>();
            _slot.Add(slotObj);

            slotObj.DataSet(OnSelectBtn, 1, _exitData.Text, _exitData.Price);
        }

        yield return new WaitForSeconds(0.1f);

        // Repositioning after both children exist lets the grid place every slot.
        _grid.Reposition();

        yield return new WaitForSeconds(0.1f);
    }

    /// <summary>
    /// Loads the character once and clones it for the second carousel copy. Only after the load
    /// callback has run does it dress both copies, start the first slide-in and open input.
    /// </summary>
    IEnumerator LoadSpine(int idx)
    {
        GameObject spineChar  = null;
        GameObject backSpineChar = null;
        
        yield return StartCoroutine(Singleton<NovelLoader>.Instance.LoadCharacterAnim(idx, (GameObject obj) => 
        {
            spineChar = obj;
            
            // The clone lets the next outfit be dressed off screen while the current one stays
            // visible.
            backSpineChar = Instantiate(obj);
            
            spineChar.layer = 5;
            backSpineChar.layer = 5;
            
            spineChar.transform.SetParent(_characterSeat.transform);
            backSpineChar.transform.SetParent(_characterSeat.transform);
            
            CharacterReset(spineChar);
            CharacterReset(backSpineChar);
            
            // Both copies start off screen at x 2200; the clone gets z 10, against 9 for the
            // original from CharacterReset.
            backSpineChar.transform.localPosition = new Vector3(2200, -2600, 10);
        }));

        yield return new WaitForEndOfFrame();

        // If the loader never passed an object, spineChar stays null and nothing below runs,
        // leaving _active false.
        if(spineChar != null)
        {
            _selectIndex     = 0;
            _frontSpineAni   = spineChar.GetComponent<SkeletonAnimation>();
            _backSpineAni    = backSpineChar.GetComponent<SkeletonAnimation>();

            var userNovel  = Singleton<UserManager>.Instance.GetNovel(Singleton<NovelLoader>.Instance.GetNovelIndex(), false);
            // Both copies are dressed in the first outfit, index 0.
            DramaSpine.ShopDress(userNovel, idx, _branchTableData[_selectIndex].Param, _frontSpineAni, _characterManager.GetCharacterAcc());
            DramaSpine.ShopDress(userNovel, idx, _branchTableData[_selectIndex].Param, _backSpineAni,  _characterManager.GetCharacterAcc());

            DramaSpine.DefaultAction(_frontSpineAni);
            DramaSpine.DefaultAction(_backSpineAni);
            
            DramaSpine.ChangeShader(_frontSpineAni, false);
            DramaSpine.ChangeShader(_backSpineAni,  false);
            
            spineChar.GetComponent<MeshRenderer>().sortingLayerName  = "Branch Spine";
            backSpineChar.GetComponent<MeshRenderer>().sortingLayerName = "Branch Spine";
            
            // Only the front copy slides to x 0 over one second. MoveDone clears _move when it
            // lands, while _active is set right away.
            spineChar.gameObject.transform.DOLocalMoveX(0, 1).SetEase (Ease.OutCubic).OnComplete(MoveDone);
            
            _move   = true;
            _active = true;
            
            // Swipes are registered only once a character exists.
            AddGesture();
            
            SelectIndexEffect();
        }
    }

    //캐릭터 셋 위치/사이즈 초기화
    private void CharacterReset(GameObject character)
    {
        // Off-screen start on the right; the uniform scale is twice _frontCharScale.x, so 85 gives
        // 170.
        character.transform.localPosition = new Vector3(2200, -2600, 9);
        character.transform.localScale = new Vector3(_frontCharScale.x * 2f, _frontCharScale.x * 2f, _frontCharScale.x * 2f);
    }

    /// <summary>
    /// Shows the previous outfit. The visible copy slides right to x 2200, while the hidden copy,
    /// dressed in the new outfit, jumps to x -2200 and slides in to 0.
    /// </summary>
    public void LeftBtn()
    {
        // Any child under the shop root means a shop panel is open, so navigation is ignored.
        if (_shopRootNode != null)
        {
            if (_shopRootNode.transform.childCount > 0)
            {
                return;
            }
        }

        // Ignored until LoadSpine has run, and while a slide is still moving.
        if (_active && !_move)
        {
            // At index 0 the index is left unchanged and a popup says this is the first item;
            // _move stays false, so input continues.
            if (_selectIndex > 0)
            {
                _selectIndex--;
            }
            else
            {
                GameObject popupNode = GameObject.Find("Panel_Popup_50");
                PopupManager.Instance.ShowSimplePopup(popupNode, LocaleTable.GetString("game_first_item"), null, false);
                return;
            }

            // Set before the tweens start, so taps and swipes during the one-second slide are
            // dropped.
            _move = true;

            if (_frontFlag)
            {
                _frontSpineAni.gameObject.transform.DOLocalMoveX(2200, 1).SetEase(Ease.OutCubic);

                var userNovel = Singleton<UserManager>.Instance.GetNovel(Singleton<NovelLoader>.Instance.GetNovelIndex(), false);

                // The hidden copy is dressed before it moves into view, so the outfit change is
                // never seen on screen.
                DramaSpine.ShopDress(userNovel, _characterIdx, _branchTableData[_selectIndex].Param, _backSpineAni, _characterManager.GetCharacterAcc());

                SelectIndexEffect();

                _backSpineAni.gameObject.transform.localPosition = new Vector3(-2200, -2600, 8);

                // Only the incoming tween calls MoveDone; both tweens last one second.
                _backSpineAni.gameObject.transform.DOLocalMoveX(0, 1).SetEase(Ease.OutCubic).OnComplete(()=>MoveDone());
                
                _frontFlag = false;
            }
            else
            {
                _backSpineAni.gameObject.transform.DOLocalMoveX(2200, 1).SetEase(Ease.OutCubic);

                var userNovel = Singleton<UserManager>.Instance.GetNovel(Singleton<NovelLoader>.Instance.GetNovelIndex(), false);

                DramaSpine.ShopDress(userNovel, _characterIdx, _branchTableData[_selectIndex].Param, _frontSpineAni, _characterManager.GetCharacterAcc());


                SelectIndexEffect();

                _frontSpineAni.gameObject.transform.localPosition = new Vector3(-2200, -2600, 7);
                _frontSpineAni.gameObject.transform.DOLocalMoveX(0, 1).SetEase(Ease.OutCubic).OnComplete (()=>MoveDone());
                
                _frontFlag = true;
            }
        }
    }

    /// <summary>
    /// Mirror of LeftBtn that steps to the next outfit: the visible copy leaves to x -2200 and the
    /// hidden one enters from x 2200.
    /// </summary>
    public void RightBtn()
    {
        if (_shopRootNode != null)
        {
            if (_shopRootNode.transform.childCount > 0)
            {
                return;
            }
        }

        if (_active && !_move)
        {
            // The upper bound is _slotCnt - 1; with _slotCnt 3 and _selectIndex 2, the last-item
            // popup shows instead.
            if (_selectIndex < _slotCnt - 1)
            {
                _selectIndex++;
            }
            else
            {
                GameObject popupNode = GameObject.Find("Panel_Popup_50");
                PopupManager.Instance.ShowSimplePopup(popupNode, LocaleTable.GetString("game_last_item"), null, false);
                return;
            }

            _move = true;

            if (_frontFlag)
            {
                _frontSpineAni.gameObject.transform.DOLocalMoveX(-2200, 1).SetEase(Ease.OutCubic);

                var userNovel = Singleton<UserManager>.Instance.GetNovel(Singleton<NovelLoader>.Instance.GetNovelIndex(), false);

                DramaSpine.ShopDress(userNovel, _characterIdx, _branchTableData[_selectIndex].Param, _backSpineAni, _characterManager.GetCharacterAcc());

                SelectIndexEffect();

                _backSpineAni.gameObject.transform.localPosition = new Vector3(2200, -2600, 8);
                _backSpineAni.gameObject.transform.DOLocalMoveX(0, 1).SetEase(Ease.OutCubic).OnComplete(() => MoveDone());
                
                _frontFlag = false;
            }
            else
            {
                _backSpineAni.gameObject.transform.DOLocalMoveX(-2200, 1).SetEase(Ease.OutCubic);

                var userNovel = Singleton<UserManager>.Instance.GetNovel(Singleton<NovelLoader>.Instance.GetNovelIndex(), false);

                DramaSpine.ShopDress(userNovel, _characterIdx, _branchTableData[_selectIndex].Param, _frontSpineAni, _characterManager.GetCharacterAcc());

                SelectIndexEffect();

                _frontSpineAni.gameObject.transform.localPosition = new Vector3(2200, -2600, 7);
                _frontSpineAni.gameObject.transform.DOLocalMoveX(0, 1).SetEase(Ease.OutCubic).OnComplete(() => MoveDone());
                
                _frontFlag = true;
            }
        }
    }

    /// <summary>
    /// Reopens navigation; it is called only from the OnComplete of an incoming slide tween.
    /// </summary>
    void MoveDone()
    {
        _move = false;
    }

    /// <summary>
    /// Only slot 0 is rewritten; the exit slot keeps the text and price set in SlotEffect.
    /// </summary>
    void SelectIndexEffect()
    {
        _slot[0].DataShift(_branchTableData[_selectIndex].Text, _branchTableData[_selectIndex].Price);
    }

    /// <summary>
    /// Callback given to each slot through DataSet; index is 0 for the item slot and 1 for exit.
    /// </summary>
    public void OnSelectBtn( int index )
    {
        if (_active)
        {
            // Clearing _active blocks further slot presses, arrows and swipes until SlotIdleEffect
            // runs or the object is destroyed.
            _active = false;

            _selectBtnIndex = index;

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

    /// <summary>
    /// Checks the price against diamonds, sends the branch to the server and waits for its answer.
    /// It then either closes the shop or shows an error and lets OnPopupOk decide whether to retry.
    /// </summary>
    IEnumerator BtnEffect()
    {
        // The exit slot uses _exitData's price, and any other slot uses the price of the outfit
        // currently shown.
        int price = _selectBtnIndex == 1 ? _exitData.Price : _branchTableData[_selectIndex].Price;
        if (price > Singleton<UserManager>.Instance.User.Diamond)
        {
            if (_gamemenu != null)
            {
                // Shortfall passed to the recommend panel; a price of 30 with 12 diamonds gives
                // 18.
                int lackDiamond = price - Singleton<UserManager>.Instance.User.Diamond;
                _gamemenu.RecommendShow(price, lackDiamond);

                // Called right away here, so the slots become usable again while the recommend
                // panel is shown.
                OnPopupOk();
            }
            else
            {
                GameObject popupNode = GameObject.Find("Panel_Popup_50");
                PopupManager.Instance.ShowNoticePopup(popupNode, "다이아가 부족합니다. test.", OnPopupOk);
            }
        }
        else
        {
            // Diamond balance before the request, compared after success to find what was spent.
            int poketDiamond = Singleton<UserManager>.Instance.User.Diamond;

            if(_selectBtnIndex == 1)
            {
                // CallSelectBranch is started without awaiting it. It clears _apiCallResponse
                // before its first await, so the poll below cannot see a true left over from an
                // earlier call.
                CallSelectBranch(_exitData);
            }
            else
            {
                CallSelectBranch(_branchTableData[_selectIndex]);
            }

            // At least one second passes before polling, then the flag is checked once per frame.
            yield return new WaitForSeconds(1.0f);

            while (!_apiCallResponse)
                yield return new WaitForEndOfFrame();
            
            if (ErrorCodeHelper.IsSuccess(_apiCallResult))
            {
                // A change in balance marks a paid choice; 50 before and 20 after reports 30
                // diamonds for type 103.
                if(poketDiamond != Singleton<UserManager>.Instance.User.Diamond)
                {
                    int useDiamond = poketDiamond - Singleton<UserManager>.Instance.User.Diamond;

                    var userNovel = Singleton<UserManager>.Instance.GetNovel(Singleton<NovelLoader>.Instance.GetNovelIndex(), false);
                    Singleton<BranchManager>.Instance.SendSelectPaidBranchEvent(userNovel, 103, useDiamond);
                }

                // All slots switch to their closed look before the out animation.
                for (int i = 0; i < _slot.Count; i++)
                {
                    _slot[i].SetCloseBtn();
                }

                yield return new WaitForSeconds(0.5f);

                if (_selectBtnIndex == 1)
                {
                    _animator.Play("UI_103_Branch_Costume_out");

                    yield return new WaitForSeconds(0.3f);

                    OnSelectBranch?.Invoke(_exitData);

                    if (_gamemenu != null) _gamemenu.ShopMenuClsoe();

                    // The swipe handler captures this object, so it is unregistered before
                    // Destroy.
                    RemoveGesture();

                    Destroy(gameObject);
                }
                else
                {
                    // Only a non-default outfit triggers UpdateCharacterDress. Both paths then
                    // play the out animation, call back, close the shop menu, unregister the swipe
                    // and destroy this object.
                    if(_branchTableData[_selectIndex].Param != 0)
                    {
                        _characterManager.UpdateCharacterDress(_characterIdx);

                        _animator.Play("UI_103_Branch_Costume_out");

                        yield return new WaitForSeconds(0.3f);

                        OnSelectBranch?.Invoke(_branchTableData[_selectIndex]);

                        if (_gamemenu != null) _gamemenu.ShopMenuClsoe();

                        RemoveGesture();

                        Destroy(gameObject);
                    }
                    else
                    {
                        _animator.Play("UI_103_Branch_Costume_out");

                        yield return new WaitForSeconds(0.3f);

                        OnSelectBranch?.Invoke(_branchTableData[_selectIndex]);

                        if (_gamemenu != null) _gamemenu.ShopMenuClsoe();

                        RemoveGesture();

                        Destroy(gameObject);
                    }
                }
            }
            else
            {
                // Without the API server the failure is only logged.
                if (!TestVars.useApiServer)
                {
                    Debug.Log("api 버전으로 테스트 해야합니다.");
                }
                else
                {
                    // Maintenance goes to the common error handler. Other failures count toward
                    // the retry limit and show a network error whose OK button runs OnPopupOk.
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
    }

    /// <summary>
    /// Stores the server's result for BtnEffect; the request carries the novel index, the row's
    /// NovelGroup and Index, and the character index.
    /// </summary>
    public async UniTask CallSelectBranch(BranchTableData branch)
    {
        _apiCallResponse = false;
        _apiCallResult = await Singleton<UserManager>.Instance.SelectBranch(Singleton<NovelLoader>.Instance.GetNovelIndex(),
            branch.NovelGroup, branch.Index, _characterIdx);
        _apiCallResponse = true;
    }

    /// <summary>
    /// Shared OK handler: while fewer than 3 failures are counted, the slots are reset. After the
    /// third failed call (_apiTryCount 3), the gesture is removed, game sound is unloaded and the
    /// title scene is loaded.
    /// </summary>
    public void OnPopupOk()
    {
        if (_apiTryCount < 3)
        {
            StartCoroutine(SlotIdleEffect());
        }
        else
        {
            RemoveGesture();

            SoundManager.Instance.UnloadGameSound();
            SceneChanger.GoToTitle();
        }
    }

    /// <summary>
    /// Resets every slot to idle, waits two frames, then restarts the slots one by one 0.2 seconds
    /// apart; input reopens only after the last slot.
    /// </summary>
    IEnumerator SlotIdleEffect()
    {
        for (int i = 0; i < _slot.Count; i++)
        {
            _slot[i].SetIdleBtn();
        }

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        for (int i = 0; i < _slot.Count; i++)
        {
            _slot[i].RestartBtn();

            yield return new WaitForSeconds(0.2f);
        }

        _active = true;
    }

    /// <summary>
    /// Single recognizer for this object; AddGesture creates it once and RemoveGesture unregisters
    /// it from TouchKit.
    /// </summary>
    TKSwipeRecognizer swipeRecognizer;
    
    void AddGesture()
    {
        if (swipeRecognizer == null)
        {
            swipeRecognizer                           =  new TKSwipeRecognizer(1, 10);
            swipeRecognizer.gestureRecognizedEvent    += ( r ) =>
            {
                // Swipes obey the same _active gate, and LeftBtn and RightBtn add their own _move
                // and shop checks.
                if (_active)
                {
                    // A left swipe advances to the next outfit and a right swipe goes back,
                    // matching the direction the characters slide.
                    if (r.completedSwipeDirection == TKSwipeDirection.Left)
                    {
                        // 오른쪽으로
                        RightBtn();
                    }
                    else if (r.completedSwipeDirection == TKSwipeDirection.Right)
                    {
                        // 왼쪽으로
                        LeftBtn();
                    }
                }
            };
            TouchKit.addGestureRecognizer(swipeRecognizer);
        }
    }

    void RemoveGesture()
    {
        // The null check makes repeated calls do nothing after the first.
        if (swipeRecognizer != null)
        {
            TouchKit.removeGestureRecognizer(swipeRecognizer);
            swipeRecognizer = null;
        }
    }
}
