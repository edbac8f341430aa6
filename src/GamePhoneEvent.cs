/*
 * Plays a phone-call scene for one group of novel table rows. Show checks that the start row is a
 * group start followed by a type 104 branch row, then sets up the caller's name, profile and
 * branch choice, and may replay saved branch choices up to a jump index. After a branch is chosen,
 * CallEffect waits for the profile load and plays the calling animation, and NextContent then
 * steps through the group's rows, passing balloons and feedback to the DialogManager. _index is
 * the shared cursor, moved only through NextIndex, which reports each move to ReadLineUpdate.
 * Leaving the group or a failed setup runs CloseEffect, which reports the final index through
 * OnTurnEnd and destroys the object.
 */
using UnityEngine;
using UniRx.Async;
using System.Collections;
using System;

public class GamePhoneEvent : MonoBehaviour 
{
    private DialogManager _dialogManager;
    
    /// <summary>
    /// Current NovelTable row of the scene.
    /// </summary>
    private int _index;
    /// <summary>
    /// Row a resumed scene should reach before live play continues.
    /// </summary>
    private int _jumpIndex;
    /// <summary>
    /// Group number of the starting row; reaching a row of another group ends the scene.
    /// </summary>
    private int _group;
    private int _characterIdx;
    /// <summary>
    /// Caller's character type; values below 3 use the main animations and phone background, others
    /// the support animations.
    /// </summary>
    private int _type;

    [SerializeField] Animator _animator;
    [SerializeField] UILabel _nameLabel;
    [SerializeField] UILabel _subLabel;
    [SerializeField] GameObject _bgRoot;
    [SerializeField] UITexture _profileTexture;

    [Header("- Branch -")]
    [SerializeField] Branch104 _branch;

    /// <summary>
    /// Gates touches and Close. It is set once the calling animation ends or a branch leads out of
    /// the group, and cleared when the episode ends or the phone closes.
    /// </summary>
    bool _play = false;
    /// <summary>
    /// Set when profile loading finishes or is skipped; CallEffect waits on it.
    /// </summary>
    bool _phoneLoad = false;

    public event Action<int> ReadLineUpdate;
    public event Action<int> OnTurnEnd;
    public event Action<int, int> OnEpisodeEnd;

    

    /// <summary>
    /// Assigning the events here replaces any handlers added before.
    /// </summary>
    public void Show(DialogManager dialogManager, int index, int jumpIndex, Action<int> readLineUpdate, Action<int> onTurnEnd, Action<int, int> onEpisodeEnd)
    {
        _dialogManager = dialogManager;
        _index = index;
        _jumpIndex = jumpIndex;
        ReadLineUpdate = readLineUpdate;
        OnTurnEnd = onTurnEnd;
        OnEpisodeEnd = onEpisodeEnd;

        var novelData = Singleton<NovelTable>.Instance.Get(_index);

        if (novelData.Type == CONST.NOVEL_TYPE_GROUP_START)
        {
            _group = novelData.Group;

            // Moves from the group-start row to the row it points to, or to the next row when
            // GotoIndex is not positive; that row must be the branch.
            NextIndex(novelData.GotoIndex);

            var nextData = Singleton<NovelTable>.Instance.Get(_index);

            if (nextData.Type == 104)
            {
                int branchIndex;

                bool isSucces = int.TryParse(nextData.Param1, out branchIndex);

                if (isSucces)
                {
                    // The branch UI calls SelectBranch when the player picks an option.
                    _branch.Show(SelectBranch, branchIndex);
                }
                else
                {
                    // An unparsable branch skips the rest of the group and closes the phone.
                    Debug.LogError("Wrong 104 type. novelData.Param1 = " + nextData.Param1);
                    EndGroup();
                    StartCoroutine(CloseEffect());
                    return;
                }

                var user = Singleton<UserManager>.Instance.GetNovel(Singleton<NovelLoader>.Instance.GetNovelIndex());

                if (!string.IsNullOrEmpty(nextData.Text))
                {
                    var textStr = DramaUtil.CharacterNameConversion(user, nextData.Text);
                    _subLabel.text = textStr;
                }
                else
                {
                    _subLabel.text = "";
                }

                var characterData = Singleton<CharacterTable>.Instance.Get(nextData.CharacterIndex);



                if (characterData != null)
                {
                    _type = characterData.Type;
                    _characterIdx = nextData.CharacterIndex;

                    // Types up to 2 use the first name stored on the user's novel record; other
                    // types use the table's first name.
                    if (characterData.Type <= 2)
                        _nameLabel.text = user.GetCharacterFirstName(_characterIdx);
                    else
                        _nameLabel.text = characterData.FirstName;

                
                    // Not awaited. CallEffect waits on _phoneLoad, which this load sets, or at once
                    // without a profile.
                    if (!string.IsNullOrEmpty(characterData.Profile))
                        PhoneProfileLoad(characterData.Profile);
                    else
                        _phoneLoad = true;
                }
                else
                {
                    Debug.LogError("캐릭터 정보를 읽는데 실패했습니다. Branch의 CharacterIdx를 확인해 주세요.");
                    // Marked loaded so CallEffect does not wait forever.
                    _phoneLoad = true;
                }
                // A positive jump index means a resumed scene, and saved choices are replayed to
                // reach it.
                if (jumpIndex > 0) JumpIndex(_jumpIndex);
            }
            else
            {
                Debug.LogError("Phone이벤트의 다음라인은 반드시 104브런치로 시작하여야 합니다.");
                Debug.LogError("type != 104 / type = " + novelData.Type);
                EndGroup();
                StartCoroutine(CloseEffect());
            }
        }
        else
        {
            Debug.LogError("type != 902 / type = " + novelData.Type);

            EndGroup();
            StartCoroutine(CloseEffect());
        }
    }

