using UnityEngine;

/// <summary>
/// Full-screen loading cover shown while a scene changes. duration is how long its in animation
/// takes to cover the screen; SceneChanger waits that long before it starts loading.
/// </summary>
public class CommonLoadingPanel : MonoBehaviour
{
	public float duration = 0.5f;

	[SerializeField] private Animator anim;
	[SerializeField] private UIWidget widget;

	public void Show()
	{
		this.gameObject.SetActive(true);
		widget.alpha = 0.01f;
		anim.Play("UI_CommonLoading_in");
	}

	public void Hide(bool destroy = false)
	{
		if (destroy)
		{
			Destroy(this.gameObject);
		}
		else
		{
			this.gameObject.SetActive(false);
		}
	}
}
