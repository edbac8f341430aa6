/*
 * Shows a self-destroying notice that plays an animation. It removes itself when the clip has
 * finished playing or when Close is called.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public class SimplePopup : MonoBehaviour
{
    [SerializeField] private UILabel textLabel;
    [SerializeField] private Animator animator;

    private bool _close = false;

    public void Show(string text, Action onEnd = null)
    {
        gameObject.SetActive(true);
        textLabel.text = text;

        string clipName = "Popup_simpleNotice";
        animator.Play(clipName);
        // The clip is found by name in the controller so that its length can be read.
        var clip = animator.runtimeAnimatorController.animationClips.First(x => x.name == clipName);
        float duration = clip ? clip.length : 0f;
        StartCoroutine(_Hide(duration, onEnd));
    }

    public void Close()
    {
        _close = true;
    }

    private IEnumerator _Hide(float duration, Action onEnd)
    {
        // Waiting two frames lets the animator switch to the newly played state before its
        // normalizedTime is checked.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        while (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f && !_close) yield return new WaitForEndOfFrame();
        onEnd?.Invoke();
        // Destroying the object ends the popup, so each Show call needs a fresh instance.
        Destroy(gameObject);
    }
}
