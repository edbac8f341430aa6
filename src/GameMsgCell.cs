/*
 * Shows one chat message bubble. Show fills in the text, and for type 1 it also clears the icon
 * texture and loads a new one by asset name. TypingEffect shows a typing indicator for sec
 * seconds. It then either reveals the saved text or, when close was passed, keeps the indicator
 * and destroys the cell. The height change is passed to the callback in both cases. The box height
 * is the balloon height plus 50.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;

public class GameMsgCell : MonoBehaviour
{
    [SerializeField]
    private UITexture _imageTexture;

    [SerializeField]
    private UILabel _textLabel;

    [SerializeField]
    private UIWidget _boxWidget;

    [SerializeField]
    private UIWidget _balloonWidget;

    [Header("- Left -")]
    [SerializeField]
    private GameObject _typing;
    [SerializeField]
    private Animator _animator;

    [Header("- Right -")]
    [SerializeField]
    private UILabel _readLabel;


    public int _msgType = 0;

    /// <summary>
    /// Set by TypingEffect; it stops Show from overwriting the placeholder text of a type 1 message
    /// while typing is pending.
    /// </summary>
    private bool _typingFlag = false;
    private bool _closeFlag = false;

    private string _saveText;
    private int _newHeight;

    public event System.Action<int> OnTypingEnd; 

    public void TypingEffect(int sec, string text, bool close, System.Action<int> onTypingEnd)	{
        _typingFlag = true;

        // The callback is assigned with =, so each call replaces any earlier subscribers.
        OnTypingEnd = onTypingEnd;

        if (close)
            _closeFlag = true;

        _textLabel.text = "            ";
        _typing.SetActive(true);
        _saveText = text;

        StartCoroutine(TypingEffectRun(sec));
    }

    IEnumerator TypingEffectRun(int sec)
    {
        yield return new WaitForSeconds (sec);

        _newHeight   = _boxWidget.height;

        if (_closeFlag) {
            
        } else {
            _typing.SetActive(false);
            _textLabel.text = _saveText;        
        }

        // The balloon height is read only after two end-of-frame waits, so the new text has been
        // through at least one frame first.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        UpdateWidgetHeight();

        // Example: box height 120 before and 170 after gives the callback 50. In the close case it
        // gets -170 instead, and the cell is destroyed only when a callback exists.
        _newHeight  = _boxWidget.height - _newHeight;

        if (OnTypingEnd != null) {
            if (_closeFlag) {
                OnTypingEnd(_boxWidget.height * -1);
                Destroy(this.gameObject);
            } else {
                OnTypingEnd(_newHeight);
            }
        }
    }


    public void ReadEffect()
    {
        _readLabel.gameObject.SetActive(true);  
    }

    public void Show(int type, string asset, string text)
    {
        _msgType = type;

        switch (_msgType)
        {
            case 0:
                _textLabel.text = text;
                break;
            case 1: //right
                _imageTexture.mainTexture = null;

                if (string.IsNullOrEmpty(asset) == false)
                    LoadResource(asset);

                if (_typingFlag == false)
                    _textLabel.text = text;
                break;
            case 2:
                _textLabel.text = text;
                break;
        }
    }

    async UniTask LoadResource(string asset)
    {    
        var texture     = await Singleton<NovelLoader>.Instance.LoadCharacterIconAsync(asset);
        _imageTexture.mainTexture = texture;
    }



    #region API

    public void SetMaxWidth(int width)
    {       
        _textLabel.overflowWidth = width;
    }


    public void UpdateWidgetHeight()
    {
        if (_balloonWidget) {
            // Box height is the balloon height plus 50, e.g. a balloon of 80 gives 130.
            _boxWidget.height = _balloonWidget.height + 50;
        }
    }
    #endregion
}
