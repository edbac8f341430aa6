/*
 * Plays one group of NovelTable rows as a chat-style popup, then destroys itself. Show stores the
 * start row and three callbacks, checks that the row is a group start, and either plays from the
 * next row or replays saved history with JumpIndex. While playing, a short click calls
 * NextContent, which adds a message cell, opens the Branch106 choice panel, or reports the episode
 * end, depending on the row type. _index tracks the current row and NextIndex reports every move;
 * _addContent and _typing hold back further content while a cell is still being built or typed.
 * Leaving the group or running out of rows ends through Close, EndPopupEffect and OnTurnEnd.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class GameMsgEvent : MonoBehaviour
{
    [SerializeField] private Animator _animator = null;
    [SerializeField] private GameObject[] _msgPrefabList = null;
    [SerializeField] private UIPanel _uiPanel = null;
    [SerializeField] private UILabel _titleLabel = null;
    [SerializeField] private UIScrollView _scrollView = null;
    [SerializeField] private UIWidget _tableWidget = null;
    [SerializeField] private UITable _table = null;
    
    [Header("- Branch -")]
    [SerializeField] private GameObject _scrollRoot = null;
    [SerializeField] private GameObject _branchRoot = null;
    [SerializeField] private Branch106 _branch = null;
    public UIWidget _branchWidget = null;

    private int _index = 0;
    private int _jumpIndex = 0;
    /// <summary>
    /// This is the group of the starting row; NextContent closes the popup at the first row whose
    /// Group differs.
    /// </summary>
    private int _group = 0;
    
    private bool _play = false;
    private bool _typing = false;
    /// <summary>
    /// True while AddContent runs. A balloon row reached during that time is not added, and
    /// NextContent leaves _index where it is.
    /// </summary>
    private bool _addContent = false;
    /// <summary>
    /// This is the height of _tableWidget when its width last changed; ScrollViewUpdate scrolls
    /// only once the content grows past it.
    /// </summary>
    private int _startHeight = 0;
    private int _startBranchY = 0;

    private int _tableWidth = 0;
    /// <summary>
    /// This is the total height of the added cells, starting at 4, and each new cell is placed at
    /// minus this value. For example, the first cell goes to y -4, and if it is 80 high, the next
    /// one goes to y -84.
    /// </summary>
    private int _tableHeight = 4;
    
    /// <summary>
    /// These are the right-hand cells shown since the last left-hand message.
    /// </summary>
    private List<GameMsgCell> _rightMsg = new List<GameMsgCell>();
    
    private Vector2 _inputMouse;

    public event Action<int> ReadLineUpdate = null;
    public event Action<int> OnTurnEnd;
    public event Action<int, int> OnEpisodeEnd;

    private void Update()
    {
        UIWidget tableWidgetPtr = _table.GetComponent<UIWidget>();

        // Since _tableWidth starts at 0, this also runs on the first frame with a non-zero width.
        // It resets the clip region to the size of _tableWidget and records that height as the
        // scroll base.
        if (_tableWidth != tableWidgetPtr.width)
        {
            UIPanel scrollPanel = _scrollView.GetComponent<UIPanel>();
            scrollPanel.baseClipRegion = new Vector4(0.0f, 0.0f, _tableWidget.width, _tableWidget.height);
            _tableWidth = tableWidgetPtr.width;

            _startHeight = _tableWidget.height;
        }

        if (_play && !_typing)
        {
            if(Input.GetMouseButtonDown(0))
            {
                _inputMouse = Input.mousePosition;
            }

            if(Input.GetMouseButtonUp(0))
            {
                float distance = DistanceToPoint(_inputMouse, Input.mousePosition);

                // A release counts as a click only if the pointer moved less than 100 pixels since
                // the press, so a drag does not advance the story.
                if (distance < 100.0f)
                {
                    NextContent();
                }
            }
        }
    }

    public bool GetEventPlay()
    {
        return _play;
    }

    public float DistanceToPoint(Vector2 a, Vector2 b)
    {
        return (float)Math.Sqrt(Math.Pow((a.x - b.x), 2) + Math.Pow((a.y - b.y), 2));
    }

    public void Show(int index, int jumpIndex, Action<int> readLineUpdate, Action<int> onTurnEnd, Action<int, int> onEpisodeEnd, string title)
    {
        _index = index;
        _jumpIndex = jumpIndex;
        ReadLineUpdate = readLineUpdate;
        OnTurnEnd = onTurnEnd;
        OnEpisodeEnd = onEpisodeEnd;

        var userNovel = Singleton<UserManager>.Instance.GetNovel(Singleton<NovelLoader>.Instance.GetNovelIndex(), false);

        var newTitle = DramaUtil.CharacterNameConversion(userNovel, title);

        _titleLabel.text = newTitle;

        var novelData = Singleton<NovelTable>.Instance.Get(_index);

        // A start row of any other type has its group skipped by EndGroup, and the out animation
        // then runs directly, without the _play check in Close.
        if (novelData.Type == CONST.NOVEL_TYPE_GROUP_START)
        {
            _group = novelData.Group;

            // A jump index of 0 means a fresh start; any other value replays the rows up to it.
            if (_jumpIndex == 0)
            {

                StartCoroutine(MsgStart());
            }
            else
            {
                StartCoroutine(JumpIndex(_jumpIndex));
            }
        }
        else
        {
            Debug.LogError("type != 902 / type = " + novelData.Type);
            EndGroup();
            StartCoroutine(EndPopupEffect());
        }
    }

    /// <summary>
    /// Replays history up to targetIndex, following saved branch choices; stops at the first branch not
    /// yet chosen so play resumes there.
    /// </summary>
    IEnumerator JumpIndex(int targetIndex)
    {
        int loopIndex = _index;

        var userNovel = Singleton<UserManager>.Instance.GetNovel(Singleton<NovelLoader>.Instance.GetNovelIndex(), false);

        while(true)
        {
            var novelData = Singleton<NovelTable>.Instance.Get(loopIndex);

            if(novelData == null)
            {
                EndGroup();
                StartCoroutine(EndPopupEffect());
                yield break;
            }

            // Types strictly between 100 and 900 are read as branch points keyed by Param1. A
            // saved choice sends the replay to that branch's GotoIndex. If Param1 is not a number,
            // the replay follows GotoIndex or goes to the next row.
            if(novelData.Type > 100 && novelData.Type < 900)
            {
                int parsedValue;
                bool parsed = int.TryParse(novelData.Param1, out parsedValue);

                if (parsed)
                {
                    if (userNovel.SelectedBranches.ContainsKey(parsedValue))
                    {
                        var branchData = Singleton<BranchTable>.Instance.Get(userNovel.GetSelectedBranch(parsedValue));

                        loopIndex = branchData.GotoIndex;
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    loopIndex = novelData.GotoIndex > 0 ? novelData.GotoIndex : loopIndex + 1;
                }
            }
            else
            {
                if(novelData.Type == CONST.NOVEL_TYPE_BALLOON)
                {
                    if (!_addContent)
                    {
                        // StartCoroutine runs AddContent up to its first yield, which sets
                        // _addContent. The next balloon row therefore waits a frame and retries,
                        // so cells are added one at a time and in order.
                        StartCoroutine(AddContent(novelData));

                        if(novelData.GotoIndex > 0)
                        {
                            loopIndex = novelData.GotoIndex;
                        }
                        else
                        {
                            loopIndex += 1;
                        }
                    }
                    else
                    {
                        yield return new WaitForEndOfFrame();
                    }
                }
                else
                {
                    if (novelData.GotoIndex > 0)
                    {
                        loopIndex = novelData.GotoIndex;
                    }
                    else
                    {
                        loopIndex += 1;
                    }
                }
            }
            
            // Once the next row lies past _jumpIndex, that row becomes _index and is shown on the
            // next click.
            if(loopIndex > _jumpIndex) { break; }
        }

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        _index = loopIndex;

        _play = true;
    }

    IEnumerator MsgStart()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        // NextIndex steps past the group-start row so that NextContent shows the first real row.
        _play = true;
        NextIndex();
        NextContent();
    }

    private void NextContent()
    {
        var novelData = Singleton<NovelTable>.Instance.Get(_index);

        if (novelData != null)
        {
            if (novelData.Group != _group)
            {
                Close();
                return;
            }
            // Only these three types act here; for any other type the click does nothing and
            // _index stays put.
            switch (novelData.Type)
            {
                case CONST.NOVEL_TYPE_BALLOON: // 2
                    // While a cell is still being added, the click is ignored and the same row is
                    // tried again on the next click.
                    if (!_addContent)
                    {
                        StartCoroutine(AddContent(novelData));
                        NextIndex(novelData.GotoIndex);
                    }
                    break;
                case CONST.NOVEL_TYPE_BRANCH: // 106 
                    // The panel opens only if it is not already open, and SelectBranch resumes
                    // play once a choice is made.
                    if (!_branch.GetOpen())
                    {
                        int parsedValue;
                        bool parsed = int.TryParse(novelData.Param1, out parsedValue);

                        if (parsed)
                        {
                            _branch.Show(parsedValue, SelectBranch);
                            BranchOpen();
                        }
                        else
                        {
                            Debug.Log("Wrong 106 type. novelData.Param1 = " + novelData.Param1);
                        }
                    }
                    break;
                case CONST.NOVEL_TYPE_EPISODE_END: // 1000, 다음 에피소드의 정보셋을 가지고 게임 에피소드 씬으로 이동합니다.
                    int episode;
                    bool episodeParse = int.TryParse(novelData.Param1, out episode);

                    int turn;
                    bool turnParse = int.TryParse(novelData.Param2, out turn);

                    // If either the episode in Param1 or the turn in Param2 fails to parse,
                    // OnEpisodeEnd gets -1 and 0. In both cases _play is cleared so clicks stop,
                    // but the popup is not closed here.
                    if (episodeParse && turnParse)
                    {
                        OnEpisodeEnd(episode, turn);
                        _play = false;
                    }
                    else
                    {
                        Debug.Log("이동할 에피소드가 입력되지 않아 다음 에피소드로 이동합니다.");
                        Debug.Log("Index = " + novelData.Index);
                        Debug.Log("Param1 = " + novelData.Param1);
                        Debug.Log("Param2 = " + novelData.Param2);
                        OnEpisodeEnd(-1, 0);
                        _play = false;
                    }

                    break;
            }
        }
        else
        {
            Close();
        }
    }

    IEnumerator AddContent(NovelData data)
    {
        _addContent = true;

        GameObject dialogObj = null;
        UIWidget dialogWidget = null;
        GameMsgCell cell = null;

        // TIME, LEFT and RIGHT pick the first, second and third prefab. Any other value adds no
        // cell, but the waits, the scroll update and the flag reset below still run.
        switch (data.MsgBox.ToUpper())
        {
            case "TIME":
                dialogObj = NGUITools.AddChild(_table.gameObject, _msgPrefabList[0]);
                break;
            case "LEFT":
                dialogObj = NGUITools.AddChild(_table.gameObject, _msgPrefabList[1]);
                break;
            case "RIGHT":
                dialogObj = NGUITools.AddChild(_table.gameObject, _msgPrefabList[2]);
                break;
        }

        if (dialogObj != null)
        {
            // The cell starts centred horizontally at the current content bottom. It is then
            // anchored to the table's left and right edges so it stretches with the table.
            dialogObj.transform.localPosition = new Vector2(_tableWidth / 2, _tableHeight * (-1));

            dialogWidget = dialogObj.GetComponent<UIWidget>();
            if (dialogWidget != null)
            {
                dialogWidget.leftAnchor.target = _table.gameObject.transform;
                dialogWidget.leftAnchor.Set(0.0f, 0.0f);
                dialogWidget.rightAnchor.target = _table.gameObject.transform;
                dialogWidget.rightAnchor.Set(1.0f, 0.0f);
            }
        }

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        if(dialogObj != null)
        {
            cell = dialogObj.GetComponent<GameMsgCell>();
        }

        var userNovel = Singleton<UserManager>.Instance.GetNovel(Singleton<NovelLoader>.Instance.GetNovelIndex(), false);

        var chatString = DramaUtil.CharacterNameConversion(userNovel, data.Text);

        switch (data.MsgBox.ToUpper())
        {
            case "TIME":
                if (dialogObj != null)
                {
                    if (cell != null)
                    {
                        cell.Show(0, null, chatString);
                    }
                }
                break;
            case "LEFT":
                if (dialogObj != null)
                {
                    if (cell != null)
                    {
                        // A left message marks every pending right message as read and empties the
                        // list.
                        if (_rightMsg.Count > 0)
                        {
                            for (int i = 0; i < _rightMsg.Count; ++i)
                            {
                                _rightMsg[i].ReadEffect();
                            }

                            _rightMsg.Clear();
                        }

                        // The parsed Param1 and a close flag taken from Param2 start the typing
                        // effect, and _typing blocks clicks until TypingEnd. If Param1 does not
                        // parse, the text is shown without the effect.
                        if (data.Cmd.ToUpper() == "TYPING")
                        {
                            int parsedValue;
                            bool parsed = int.TryParse(data.Param1, out parsedValue);

                            bool fClose = false;

                            if (data.Param2.ToUpper() == "CLOSE")
                            {
                                fClose = true;
                            }

                            if (parsed)
                            {
                                cell.TypingEffect(parsedValue, chatString, fClose, TypingEnd);
                                _typing = true;
                            }
                            else
                            {
                                Debug.Log("Wrong typing sec. novelData.Param1 = " + data.Param1);
                            }
                        }

                        // The row's Asset is used if set. Otherwise the character table's asset is
                        // used when CharacterIndex is positive, and if neither applies the name
                        // stays empty.
                        string fileName = "";
                        if (string.IsNullOrEmpty(data.Asset))
                        {
                            if (data.CharacterIndex > 0)
                            {
                                var characterData = Singleton<CharacterTable>.Instance.Get(data.CharacterIndex);
                                fileName = characterData.Asset;
                            }
                        }
                        else
                        {
                            fileName = data.Asset;
                        }

                        cell.Show(1, fileName, chatString);

						cell.SetMaxWidth(_tableWidth - 500);
                    }
                }
                break;
            case "RIGHT":
                if (dialogObj != null)
                {
                    if (cell != null)
                    {
                        _rightMsg.Add(cell);
                        cell.Show(2, null, chatString);
						cell.SetMaxWidth(_tableWidth - 500);
                    }
                }
                break;
        }

        yield return new WaitForEndOfFrame();

        yield return new WaitForEndOfFrame();

        // Non-TIME cells recompute their height. The widget height is then added to _tableHeight
        // so the next cell sits below this one.
        if (data.MsgBox.ToUpper() != "TIME")
        {
            if (cell != null) cell.UpdateWidgetHeight();
        }

        if (dialogObj != null)
        {
            if (dialogWidget != null) _tableHeight += dialogWidget.height;
        }

        ScrollViewUpdate();

        _addContent = false;
    }

    private void BranchOpen()
    {
        // Both roots slide up by 200 per slot less 124, so three slots move them 476. The branch
        // root's y is saved first so that BranchClose can restore it.
        int moveValue = _branch.GetSlotCount() * 200;
        moveValue -= 124;

        _startBranchY = (int)_branchRoot.transform.localPosition.y;

        _scrollRoot.transform.DOBlendableLocalMoveBy(new Vector2(0.0f, moveValue), 0.2f);
        _branchRoot.transform.DOBlendableLocalMoveBy(new Vector2(0.0f, moveValue), 0.2f);

        _branchWidget.height = 1000; // MAX
    }

    private void BranchClose()
    {
        // The scroll root returns to y 0 and the branch root to the y saved by BranchOpen.
        _scrollRoot.transform.DOLocalMoveY(0.0f, 0.2f);
        _branchRoot.transform.DOLocalMoveY(_startBranchY, 0.2f);
    }

    /// <summary>
    /// The cell calls this when typing finishes, passing the height it added.
    /// </summary>
    private void TypingEnd(int height)
    {
        Debug.Log("new height = " + height);

        _tableHeight += height;

        ScrollViewUpdate();

        _typing = false;
    }

    private void ScrollViewUpdate()
    {
        // Scrolling happens only once the content is taller than the start height. For example,
        // with a start height of 600 and content of 700, upValue is -100, so the clip offset
        // becomes -132 and the view moves up to y 100.
        int upValue = _startHeight - _tableHeight;

        if (upValue < 0)
        {
            _uiPanel.clipOffset = new Vector2(0.0f, upValue - 32);
            _scrollView.transform.localPosition = new Vector3(0.0f, upValue * (-1), 0.0f);
        }
    }

    private void NextIndex(int gotoIndex = 0)
    {
        // A positive gotoIndex jumps to that row, and anything else moves to the next one.
        // ReadLineUpdate is called every time, so Show must have set it first.
        if(gotoIndex > 0)
        {
            _index = gotoIndex;
        }
        else
        {
            _index++;
        }

        ReadLineUpdate(_index);
    }

    public void TurnEnd(int gotoIndex)
    {
        BranchClose();
        NextIndex(gotoIndex);
        NextContent();
    }
    
    /// <summary>
    /// Branch106 calls this with the chosen branch, whose GotoIndex row is then shown at once.
    /// </summary>
    public void SelectBranch(BranchTableData data)
    {
        BranchClose();

        Debug.Log("선택한 분기문 = " + data.Text);
        Debug.Log($"브런치 선택에 따른 이동 Index {data.GotoIndex}");

        NextIndex(data.GotoIndex);
        NextContent();
    }

    private void EndGroup()
    {
        // _index moves through the rows of _group, following GotoIndex jumps, until it reaches a
        // row of another group or no row at all.
        while (true)
        {
            var novelData = Singleton<NovelTable>.Instance.Get(_index);

            if (novelData != null)
            {
                if (novelData.Group != _group)
                {
                    break;
                }
                else
                {
                    NextIndex(novelData.GotoIndex);
                }
            }
            else
            {
                break;
            }
        }
    }

    private void Close()
    {
        // The _play check means the out animation starts only once.
        if(_play)
        {
            StartCoroutine(EndPopupEffect());
            _play = false;
        }
    }
    
    IEnumerator EndPopupEffect()
    {
        _animator.Play("UI_Event_massage_out");

        // One frame passes so the animator reports the newly played clip. Its normalizedTime is
        // then polled until it reaches 1.
        yield return new WaitForEndOfFrame(); 

        while(_animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f)
        {
            yield return new WaitForEndOfFrame();
        }

        if(OnTurnEnd != null)
        {
            // OnTurnEnd receives the row reached, and then the whole popup object is destroyed.
            OnTurnEnd(_index);
        }

        Destroy(gameObject);
    }
}