    /// <summary>
    /// Walks rows from _index by GotoIndex or the next row. At each branch-type row (101 to 899)
    /// whose Param1 names a group with a saved choice, it follows that choice's GotoIndex. It stops
    /// at a branch with no saved choice or once the cursor reaches _jumpIndex. Example: a branch at
    /// 10 whose saved choice goes to 40, with _jumpIndex 35, gives 40; the loop ends, _index
    /// becomes 40 and the call starts there.
    /// </summary>
    void JumpIndex(int targetIndex)
    {
        if (targetIndex == 0) return;

        var novelIndex = _index;
        var user = Singleton<UserManager>.Instance.GetNovel(Singleton<NovelLoader>.Instance.GetNovelIndex());

        var isJump = false;

        while (true)
        {
            var data = Singleton<NovelTable>.Instance.Get(novelIndex);

            // Running off the table ends the scene.
            if (data == null)
            {
                EndGroup();
                StartCoroutine(CloseEffect());
                return;
            }

            if (data.Type > 100 && data.Type < 900)
            {
                int groupIndex;

                bool isSucces = int.TryParse(data.Param1, out groupIndex);

                if (isSucces)
                {
                    if (user.SelectedBranches.ContainsKey(groupIndex))
                    {
                        var branchData = Singleton<BranchTable>.Instance.Get(user.GetSelectedBranch(groupIndex));

                        novelIndex = branchData.GotoIndex;

                        isJump = true;
                    }
                    else
                    {
                        // No saved choice exists, so the player chooses live; with no earlier
                        // jump, _index stays unchanged.
                        break;
                    }
                }
                else
                    novelIndex = data.GotoIndex > 0 ? data.GotoIndex : novelIndex + 1;
            }
            else
            {
                if (data.GotoIndex > 0)
                    novelIndex = data.GotoIndex;
                else
                    novelIndex += 1;
            }


            if (novelIndex >= _jumpIndex) break;
        }

        // The branch UI is stopped and the call started only when at least one saved choice was
        // followed. Otherwise the branch shown by Show stays up.
        if (isJump)
        {
            _index = novelIndex;
            _branch.StopBranch();
            StartCoroutine(CallEffect());
        }


    }

    /// <summary>
    /// Loads the phonebg_ bundle for the index and places an instance under _bgRoot at its origin
    /// with unit scale, rotated -10 degrees about z.
    /// </summary>
    async UniTask PhoneBgLoad(int idx)
    {
        string assetBundleName = string.Format("phonebg_{0}", idx);
        var obj = await Singleton<NovelLoader>.Instance.LoadPhoneEventObject(assetBundleName);

        if (obj != null)
        {
            var phoneBg = Instantiate(obj);

            phoneBg.transform.SetParent(_bgRoot.transform);
            phoneBg.transform.localPosition = new Vector3(0, 0, 0);
            phoneBg.transform.localScale = new Vector3(1, 1, 1);
            phoneBg.transform.Rotate(0, 0, -10);
        }
        else
        {
            Debug.LogError("GameEvent PhoneBgLoad() / assetBundleName = " + assetBundleName);
        }
    }

    async UniTask PhoneProfileLoad(string asset)
    {
        var texture = await Singleton<NovelLoader>.Instance.LoadCharacterIconAsync(asset);

        _profileTexture.mainTexture = texture;

        // The background is awaited before the intro animation so it is in place when that
        // animation plays; _phoneLoad is set only after both.
        if (_type < 3)
        {
            await PhoneBgLoad(_characterIdx);
            _animator.Play("UI_Branch_phone_in_main");
        }
        else
        {
            _animator.Play("UI_Branch_phone_in_support");
        }



        _phoneLoad = true;
    }

    public void NextTouch()
    {
        // Touches are ignored until _play is set.
        if (_play)
        {
            NextContent();
        }
    }

