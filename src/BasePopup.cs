/*
 * Drives a popup's visibility through an Animator. Show activates the object, makes the contents
 * almost transparent and plays the in-clip. Hide plays the out-clip, waits for its length, then
 * deactivates or destroys the object. OnDestroy marks the state so that a pending Hide stops after
 * its wait.
 */
using System.Linq;
using UnityEngine;
using UniRx.Async;

public class BasePopup : MonoBehaviour
{
	private enum State
	{
		Hide,
		Show,
		Hiding,
		Destroyed
	}
	
	private State state = State.Hide;

	public bool IsShow => state == State.Show;
	
	[SerializeField] protected UIWidget contents;
	[SerializeField] protected Animator animator;

	/// <summary>
	/// This only acts from Hide, so a Show that arrives while the popup is still hiding is ignored.
	/// </summary>
	public void Show()
	{
		if(state != State.Hide) return;
		
		this.gameObject.SetActive(true);
		
		if (contents != null)
		{
			contents.alpha = 0.02f;
		}

		state = State.Show;
		
		animator.Play("Popup_default_in");
	}

	public async void Hide(bool destroy = false)
	{
		if(state == State.Destroyed) return;
		
		state = State.Hiding;
		
		var clipName = "Popup_default_out";
		
		animator.Play(clipName);

		var clip = animator.runtimeAnimatorController.animationClips.FirstOrDefault(x => x.name == clipName);
		// The wait is the out-clip's length, so a 0.5 s clip gives a 500 ms delay; if no clip
		// matches, there is no wait.
		var duration = clip ? clip.length : 0;

		await UniTask.Delay((int)(duration * 1000));
		
		// The popup may be destroyed during the wait, so it is checked again before it is touched.
		if (state == State.Destroyed) return;
		
		state = State.Hide;

		if (destroy)
		{
			Destroy(this.gameObject);
		}
		else
		{
			this.gameObject.SetActive(false);
		}
	}

	private void OnDestroy()
	{
		state = State.Destroyed;
	}
}
