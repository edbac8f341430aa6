/*
 * A popup that lets the player rename a character. Show fills the labels and plays the in
 * animation, while Update slides the contents up and hides the send button whenever the on-screen
 * keyboard is visible. SendBtn starts a coroutine that fires the rename request and polls for its
 * reply. On success it invokes OnTurnEnd and hides; on failure it allows another send.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class GameNameInput : MonoBehaviour
{
    [SerializeField] private UILabel _titleLabel;
    [SerializeField] private UILabel _inputLabel;
    [SerializeField] private UIInput _uiInput;
    [SerializeField] private Animator _animator;
    [SerializeField] private GameObject _contents;
    [SerializeField] private GameObject _sendBtn;

    /// <summary>
    /// Blocks repeated sends while a request is pending; cleared in BtnEffect and restored only on
    /// failure.
    /// </summary>
    private bool _inputFlag = true;
    /// <summary>
    /// Polled by BtnEffect; set true once the awaited rename call returns.
    /// </summary>
    private bool _apiCallResponse = false;
    private ErrorCode _apiCallResult = ErrorCode.Fail;
    private bool _keyboardShow = false;
    int _characterIdx = 0;
    bool _bLastName = false;
    string _defaultName;

    public event System.Action OnTurnEnd;

    void Update()
    {
        if (TouchScreenKeyboard.visible)
        {
            if (!_keyboardShow)
            {
                _contents.transform.DOLocalMoveY(400, 0.5f);
                _keyboardShow = true;
            }

            if (_sendBtn.activeSelf)
            {
                _sendBtn.SetActive(false);
            }
        }
        else
        {
            if (_keyboardShow)
            {
                _contents.transform.DOLocalMoveY(0, 0.5f);
                _keyboardShow = false;
            }

            // Runs once as the keyboard closes, since the button is then re-shown.
            if (!_sendBtn.activeSelf )
            {
                // A label of only spaces, e.g. "  ", becomes "" with length 0, so the input value
                // is cleared.
                var value = _inputLabel.text.Replace(" ", "");
                if (value.Length == 0)
                {
                    _uiInput.value = "";
                }
                _sendBtn.SetActive(true);
            }
        }
    }

    public void Show(int characterIdx, string title, string name, bool lastName, System.Action onTurnEnd)
    {
        _characterIdx = characterIdx;
        _defaultName = name;
        _bLastName = lastName;
        OnTurnEnd = onTurnEnd;
        this.gameObject.SetActive(true);
        _titleLabel.text = title;
        _inputLabel.text = name;
        // Half alpha on the preset name.
        _inputLabel.color = new Color(_inputLabel.color.r, _inputLabel.color.g, _inputLabel.color.b, 0.5f);
        _animator.Play("Popup_default_in");
        _uiInput.characterLimit = 6;
    }

    public void SendBtn()
    {
        if (!_inputFlag) return;
        StartCoroutine(BtnEffect());
    }

    IEnumerator BtnEffect()
    {
        _inputFlag = false;
        // Not awaited; it resets _apiCallResponse before its first await, so the poll below cannot
        // see a true left by an earlier attempt.
        CallChangeCharacterName();
        // Waits at least one second, then checks each frame until the reply arrives.
        yield return new WaitForSeconds(1);
        while (!_apiCallResponse) yield return new WaitForEndOfFrame();
        
        if (ErrorCodeHelper.IsSuccess(_apiCallResult))
        {
            if (OnTurnEnd != null) OnTurnEnd();
            Hide();
        }
        else
        {
            _inputFlag = true;
        }
    }

    public async UniRx.Async.UniTask CallChangeCharacterName()
    {
        _apiCallResponse = false;
        _apiCallResult = await UserManager.Instance.ChangeCharacterName(NovelLoader.Instance.GetNovelIndex(), _characterIdx, _inputLabel.text, _bLastName);
        _apiCallResponse = true;
    }

    public void Hide()
    {
        _animator.Play("Popup_default_out");
        StartCoroutine(_Destroy());
    }

    IEnumerator _Destroy()
    {
        // Waits until layer 0's out animation reaches normalizedTime 1 before destroying.
        yield return new WaitWhile(() => _animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f);
        Destroy(this.gameObject);
    }
}
