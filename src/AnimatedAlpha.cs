using UnityEngine;

/// <summary>
/// Simple script that can be used to animate the widget's alpha.
/// </summary>

[ExecuteInEditMode]
public class AnimatedAlpha : MonoBehaviour
{
	[Range(0f, 1f)]
	public float alpha = 1f;

	UIWidget mWidget;
	UIPanel mPanel;

	/// <summary>
	/// Reads the components and applies alpha right away, so the value holds even before the first
	/// LateUpdate; runs in edit mode too.
	/// </summary>
	void OnEnable()
	{
		mWidget = GetComponent<UIWidget>();
		mPanel = GetComponent<UIPanel>();
		LateUpdate();
	}

	void LateUpdate()
	{
		if (mWidget != null) mWidget.alpha = alpha;
		if (mPanel != null) mPanel.alpha = alpha;
	}
}
