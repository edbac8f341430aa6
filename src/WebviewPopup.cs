using UnityEngine;

/// <summary>
/// Shows a web page (terms, privacy, support) in a webview over the popup, with one button that
/// closes it. The button keeps its prefab label unless a caller gives another.
/// </summary>
public class WebviewPopup : BasePopup
{
	[SerializeField]
	private UILabel buttonLabel;

	public void Show(string url, string buttonText)
	{
		if (!string.IsNullOrEmpty(buttonText))
		{
			buttonLabel.text = buttonText;
		}

		Show();
		WebView.Open(url);
	}

	/// <summary>
	/// The webview is native and drawn over everything, so it closes at once, before the popup's
	/// out animation.
	/// </summary>
	public new void Hide(bool destroy)
	{
		WebView.Close();
		base.Hide(destroy);
	}

	// 닫기 버튼
	public void OnCloseClick()
	{
		Hide(true);
	}
}
