/*
 * Shows a yes/no dialog: Show fills the labels and keeps the callback, and OnYes or OnNo hide the
 * popup before reporting true or false to it.
 */
using UnityEngine;
using System;

public class ConfirmPopup : BasePopup
{
    [SerializeField] private UILabel textLabel = null;
    [SerializeField] private UILabel yesLabel = null;
    [SerializeField] private UILabel noLabel = null;

    public Action<bool> onClick;

    public void Show(string text, Action<bool> onClick, string yesText = null, string noText = null)
    {
        gameObject.SetActive(true);

        this.onClick = onClick;
        textLabel.text = text;

        // Null or empty button texts leave those labels holding whatever they had before.
        if (!String.IsNullOrEmpty(yesText))
            yesLabel.text = yesText;

        if (!String.IsNullOrEmpty(noText))
            noLabel.text = noText;

        Show();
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
}
