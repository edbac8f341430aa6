/*
 * Plays a monologue sequence read row by row from NovelTable. Show checks that the starting row is
 * a monologue-begin row, sets the background from its Param1, then either waits out the opening
 * animation or first walks forward to a jump target. Once _play is set, each NextTouch or TurnEnd
 * passes the current row to the DialogManager through NextContent, and _index moves on by
 * GotoIndex or by one. Reaching a row of another group, or the end of the table, plays the out
 * animation, calls OnTurnEnd with the final index and destroys the object. Episode rows instead
 * hand control to OnEpisodeEnd and stop playback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameMonologueEvent : MonoBehaviour
{
    private DialogManager _dialogManager;
    [SerializeField] private UISprite _eventBg;

    /// <summary>
    /// Current NovelTable row. NextIndex moves it to GotoIndex when that is positive, otherwise to
    /// the next row.
    /// </summary>
    private int _index;
    private int _jumpIndex;
    /// <summary>
    /// Group of the begin row; the first row with a different group ends the monologue.
    /// </summary>
    private int _group;

    [SerializeField] private Animator _animator;
    /// <summary>
    /// Gates NextTouch and Close. It is true only from the end of StartEffect until a close or an
    /// episode row.
    /// </summary>
    private bool _play = false;

    public event Action<int> OnTurnEnd;
    public event Action<int, int> OnEpisodeEnd;
    /// <summary>
    /// Set when a COVER row is shown. NextTouch clears it, so a manual touch cancels the pending
    /// automatic advance.
    /// </summary>
    private bool _coverNext = false;

    [SerializeField] private GameObject _blackNode;
    [SerializeField] private GameObject _whiteNode;

    public void Show(DialogManager dialogManager, int index, int jumpIndex,
        Action<int> onTurnEnd, Action<int, int> onEpisodeEnd)
    {
        _dialogManager = dialogManager;
        _index = index;
        _jumpIndex = jumpIndex;
        // Plain assignment replaces any handlers already attached instead of adding to them.
        OnTurnEnd = onTurnEnd;
        OnEpisodeEnd = onEpisodeEnd;

        var data = Singleton<NovelTable>.Instance.Get(_index);
        if (data.Type == (int) ContentType.MonologueBegin)
        {
            _group = data.Group;
            // Param1 is matched case-insensitively, so "black" and "Black" behave alike. Any other
            // value hides both nodes and is tried as an HTML color such as "#FF0000"; if parsing
            // fails, the background keeps its current color.
            if (data.Param1.ToUpper().Equals("BLACK"))
            {
                if (_whiteNode.activeSelf)
                {
                    _whiteNode.SetActive(false);
                }

                if (!_blackNode.activeSelf)
                {
                    _blackNode.SetActive(true);
                }
            }
            else if (data.Param1.ToUpper().Equals("WHITE"))
            {
                if (_blackNode.activeSelf)
                {
                    _blackNode.SetActive(false);
                }

                if (!_whiteNode.activeSelf)
                {
                    _whiteNode.SetActive(true);
                }
            }
            else
            {
                if (_blackNode.activeSelf)
                {
                    _blackNode.SetActive(false);
                }

                if (_whiteNode.activeSelf)
                {
                    _whiteNode.SetActive(false);
                }

                Color color;
                if (ColorUtility.TryParseHtmlString(data.Param1, out color))
                {
                    _eventBg.color = color;
                }
            }

            // A jump index of 0 means playback starts at the row after the begin row.
            if (_jumpIndex == 0)
            {
                StartCoroutine(StartEffect());
            }
            else
            {
                JumpIndex(_jumpIndex);
            }
        }
        else
        {
            // Close only animates while _play is set, and _play is still false here, so this path
            // starts the close effect itself.
            Debug.LogError("type != 902 / type = " + data.Type);
            EndGroup();
            StartCoroutine(CloseEffect());
        }
    }


    private IEnumerator StartEffect()
    {
        // The wait lasts as long as the animator's current state, which is the opening animation.
        var duration = _animator.GetCurrentAnimatorStateInfo(0).length;
        yield return new WaitForSeconds(duration);

        _play = true;
        // Without a jump, _index still points at the begin row and must step past it. After a
        // jump, JumpIndex has already placed _index on the target.
        if (_jumpIndex == 0)
            NextIndex();
        NextContent();
    }

    /// <summary>
    /// Follows GotoIndex links, or steps by one, from _index until it reaches or passes the target.
    /// For example, from 100 with a target of 105 and no links, it visits 101 to 105 and stops at
    /// 105; a link from 100 to 120 stops at 120 at once. Group is not checked here, so NextContent
    /// closes if the landing row belongs to another group.
    /// </summary>
    private void JumpIndex(int targetIndex)
    {
        if (targetIndex == 0) return;
        var tIndex = _index;
        while (true)
        {
            var data = Singleton<NovelTable>.Instance.Get(tIndex);
            // Running off the table during a jump skips the rest of the group and closes, as in
            // Show.
            if (data == null)
            {
                EndGroup();
                StartCoroutine(CloseEffect());
                return;
            }

            if (data.GotoIndex > 0)
            {
                tIndex = data.GotoIndex;
            }
            else
            {
                tIndex++;
            }

            if (tIndex >= _jumpIndex)
                break;
        }

        _index = tIndex;
        StartCoroutine(StartEffect());
    }

    public void NextTouch()
    {
        _coverNext = false;
        if (_play)
        {
            NextContent();
        }
    }

    private void NextContent()
    {
        // A touch while text is still typing only completes the text; the next touch moves on to
        // the next row.
        if (_dialogManager.GetDialogFinish() == false)
        {
            _dialogManager.SetTextFinish();
        }
        else
        {
            var data = Singleton<NovelTable>.Instance.Get(_index);
            if (data != null)
            {
                if (data.Group != _group)
                {
                    Close();
                    return;
                }

                switch ((ContentType) data.Type)
                {
                    case ContentType.Normal:
                        // When AddDialog returns false, _index is not moved, so the same row is
                        // tried again on the next touch.
                        if (_dialogManager.AddDialog(data))
                        {
                            NextIndex(data.GotoIndex);

                            if (data.MsgBox.ToUpper().Equals("COVER"))
                            {
                                _coverNext = true;
                                StartCoroutine(CoverDialogDone());
                            }
                        }

                        break;
                    // Feedback moves the index, but the following row is shown only on the next
                    // touch or TurnEnd.
                    case ContentType.Feedback:
                        _dialogManager.AddFeedback(data);
                        NextIndex(data.GotoIndex);
                        break;
                    case ContentType.Episode:
                        int episodeIndex;
                        var episodeParsed = int.TryParse(data.Param1, out episodeIndex);

                        int stageIndex;
                        var stageParsed = int.TryParse(data.Param2, out stageIndex);

                        // Both parameters must parse as integers; otherwise the handler gets (-1,
                        // 0). In both cases playback stops here without closing or destroying the
                        // object.
                        if (episodeParsed && stageParsed)
                        {
                            OnEpisodeEnd(episodeIndex, stageIndex);
                            _play = false;
                        }
                        else
                        {
                            Debug.Log("이동할 에피소드가 입력되지 않아 다음 에피소드로 이동합니다.");
                            Debug.Log("Index = " + data.Index);
                            Debug.Log("Param1 = " + data.Param1);
                            Debug.Log("Param2 = " + data.Param2);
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
    }

    /// <summary>
    /// A positive gotoIndex jumps there; 0 or a negative value steps by one.
    /// </summary>
    private void NextIndex(int gotoIndex = 0)
    {
        if (gotoIndex > 0)
        {
            _index = gotoIndex;
        }
        else
        {
            _index++;
        }
    }

    /// <summary>
    /// Polls once per frame until the text has finished, then advances, unless a touch in the
    /// meantime cleared _coverNext.
    /// </summary>
    private IEnumerator CoverDialogDone()
    {
        while (_dialogManager.GetDialogFinish() == false)
            yield return new WaitForEndOfFrame();
        if (_coverNext)
            NextTouch();
    }

    /// <summary>
    /// Resumes from outside at the given row and shows it straight away.
    /// </summary>
    public void TurnEnd(int gotoIndex)
    {
        NextIndex(gotoIndex);
        NextContent();
    }

    /// <summary>
    /// Moves _index past every remaining row of the current group. It stops at the first row of
    /// another group or at the end of the table, so OnTurnEnd receives the index after the
    /// monologue.
    /// </summary>
    private void EndGroup()
    {
        while (true)
        {
            var data = Singleton<NovelTable>.Instance.Get(_index);
            if (data != null)
            {
                if (data.Group != _group)
                {
                    return;
                }

                NextIndex(data.GotoIndex);
            }
            else
            {
                return;
            }
        }
    }

    private void Close()
    {
        // Acting only while playing keeps repeated calls from starting a second close.
        if (_play)
        {
            StartCoroutine(CloseEffect());
        }
    }

    private IEnumerator CloseEffect()
    {
        _play = false;
        _dialogManager.CloseDialog();
        _animator.Play("UI_GameEvent_Monologue_out");
        // A frame lets the state info report the out animation, not the previous state.
        yield return new WaitForEndOfFrame();
        var duration = _animator.GetCurrentAnimatorStateInfo(0).length;
        yield return new WaitForSeconds(duration);
        // The dialog manager is told the event ended before OnTurnEnd runs and the object is
        // destroyed.
        _dialogManager.EventEnd();
        OnTurnEnd?.Invoke(_index);
        Destroy(this.gameObject);
    }
}
