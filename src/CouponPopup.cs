/*
 * Runs a coupon-entry popup. It plays an intro animation on start and, while the on-screen
 * keyboard is visible, slides its contents up and hides the send button. On send, it submits the
 * typed text to the coupon API once, shows either a reward popup or an error notice, and then
 * closes. Closing plays the outro and destroys the object when that animation finishes.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;
using UniRx.Async;

public class CouponPopup : MonoBehaviour
{
    [SerializeField]
    UILabel _titleLabel;

    [SerializeField]
    UILabel _inputLabel;

    [SerializeField]
    UIInput _uiInput;

    [SerializeField]
    Animator _animator;

    [SerializeField]
    GameObject _contents;

    [SerializeField]
    GameObject _sendBtn;

    bool _keyboardShow = false;
    bool _active = true;

    void Start()
    {
        // Keeps the label's RGB but draws it at half alpha.
        _inputLabel.color = new Color(_inputLabel.color.r, _inputLabel.color.g, _inputLabel.color.b, 0.5f);
        _animator.Play("Popup_default_in");
    }

    void Update()
    {
        if(TouchScreenKeyboard.visible)
        {
            // The flag makes each slide tween start once per keyboard show or hide, not every
            // frame.
            if (_keyboardShow == false)
            {
                _contents.transform.DOLocalMoveY(400, 0.5f);
                _keyboardShow = true;
            }

            if(_sendBtn.activeSelf)
            {
                _sendBtn.SetActive(false);
            }
        }
        else
        {
            if (_keyboardShow == true)
            {
                _contents.transform.DOLocalMoveY(0f, 0.5f);
                _keyboardShow = false;
            }

            if(_sendBtn.activeSelf == false)
            {
                var textWithoutSpaces = _inputLabel.text.Replace(" ", ""); 
                // Text made only of spaces, such as "  ", clears the input value before the button
                // returns.
                if(textWithoutSpaces.Length == 0)
                {
                    _uiInput.value = "";
                }

                _sendBtn.SetActive(true);
            }
        }
    }

    public void SendBtn()
    {
        if (_active == false)
            return;
        // The flag is cleared before the await, so repeated taps send only once.
        _active = false;
        CouponCheck();  
    }

    /// <summary> 쿠폰 사용 체크 API호출 </summary>
    async void CouponCheck()
    {
        var result = await UserManager.Instance.UseCoupon(_inputLabel.text);

        if (ErrorCodeHelper.IsSuccess(result))
        {
            PopupManager.Instance.ShowCouponRewardPopup(GameObject.Find("UI Root"));
        }
        else
        {
            PopupManager.Instance.ShowNoticePopup(GameObject.Find("UI Root"), LocaleTable.GetString("coupon_error"), null);
        }
        // Both results close the popup, so the flag is never reset.
        Close();
    }

    public void Close()
    {
        _animator.Play("Popup_default_out");
        StartCoroutine(_Destroy());
    }

    IEnumerator _Destroy()
    {
        // Gives the newly played out state a frame to take effect before its progress is read.
        yield return new WaitForEndOfFrame();
        // A normalizedTime of 1 marks the end of one pass of the clip.
        yield return new WaitWhile(() => _animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f);
        Destroy(gameObject);
    }
}
