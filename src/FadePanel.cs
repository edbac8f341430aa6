/*
 * Shows and hides a white fade by playing named clips on the object's Animator, and each clip's
 * length sets how long to wait. FadeOut calls onFinish and hides the panel after the out clip's
 * length. FadeIn awaits the in clip and leaves the panel shown, and Ready shows the panel with the
 * animator turned off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx.Async;
using UnityEngine;

public class FadePanel : MonoBehaviour
{
	Animator animator;

	void SetAnimator()
	{
		if (animator == null)
		{
			animator = GetComponent<Animator>();
		}
	}
	
	public void Ready()
	{
		SetAnimator();

		animator.enabled = false;
		gameObject.SetActive(true);
	}

	public void FadeOut(Action onFinish = null)
	{
		SetAnimator();

		gameObject.SetActive(true);
		animator.enabled = true;

		string clipName = "Fade_White_out";
		var clip = animator.runtimeAnimatorController.animationClips.First(x => x.name == clipName);

		var duration = clip ? clip.length : 0;

		animator.Play(clipName);
		StartCoroutine(CheckEnd(duration, onFinish, true));
	}

	public async UniTask FadeIn()
	{
		SetAnimator();

		gameObject.SetActive(true);
		animator.enabled = true;
		
		string clipName = "Fade_White_in";
		var clip = animator.runtimeAnimatorController.animationClips.First(x => x.name == clipName);

		var duration = clip ? clip.length : 0;

		animator.Play(clipName);

		// The clip length in seconds is turned into milliseconds, so 0.5 becomes 500.
		await UniTask.Delay((int)(duration * 1000));
	}

	public void Hide()
	{
		StopCoroutine("CheckEnd");
		gameObject.SetActive(false);
	}

	IEnumerator CheckEnd(float duration, Action onFinish, bool hide)
	{
		yield return new WaitForSeconds(duration);
		if(onFinish != null)
		{
			onFinish();
		}
		if (hide)
		{
			gameObject.SetActive(false);
		}
	}

	private void OnDisable()
	{
		StopCoroutine("CheckEnd");
	}
}
