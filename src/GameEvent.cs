using System;
using System.Collections;
using UniRx.Async;
using UnityEngine;

/// <summary>
/// Plays one still-image event: the EVENT row (type 902) names the illustration, and the rows of
/// its group play over it through the DialogManager; a choice row of the group opens the choice
/// under the branch root. The first row outside the group closes the event and is handed back
/// through OnTurnEnd.
/// </summary>
public class GameEvent : MonoBehaviour
{
    private DialogManager _dialogManager;
    private GameObject _branchRoot;

    private int _index;
    private int _group;

    [SerializeField] Animator _animator;
    [SerializeField] GameObject _illustRoot;
    [SerializeField] GameObject _branchPrefab;

    bool _play = false;

    public event Action<int> ReadLineUpdate;
    public event Action<int> OnTurnEnd;
    public event Action<int, int> OnEpisodeEnd;

    /// <summary>
    /// A positive jumpIndex resumes inside the group: the rows before it are passed, choices by the
    /// user's saved choice.
    /// </summary>
    public void Show(DialogManager dialogManager, GameObject branchRoot, int index, int jumpIndex, Action<int> readLineUpdate, Action<int> onTurnEnd, Action<int, int> onEpisodeEnd)
    {
        _dialogManager = dialogManager;
        _branchRoot = branchRoot;
        _index = index;
        ReadLineUpdate = readLineUpdate;
        OnTurnEnd = onTurnEnd;
        OnEpisodeEnd = onEpisodeEnd;

        var novelData = Singleton<NovelTable>.Instance.Get(_index);
        _group = novelData.Group;
        NextIndex(novelData.GotoIndex);

        var user = Singleton<UserManager>.Instance.GetNovel(Singleton<NovelLoader>.Instance.GetNovelIndex());
        while (jumpIndex > 0 && _index < jumpIndex)
        {
            var data = Singleton<NovelTable>.Instance.Get(_index);
            if (data == null || data.Group != _group) break;
            int groupIndex;
            if (data.Type > 100 && data.Type < 900 && int.TryParse(data.Param1, out groupIndex))
            {
                var branchData = Singleton<BranchTable>.Instance.Get(user.GetSelectedBranch(groupIndex));
                if (branchData == null) break;
                NextIndex(branchData.GotoIndex);
            }
            else
            {
                NextIndex(data.GotoIndex);
            }
        }

        LoadIllust(novelData.Asset);
    }

    async UniTask LoadIllust(string asset)
    {
        var prefab = await Singleton<NovelLoader>.Instance.LoadEventObject(asset);
        if (prefab != null)
        {
            var illust = Instantiate(prefab);
            illust.transform.SetParent(_illustRoot.transform);
            illust.transform.localPosition = Vector3.zero;
            illust.transform.localScale = Vector3.one;
        }
        else
        {
            Debug.LogError("GameEvent LoadIllust() / asset = " + asset);
        }
        StartCoroutine(ShowEffect());
    }

    IEnumerator ShowEffect()
    {
        _animator.Play("UI_GameEvent_in");
        yield return new WaitForSeconds(_animator.GetCurrentAnimatorStateInfo(0).length);
        _play = true;
        NextContent();
    }

    public void NextTouch()
    {
        if (_play)
        {
            NextContent();
        }
    }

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
            case 2:
                if (_dialogManager.AddDialog(novelData))
                    NextIndex(novelData.GotoIndex);
                break;
            case 3:
                _dialogManager.AddFeedback(novelData);
                NextIndex(novelData.GotoIndex);
                break;
            case 101:
                int branchIndex;
                if (_branchRoot.transform.childCount == 0 && int.TryParse(novelData.Param1, out branchIndex))
                {
                    _play = false;
                    _dialogManager.CloseDialog();
                    NGUITools.AddChild(_branchRoot, _branchPrefab).GetComponent<Branch101>().Show(branchIndex, SelectBranch);
                }
                break;
            case 1000:
                int moveEpisode, moveLine;
                _play = false;
                if (int.TryParse(novelData.Param1, out moveEpisode) && int.TryParse(novelData.Param2, out moveLine))
                    OnEpisodeEnd(moveEpisode, moveLine);
                else
                    OnEpisodeEnd(-1, 0);
                break;
            default:
                NextIndex(novelData.GotoIndex);
                NextContent();
                break;
        }
    }

    void NextIndex(int gotoIndex)
    {
        if (gotoIndex > 0)
            _index = gotoIndex;
        else
            _index += 1;

        ReadLineUpdate(_index);
    }

    public void SelectBranch(BranchTableData data)
    {
        NextIndex(data.GotoIndex);
        _play = true;
        NextContent();
    }

    IEnumerator CloseEffect()
    {
        _play = false;
        _dialogManager.CloseDialog();
        _animator.Play("UI_GameEvent_out");
        yield return new WaitForSeconds(_animator.GetCurrentAnimatorStateInfo(0).length);
        _dialogManager.EventEnd();
        OnTurnEnd(_index);
        Destroy(gameObject);
    }
}
