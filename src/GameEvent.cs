using UnityEngine;
using UniRx.Async;
using System.Collections;
using System;

/// <summary>
/// Plays one still-image event block of novel lines. The block opens with a type 902 EVENT line
/// whose Asset names the illustration; the lines of its group play over it, and a choice line of
/// the group opens its branch under the viewer's branch root.
/// </summary>
public class GameEvent : MonoBehaviour
{
    private DialogManager _dialogManager;
    private GameObject _branchRoot;

    private int _index;
    private int _jumpIndex;
    private int _group;

    [SerializeField] Animator _animator;
    [SerializeField] GameObject _illustRoot;

    [Header("- Branch -")]
    [SerializeField] GameObject _branchPrefab;

    bool _play = false;

    public event Action<int> ReadLineUpdate;
    public event Action<int> OnTurnEnd;
    public event Action<int, int> OnEpisodeEnd;

    /// <summary>
    /// index points at the group's 902 EVENT line. A positive jumpIndex resumes inside the group,
    /// following the user's stored choices.
    /// </summary>
    public void Show(DialogManager dialogManager, GameObject branchRoot, int index, int jumpIndex, Action<int> readLineUpdate, Action<int> onTurnEnd, Action<int, int> onEpisodeEnd)
    {
        _dialogManager = dialogManager;
        _branchRoot = branchRoot;
        _index = index;
        _jumpIndex = jumpIndex;
        ReadLineUpdate = readLineUpdate;
        OnTurnEnd = onTurnEnd;
        OnEpisodeEnd = onEpisodeEnd;

        var novelData = Singleton<NovelTable>.Instance.Get(_index);
        _group = novelData.Group;

        if (_jumpIndex > 0) JumpIndex(_jumpIndex);

        IllustLoad(novelData.Asset);
    }

    /// <summary>
    /// Walks forward inside the group until _jumpIndex, taking the stored choice on branch lines
    /// (types 101 to 899); it stops at the first unanswered one.
    /// </summary>
    void JumpIndex(int targetIndex)
    {
        var novelIndex = _index;
        var user = Singleton<UserManager>.Instance.GetNovel(Singleton<NovelLoader>.Instance.GetNovelIndex());

        while (novelIndex < targetIndex)
        {
            var data = Singleton<NovelTable>.Instance.Get(novelIndex);

            if (data == null || data.Group != _group) break;

            int groupIndex;
            if (data.Type > 100 && data.Type < 900 && int.TryParse(data.Param1, out groupIndex))
            {
                var branchData = Singleton<BranchTable>.Instance.Get(user.GetSelectedBranch(groupIndex));
                if (branchData == null) break;

                novelIndex = branchData.GotoIndex;
            }
            else
            {
                novelIndex = data.GotoIndex > 0 ? data.GotoIndex : novelIndex + 1;
            }
        }

        _index = novelIndex;
    }

    async UniTask IllustLoad(string asset)
    {
        var obj = await Singleton<NovelLoader>.Instance.LoadEventObject(asset);

        if (obj != null)
        {
            var illust = Instantiate(obj);

            illust.transform.SetParent(_illustRoot.transform);
            illust.transform.localPosition = Vector3.zero;
            illust.transform.localScale = Vector3.one;
        }
        else
        {
            Debug.LogError("GameEvent IllustLoad() / asset = " + asset);
        }

        StartCoroutine(ShowEffect());
    }

    IEnumerator ShowEffect()
    {
        _animator.Play("UI_GameEvent_in");

        var duration = _animator.GetCurrentAnimatorStateInfo(0).length;
        yield return new WaitForSeconds(duration);

        _play = true;
        // A fresh start steps past the 902 line; after a jump _index already stands on its line.
        if (_jumpIndex == 0) NextIndex();
        NextContent();
    }

    public void NextTouch()
    {
        if (_play)
        {
            NextContent();
        }
    }

    /// <summary>
    /// While text is still typing, a tap only completes it. A line of another group, or the end of
    /// the table, closes the event.
    /// </summary>
    void NextContent()
    {
        if (!_dialogManager.GetDialogFinish())
        {
            _dialogManager.SetTextFinish();
            return;
        }

        var novelData = Singleton<NovelTable>.Instance.Get(_index);

        if (novelData == null || novelData.Group != _group)
        {
            StartCoroutine(CloseEffect());
            return;
        }

        switch (novelData.Type)
        {
            case CONST.NOVEL_TYPE_BALLOON:
                if (_dialogManager.AddDialog(novelData))
                {
                    NextIndex(novelData.GotoIndex);
                }
                break;

            case 3:
                _dialogManager.AddFeedback(novelData);
                NextIndex(novelData.GotoIndex);
                break;

            case CONST.NOVEL_TYPE_EPISODE_END:
                int moveEpisode;
                int moveLine;

                _play = false;
                if (int.TryParse(novelData.Param1, out moveEpisode) && int.TryParse(novelData.Param2, out moveLine))
                    OnEpisodeEnd(moveEpisode, moveLine);
                else
                    OnEpisodeEnd(-1, 0);
                break;

            default:
                if (novelData.Type > 100 && novelData.Type < 900)
                {
                    int branchIndex;

                    if (_branchRoot.transform.childCount == 0 && int.TryParse(novelData.Param1, out branchIndex))
                    {
                        // Taps wait for the choice, which comes back through SelectBranch.
                        _play = false;
                        _dialogManager.CloseDialog();
                        var branch = NGUITools.AddChild(_branchRoot, _branchPrefab).GetComponent<Branch101>();
                        branch.Show(branchIndex, SelectBranch);
                    }
                }
                else
                {
                    NextIndex(novelData.GotoIndex);
                    NextContent();
                }
                break;
        }
    }

    /// <summary>
    /// A GotoIndex of zero or less means the next line. Every move is reported through
    /// ReadLineUpdate.
    /// </summary>
    void NextIndex(int gotoIndex = 0)
    {
        if (gotoIndex > 0)
            _index = gotoIndex;
        else
            _index += 1;

        ReadLineUpdate(_index);
    }

    public void SelectBranch(BranchTableData data)
    {
        Debug.Log("선택한 분기문 = " + data.Text);

        _play = true;
        NextIndex(data.GotoIndex);
        NextContent();
    }

    IEnumerator CloseEffect()
    {
        _play = false;
        _dialogManager.CloseDialog();
        _animator.Play("UI_GameEvent_out");

        var duration = _animator.GetCurrentAnimatorStateInfo(0).length;
        yield return new WaitForSeconds(duration);

        _dialogManager.EventEnd();

        // Receives the index of the first line after the event.
        if (OnTurnEnd != null) OnTurnEnd(_index);

        Destroy(gameObject);
    }
}
