/*
 * Sets each child tween's duration from the current progress bar value: 0 gives 2s, 0.5 gives
 * 1.25s, 1 gives 0.5s.
 */
using UnityEngine;

public class Tutorial5 : MonoBehaviour {
	public void SetDurationToCurrentProgress() {
		UITweener[] children = this.GetComponentsInChildren<UITweener>();
		foreach (UITweener tweener in children) {
			tweener.duration = Mathf.Lerp(2.0f, 0.5f, UIProgressBar.current.value);
		}
	}
}
