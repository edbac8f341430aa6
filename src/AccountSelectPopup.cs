/*
 * Sets up a popup that offers two account choices: logging in as an existing account or
 * hard-linking. Show fills the labels from locale strings and then opens the popup through the
 * base class. The button handlers only invoke the assigned callbacks or close, so the caller must
 * set onLoginAs and onHardLink before the buttons are used.
 */
using System;
using UnityEngine;

public class AccountSelectPopup : BasePopup
{
    [SerializeField] private UILabel hardLinkTitle;
    [SerializeField] private UILabel hardLinkDesc;

    [SerializeField] private UILabel loginAsTitle;
    [SerializeField] private UILabel loginAsDesc;

    [SerializeField] private UILabel descLabel;

    public Action onLoginAs;
    public Action onHardLink;

    public void Show(LoginMethod loginMethod, DateTime loginTime)
    {
        // The hard-link text is stamped with the current local time, while the login-as text uses
        // the loginTime passed in, both formatted the same way.
        hardLinkDesc.text = LocaleTable.GetString("accountpopup_reset1_guide_text", DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss"));
        loginAsDesc.text = LocaleTable.GetString("accountpopup_reset2_guide_text", loginTime.ToString("yyyy.MM.dd HH:mm:ss"));

        // Any login method other than Naver, Facebook or Google leaves this empty, so the empty
        // string is what gets substituted into both texts below.
        string loginTypeText = "";
        if (loginMethod == LoginMethod.Naver)
        {
            loginTypeText = LocaleTable.GetString("setting_account_naver_text");
        }
        else if (loginMethod == LoginMethod.Facebook)
        {
            loginTypeText = LocaleTable.GetString("setting_account_facebook_text");
        }
        else if (loginMethod == LoginMethod.Google)
        {
            loginTypeText = LocaleTable.GetString("setting_account_google_text");
        }
        descLabel.text = LocaleTable.GetString("accountpopup_guide_text", loginTypeText);
        loginAsTitle.text = LocaleTable.GetString("accountpopup_reset2_title_text", loginTypeText);

        Show();
    }

    public void OnLoginAs()
    {
        // Does nothing when no callback is assigned.
        onLoginAs?.Invoke();
    }

    public void OnHardLink()
    {
        onHardLink?.Invoke();
    }

    public void OnClose()
    {
        Hide(false);
    }
}
