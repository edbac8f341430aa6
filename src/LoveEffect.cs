/*
 * Shows a one-shot popup text for a charm increase when main is true, or for a favor increase
 * otherwise, passing name and value into the localized format string. The object destroys itself
 * after the current animation has played.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

public class LoveEffect : MonoBehaviour
{
    [SerializeField] private UILabel _textLabel = null;
    [SerializeField] private Animator _animator = null;

    public void Show(string name, int value, bool main)
    {
        if(main)
        {
            _textLabel.text = string.Format(LocaleTable.GetString("charm_increase_text"), name, value);
        }
        else
        {
            _textLabel.text = string.Format(LocaleTable.GetString("favor_increase_text"), name, value);
        }

        StartCoroutine(ShowEffect());
    }

    IEnumerator ShowEffect()
    {
        // Uses the length of layer 0's current state at the moment Show runs.
        float duration = _animator.GetCurrentAnimatorStateInfo(0).length;
        yield return new WaitForSeconds(duration);

        Close();
    }

    void Close()
    {
        Destroy(gameObject);
    }
}
