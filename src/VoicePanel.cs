using UnityEngine;

/// <summary>
/// The lobby's voice panel. Its close button hands the close to the lobby, which hides it.
/// </summary>
public class VoicePanel : MonoBehaviour, IPanel
{
    public delegate void OnButtonClick();
    public OnButtonClick onClose;

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void OnCloseClick()
    {
        onClose?.Invoke();
    }
}
