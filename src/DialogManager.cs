/*
 * Shows one dialog box at a time for novel script lines. AddDialog maps the line's Group and
 * MsgBox to a box type and puts the box under a parent node chosen by that type and, for character
 * lines, by the character's seat. Replacing a box takes two steps: AddDialog closes the current
 * window and sets _addDialog, and OnClose later clears the old reference and builds the waiting
 * box from _lastData. _textFinish records whether the shown text has finished, and new lines are
 * refused until it is true. _closeDialog blocks new lines while a plain close is under way.
 */
using System;
using UnityEngine;

public class DialogManager : MonoBehaviour
{
    [SerializeField]
    private DialogCreator _dialogCreator;
    [SerializeField]
    private CharacterManager _characterManager;
    [SerializeField]
    private SafeAreaNode _safeAreaNode;
    [SerializeField]
    private GameObject _fullCenterNode;
    [SerializeField]
    private GameObject _fullLeftNode;
    [SerializeField]
    private GameObject _fullRightNode;
    [SerializeField]
    private GameObject _profileNode;
    [SerializeField]
    private GameObject _eventUpNode;
    [SerializeField]
    private GameObject _eventDownNode;
    [SerializeField]
    private GameObject _phoneUpNode;
    [SerializeField]
    private GameObject _phoneDownNode;
    [SerializeField]
    private GameObject _feedbackNode;
    [SerializeField]
    private GameObject _feedbackPrefab;
    /// <summary>
    /// MakeDialog indexes this array at 4 for TEXT monologues and at 1 to 9 from Param1, so all
    /// positions need at least ten entries.
    /// </summary>
    [SerializeField]
    private GameObject[] _MonologueNode;
    [SerializeField]
    private GameObject _coverNode;

    /// <summary>
    /// The window now shown, or null when none is shown; OnClose sets it back to null.
    /// </summary>
    private DialogWindow _lastDialog = null;

    /// <summary>
    /// The line being shown or waiting to be shown; MakeDialog and ReturnNextDialogType read it
    /// instead of taking a parameter.
    /// </summary>
    private NovelData _lastData = null;

    /// <summary>
    /// True from the moment AddDialog closes an open window until OnClose builds the replacement,
    /// which stops a second line from being queued in between.
    /// </summary>
    private bool _addDialog = false;

    /// <summary>
    /// Set by CloseDialog and cleared in OnClose; while it is true, AddDialog rejects every line.
    /// </summary>
    private bool _closeDialog = false;

    /// <summary>
    /// Starts true, so the first AddDialog is accepted without waiting for any text.
    /// </summary>
    private bool _textFinish = true;

  
    /// <summary>
    /// Adds a new feedback object under _feedbackNode on each call and does not touch any dialog
    /// state flag; an instance that has no Feedback component is created but shows nothing.
    /// </summary>
    public void AddFeedback(NovelData data)
    {
        GameObject go = NGUITools.AddChild(_feedbackNode, _feedbackPrefab);

        Feedback fb = go.GetComponent<Feedback>();

        if (fb)
        {
            fb.Show(data.Cmd, data.Text, _safeAreaNode);
        }
    }

    /// <summary>
    /// Returns false only while a window is shown and its text is still running; with no window it
    /// returns true.
    /// </summary>
    public bool GetDialogFinish()
    {
        if (_lastDialog != null)
        {
            if (!_textFinish)
            {
                return false;
            }
        }

        return true;
    }

    //텍스트 로딩 중에는 무조건 끊어주기
    public void SetTextFinish()
    {
        // When text is still running, the flag is set before TextFinish so that the state already
        // reads as finished while the window completes its text.
        if (_lastDialog != null)
        {
            if (_textFinish == false)
            {
                _textFinish = true;
                _lastDialog.TextFinish();
            }
        }

        // With no window open, only the flag is reset, so a later AddDialog is not blocked by a
        // flag left false.
        if (_lastDialog == null)
        {
            if (_textFinish == false)
            {
                _textFinish = true;
            }
        }
    }

