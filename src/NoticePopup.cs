/*
 * Shows a message with either one OK button or yes/no buttons. It stores one callback for the
 * active mode and clears the other. Each button handler hides the popup first and then runs its
 * callback.
 */
using UnityEngine;

public class NoticePopup : BasePopup
{
    [SerializeField]
    private GameObject singleObj;
    [SerializeField]
    private UILabel okLabel;
    [SerializeField]
    private GameObject doubleObj;
    [SerializeField]
    private UILabel yesLabel;
    [SerializeField]
    private UILabel noLabel;
    [SerializeField]
    private UILabel textLabel;

    /// <summary>
    /// After any Show call at most one of these is set, and HideForce relies on that to pick which
    /// one to run.
    /// </summary>
    private System.Action onOkClick;
    private System.Action<bool> onClick;

    /// <summary>
    /// Single-button notice. The OK callback may be null, and it replaces any earlier one; an
    /// earlier confirm callback is dropped.
    /// </summary>
    public void ShowNoti(string text, System.Action onOkClick = null)
    {
        textLabel.text = text;
        singleObj.SetActive(true);
        doubleObj.SetActive(false);

        this.onOkClick = onOkClick;
        this.onClick = null;

        Show();
    }

    public void ShowConfirm(string text, System.Action<bool> onClick, string yesText = null, string noText = null)
    {
        textLabel.text = text;
        singleObj.SetActive(false);
        doubleObj.SetActive(true);
        this.onClick = onClick;
        this.onOkClick = null;

        Show();
        // Custom texts are applied after Show and only when non-empty. Otherwise the labels keep
        // whatever text they last had.
        if (!string.IsNullOrEmpty(yesText))
        {
            yesLabel.text = yesText;
        }
        if (!string.IsNullOrEmpty(noText))
        {
            noLabel.text = noText;
        }
    }

    public void OnOk()
    {
        Hide(true);
        onOkClick?.Invoke();
    }

    public void OnYes()
    {
        Hide(true);
        onClick?.Invoke(true);
    }

    public void OnNo()
    {
        Hide(true);
        onClick?.Invoke(false);
    }

    /// <summary>
    /// Closes the popup as if answered. The OK callback runs if set; otherwise a confirm callback
    /// receives false.
    /// </summary>
    public void HideForce()
    {
        Hide(true);
        if (onOkClick != null)
            onOkClick.Invoke();
        else if (onClick != null)
            onClick.Invoke(false);

    }
}
