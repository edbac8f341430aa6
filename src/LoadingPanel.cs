/*
 * Controls a loading overlay. Hide deactivates or destroys it at once, while HideWithAnim first
 * waits out the out-clip's length. The isDestroyed flag, set in OnDestroy, stops either path from
 * touching a destroyed object.
 */
using System;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using UniRx.Async;

public class LoadingPanel : MonoBehaviour
{
	[SerializeField] private Animator anim;
	[SerializeField] private UIWidget widget;

	private bool isDestroyed = false;
	
	/// <summary>
	/// Show has no state guard, so repeated calls replay the in-clip.
	/// </summary>
	public void Show()
	{
		this.gameObject.SetActive(true);
		widget.alpha = 0.01f;
		anim.Play("UI_Loading_in");
	}

	public void Hide(bool destroy = false)
	{
		if(isDestroyed) return;
		
		if (destroy)
		{
			Destroy(this.gameObject);
		}
		else
		{
			this.gameObject.SetActive(false);
		}
	}
	
	public async UniTask HideWithAnim(bool destroy = false)
	{
		var clipName = "UI_Loading_out";
		var clip = anim.runtimeAnimatorController.animationClips.FirstOrDefault(x => x.name == clipName);
		// The clip length is in seconds and becomes a millisecond delay, so 1.2 s gives 1200 ms; a
		// missing clip gives no wait.
		var duration = clip ? clip.length : 0;

		anim.Play(clipName);
		
		await UniTask.Delay((int)(duration * 1000));
		
		if(isDestroyed) return;
		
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
		isDestroyed = true;
	}
}