    /// <summary>
    /// Returns true when the line is accepted. With no window open, the box is built at once and
    /// _addDialog is reset. With a window open, only Close is called and the flag stays true until
    /// OnClose builds the box. A false result, during a close, a pending replacement or unfinished
    /// text, means the line was dropped.
    /// </summary>
    public bool AddDialog(NovelData data)
    {
        if (_closeDialog == true)
            return false;

        if (_addDialog == false && _textFinish == true)
        {
            _lastData = data;

            _addDialog = true;

            if (_lastDialog != null)
            {
                _lastDialog.Close();
            }
            else
            {
                MakeDialog();
                _addDialog = false;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns true when a close is already under way or has just started, and false only when
    /// nothing is shown; repeated calls during a close do not call Close again.
    /// </summary>
    public bool CloseDialog()
    {
        if (_closeDialog == true)
            return true;

        if (_lastDialog != null)
        {
            _closeDialog = true;

            _lastDialog.Close();

            return true;
        }

        return false;
    }

    /// <summary>
    /// Builds the box for _lastData, so the caller must set that field first.
    /// </summary>
    private void MakeDialog()
    {
        DialogType type = ReturnNextDialogType(_lastData);

        GameObject go = null;

        int monologuePos = 0;

        switch (type)
        {
            case DialogType.Normal:
            case DialogType.NormalHeart:
            case DialogType.NormalSmall:
            case DialogType.NormalSmallHeart:

                // Character boxes need the speaker on screen; when GetIndex returns a negative
                // value, go stays null and no box is shown.
                int idx = _characterManager.GetIndex(_lastData.CharacterIndex);

                if (idx >= 0)
                {
                    _characterManager.CameraFocus(idx);

                    // RunCharacterAction runs only when Action is 10 or more; lower values only
                    // focus the camera.
                    if(_lastData.Action >= 10)
                    { 
                        _characterManager.RunCharacterAction(idx, _lastData.Action);
                    }

                    SeatPosition pos = _characterManager.GetSeatPosition(idx);

                    switch (pos)
                    {
                        case SeatPosition.Center:
                            go = _dialogCreator.CreateDialog(_fullCenterNode, type);
                            break;

                        case SeatPosition.Left:
                            go = _dialogCreator.CreateDialog(_fullLeftNode, type);
                            break;

                        case SeatPosition.Right:
                            go = _dialogCreator.CreateDialog(_fullRightNode, type);
                            break;

                        // An unknown seat value falls back to the center node.
                        default:
                            go = _dialogCreator.CreateDialog(_fullCenterNode, type);
                            break;
                    }
                }
                break;

            case DialogType.Profile:
            case DialogType.ProfileHeart:

                go = _dialogCreator.CreateDialog(_profileNode, type);
                break;

            case DialogType.Notice:
            case DialogType.Feedback:

                go = _dialogCreator.CreateDialog(_fullCenterNode, type);

                break;

            case DialogType.EventUp:

                go = _dialogCreator.CreateDialog(_eventUpNode, type);

                break;

            case DialogType.EventDown:
            case DialogType.EventDownHeart:

                go = _dialogCreator.CreateDialog(_eventDownNode, type);

                break;

            case DialogType.PhoneUp:

                go = _dialogCreator.CreateDialog(_phoneUpNode, type);
                break;

            case DialogType.PhoneDown:
            case DialogType.PhoneDownHeart:

                go = _dialogCreator.CreateDialog(_phoneDownNode, type);
                break;

            case DialogType.Monologue:

                int monIdx = _characterManager.GetIndex(_lastData.CharacterIndex);

                if (monIdx >= 0)
                {
                    _characterManager.CameraFocus(monIdx);

                    if(_lastData.Action >= 10)
                    {
                        _characterManager.RunCharacterAction(monIdx, _lastData.Action);
                    }
                } 

                // A TEXT command, matched in any letter case, always uses node 4 and passes the
                // command string, not the box type, to CreateDialog.
                if (_lastData.Cmd.ToUpper() == "TEXT")
                {
                    go = _dialogCreator.CreateDialog(_MonologueNode[4], _lastData.Cmd);
                }
                else
                {
                    int pos;

                    bool successValue;

                    successValue = int.TryParse(_lastData.Param1, out pos);

                    if (successValue)
                    {
                        // Param1 must parse to a number from 1 to 9: "3" uses _MonologueNode[3],
                        // while "0", "12" or text logs an error and leaves go null.
                        if (pos > 0 && pos < 10)
                        {
                            monologuePos = pos;
                            
                            go = _dialogCreator.CreateDialog(_MonologueNode[pos], _lastData.Cmd);
                        }
                        else
                        {
                            Debug.LogError("monologue의 Param1은 1~9 이여야 한다. + Param1 = " + _lastData.Param1.ToUpper());
                        }
                    }
                    else
                    {
                        Debug.LogError("monologue의 Param1은 1~9 이여야 한다. + Param1 = " + _lastData.Param1.ToUpper());
                    }
                }

                break;
            case DialogType.Cover:
                go = _dialogCreator.CreateDialog(_coverNode, type);
                break;
        }

        // A monologue whose Param1 picks no node has logged its error and shows no box.
        if (go == null)
            return;

        // The new box is tracked only when the created object has a DialogWindow; otherwise
        // _lastDialog and _textFinish stay as they were.
        DialogWindow dw = go.GetComponent<DialogWindow>();

        if (dw)
        {
            // monologuePos stays 0 unless Param1 picked a node, so position updates happen only
            // for numbered monologues.
            if (monologuePos > 0)
                dw.MonologuePosUpdate(monologuePos);

            dw.Show(this, type, _lastData, _characterManager);

            // From here the text counts as running until OnTextFinish or SetTextFinish marks it
            // finished.
            _textFinish = false;

            _lastDialog = dw;
        }

    }


    /// <summary>
    /// A Group of 0 or less uses the normal mapping, and any higher Group uses the event mapping.
    /// MsgBox is upper-cased first, so matching ignores letter case. The character lookup reads
    /// _lastData, which is the same object that MakeDialog passes in.
    /// </summary>
    private DialogType ReturnNextDialogType(NovelData data)
    {

        if (data.Group <= 0)
        {
            int idx = _characterManager.GetIndex(_lastData.CharacterIndex);

            int seatCount = _characterManager.GetSeatCount();

            SeatPosition pos = SeatPosition.None;

            if(idx >= 0)
                pos = _characterManager.GetSeatPosition(idx);

            switch (data.MsgBox.ToUpper())
            {
                case "NORMAL":

                    // Worked cases: a NORMAL line whose speaker sits at the center with a seat
                    // count of 1 gives Normal; the same speaker with a seat count of 2, or any
                    // other seat, gives NormalSmall; a speaker not found gives Profile. HEART
                    // follows the same pattern.
                    if (idx < 0)
                    {
                        return DialogType.Profile;
                    }
                    else
                    {
                        if(pos == SeatPosition.Center)
                        {
                            if (seatCount <= 1)
                            {
                                return DialogType.Normal;
                            }
                        }
                    }

                    return DialogType.NormalSmall;


                case "HEART":

                    if (idx < 0)
                    {
                        return DialogType.ProfileHeart;
                    }
                    else
                    {
                        if (pos == SeatPosition.Center)
                        {
                            if (seatCount <= 1)
                            {
                                return DialogType.NormalHeart;
                            }
                        }
                    }

                    return DialogType.NormalSmallHeart;

                case "NOTICE":

                    return DialogType.Notice;

                case "FEEDBACK":

                    return DialogType.Feedback;

                case "MONOLOGUE":

                    return DialogType.Monologue;
                case "COVER":

                    return DialogType.Cover;

                // An unknown MsgBox logs an error and falls back to Notice.
                default:

                    Debug.LogError("일반 ReturnNextDialogType() 없는 메세지 박스 타입 = " + data.MsgBox.ToUpper());

                    return DialogType.Notice;
            }
        }
        else
        {
            // An event MsgBox that matches no case leaves the switch and reaches the log after it,
            // which also returns Notice.
            switch (data.MsgBox.ToUpper())
            {
                case "NORMAL":
                case "EVENT_NORMAL":

                    return DialogType.EventUp;

                case "PROFILE":
                case "EVENT_PROFILE":

                    return DialogType.EventDown;

                case "EVENT_HEART":
                case "HEART":

                    return DialogType.EventDownHeart;

                case "PHONE_NORMAL":

                    return DialogType.PhoneUp;

                case "PHONE_PROFILE":

                    return DialogType.PhoneDown;

                case "PHONE_HEART":

                    return DialogType.PhoneDownHeart;

                case "NOTICE":

                    return DialogType.Notice;

                case "FEEDBACK":

                    return DialogType.Feedback;

                case "MONOLOGUE":

                    return DialogType.Monologue;
                case "COVER":

                    return DialogType.Cover;
            }
        }

        Debug.LogError("이벤트 ReturnNextDialogType() 없는 메세지 박스 타입 = " + data.MsgBox.ToUpper());

        return DialogType.Notice;
    }

    /// <summary>
    /// Setting the flag lets GetDialogFinish return true and lets the next AddDialog through.
    /// </summary>
    public void OnTextFinish()
    {
        _textFinish = true;
    }

    /// <summary>
    /// Clears the state of the closed window, then builds any box that AddDialog queued. After a
    /// plain CloseDialog, _addDialog is false, so nothing new appears.
    /// </summary>
    public void OnClose()
    {
        if (_lastDialog != null)
        {
            _closeDialog = false;

            _textFinish = true;

            _lastDialog = null;
        }
        
        if(_addDialog == true)
        {
            MakeDialog();

            _addDialog = false;
        }

    }

    /// <summary>
    /// Passes straight through to the character manager's ScreenCharacterMask.
    /// </summary>
    public void EventEnd()
    {
        _characterManager.ScreenCharacterMask();
    }


}