    void NextContent()
    {
        // A touch while text is still typing only completes the text; the next touch advances.
        if (!_dialogManager.GetDialogFinish())
        {
            _dialogManager.SetTextFinish();
            return;
        }

        var novelData = Singleton<NovelTable>.Instance.Get(_index);

        if (novelData != null)
        {
            // The group has ended; Close only acts while _play is set.
            if(novelData.Group != _group)
            {
                Close();
                return;
            }

            switch (novelData.Type)
            {
                case CONST.NOVEL_TYPE_BALLOON: //대화
                    // The cursor advances only if AddDialog accepts the row, so a refused row is
                    // tried again on the next touch.
                    if (_dialogManager.AddDialog(novelData))
                    {
                        NextIndex(novelData.GotoIndex);
                    }
                    break;

                case 3: //엔딩에 쓰일 친밀도
                    _dialogManager.AddFeedback(novelData);
                    NextIndex(novelData.GotoIndex);
                    break;
                case CONST.NOVEL_TYPE_EPISODE_END:
                    int moveEpisode;

                    bool isSucces = int.TryParse(novelData.Param1, out moveEpisode);

                    int moveLine;
                    bool isSuccessMoveLine = int.TryParse(novelData.Param2, out moveLine);

                    // Both parameters must parse; otherwise -1 and 0 are reported instead.
                    if (isSucces & isSuccessMoveLine)
                    {
                        OnEpisodeEnd(moveEpisode, moveLine);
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
                // Other types do not advance the cursor, so the scene stays on that row.
                default:
                    break;
            }
        }
        else
        {
            Close();
        }
    }

    /// <summary>
    /// Zero or negative gotoIndex means the following row. ReadLineUpdate is called with no null
    /// check, so it needs a handler before any move.
    /// </summary>
    void NextIndex(int gotoIndex = 0)
    {
        if (gotoIndex > 0)
            _index = gotoIndex;
        else
            _index += 1;

        ReadLineUpdate(_index);
    }

    /// <summary>
    /// Moves to the given row and processes it at once, bypassing the touch gate.
    /// </summary>
    public void TurnEnd(int gotoIndex)
    {
        NextIndex(gotoIndex);
        NextContent();
    }

    /// <summary>
    /// A target inside the group starts the call effect, which shows that row after the animation.
    /// A target outside the group, or a missing row, sets _play and processes at once, so
    /// NextContent closes the phone.
    /// </summary>
    public void SelectBranch(BranchTableData data)
    {
        Debug.Log("선택한 분기문 = " + data.Text);
        Debug.Log(string.Format("브런치 선택에 따른 이동 Index {0}", data.GotoIndex));

        var nextData = Singleton<NovelTable>.Instance.Get(data.GotoIndex);



        if (nextData != null)
        {
            if (nextData.Group == _group)
            {
                NextIndex(data.GotoIndex);
                StartCoroutine(CallEffect());
            }
            else
            {
                _play = true;
                NextIndex(data.GotoIndex);
                NextContent();
            }
        }
        else//다음 라인이 없다면
        {
            _play = true;
            NextIndex(data.GotoIndex);
            NextContent();
        }
    }

    IEnumerator CallEffect()
    {
        // Waits until the profile load has finished or was skipped.
        while (!_phoneLoad)
        {
            yield return new WaitForEndOfFrame();
        }

        

        if (_type < 3)
        {
            _animator.Play("UI_Branch_phone_calling_main");
        }
        else
        {
            _animator.Play("UI_Branch_phone_calling_support");
        }

        // A frame lets the state info report the calling animation, not the previous one.
        yield return new WaitForEndOfFrame();
        var duration = _animator.GetCurrentAnimatorStateInfo(0).length;
        yield return new WaitForSeconds(duration);
        NextContent();
        _play = true;
    }

    /// <summary>
    /// Advances through every row of the current group, stopping at the first row of another group
    /// or a missing row. _index then points just past the group.
    /// </summary>
    private void EndGroup()
    {
        while (true)
        {
            NovelData novelData = Singleton<NovelTable>.Instance.Get(_index);

            if (novelData != null)
            {
                if (novelData.Group != _group) break;
                NextIndex(novelData.GotoIndex);
            }
            else
            {
                break;
            }
        }
    }

    void Close()
    {
        // CloseEffect clears _play, so this runs the close effect at most once.
        if (_play)
        {
            StartCoroutine(CloseEffect());
        }
    }

    IEnumerator CloseEffect()
    {
        // Cleared first so touches and Close calls are ignored during the out animation.
        _play = false;
        _dialogManager.CloseDialog();
        _animator.Play("UI_Branch_phone_out");

        yield return new WaitForEndOfFrame();
        var duration = _animator.GetCurrentAnimatorStateInfo(0).length;
        yield return new WaitForSeconds(duration);

        _dialogManager.EventEnd();

        // Reports the row after the scene so the caller can continue from there.
        if (OnTurnEnd != null) OnTurnEnd(_index);

        Destroy(gameObject);
    }
}
