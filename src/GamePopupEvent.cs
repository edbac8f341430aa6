/*
 * Shows a story popup and closes it on request, then reports back through a callback. Show chooses
 * between two paths: loading a character texture into the built-in animator, or instantiating a
 * loaded prefab. Loading runs asynchronously, and _play becomes true only after the intro
 * animation ends. EndPopup does nothing before that point. Afterwards it plays the outro matching
 * the chosen path, and Close invokes OnTurnEnd and destroys the object.
 */
using System.Collections;
using System.Collections.Generic;
using UniRx.Async;
using UnityEngine;


public class GamePopupEvent : MonoBehaviour
{
    [SerializeField] Animator _animator;
    [SerializeField] UITexture _imageTexture;

    bool _play = false;
    bool _prefabPopup = false;
    public event System.Action OnTurnEnd;

    /// <summary>
    /// Param1 equal to "CHARACTER" in any case loads a texture into this object's own animator.
    /// Anything else instantiates a loaded prefab. _prefabPopup records which outro EndPopup plays.
    /// Param1 must not be null.
    /// </summary>
    public void Show(NovelData data, System.Action onTurnEnd)
    {
        OnTurnEnd = onTurnEnd;

        if (data.Param1.ToUpper() == "CHARACTER")
        {    
            // The load is not awaited, so Show returns at once while _prefabPopup is already set.
            LoadPopupEventCharacter(data.Asset);
            _prefabPopup = false;
        }
        else
        {
            LoadPopupEvent(data.Asset);
            _prefabPopup = true;
        }        

    }

    async UniTask LoadPopupEvent(string asset)
    {
        var eventObject = await NovelLoader.Instance.LoadPopupEventAsync(asset);
        if (eventObject != null)
        {            
            var newObject = GameObject.Instantiate(eventObject);
            newObject.transform.SetParent(this.gameObject.transform);
            newObject.transform.localPosition = new Vector3(0f, 0f, 0f);
            newObject.transform.localScale = new Vector3(1f, 1f, 1f);

            Animator ani = newObject.GetComponent<Animator>();
            // When the prefab has an Animator, it replaces the serialized one, so the intro wait
            // and the outro both drive the prefab's animation.
            if(ani != null)
                _animator = ani;

            StartCoroutine(ShowPopupEffect());
        }
        else
        {
            // With no prefab loaded, the default intro plays, but _prefabPopup stays true, so
            // EndPopup still takes the prefab outro path.
            StartCoroutine(ShowEffect());
        }
            
        
    }

    async UniTask LoadPopupEventCharacter(string asset)
    {
        var texture = await NovelLoader.Instance.LoadPopupEventCharacterAsync(asset);
        _imageTexture.mainTexture = texture;
        StartCoroutine(ShowEffect());
    }

    IEnumerator ShowEffect()
    {
        _animator.Play("Popup_default_in");
        yield return new WaitForEndOfFrame();
        // After the frame wait, the state info describes "Popup_default_in", and its length sets
        // how long to wait.
        var duration = _animator.GetCurrentAnimatorStateInfo(0).length;
        yield return new WaitForSeconds(duration);
        _play = true;
    }

    IEnumerator ShowPopupEffect()
    {
        // The prefab starts its own intro state. The loop waits until that state has played
        // through once, when normalizedTime reaches 1.
        while (_animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1)
            yield return new WaitForEndOfFrame();
        _play = true;
    }

    public void EndPopup()
    {
        if (_play)
        {
            if (_prefabPopup)
            {
                StartCoroutine(EndPopupEffect());
            }
            else
            {
                StartCoroutine(EndEffect());
            }
            // Clearing the flag right away makes repeated EndPopup calls start only one outro.
            _play = false;
        }
    }

    IEnumerator EndEffect()
    {
        _animator.Play("Popup_default_out");
        // A frame lets the state info report the outro, not the intro.
        yield return new WaitForEndOfFrame();
        var duration = _animator.GetCurrentAnimatorStateInfo(0).length;
        yield return new WaitForSeconds(duration);
        Close();
    }

    IEnumerator EndPopupEffect()
    {
        AnimatorClipInfo[] currentClipInfo = _animator.GetCurrentAnimatorClipInfo(0);
        string clipname = currentClipInfo[0].clip.name;
        // Replaces the last two characters of the current clip name with "out": "Popup_in" becomes
        // "Popup_" + "out" = "Popup_out". Play needs a state with that name.
        clipname = clipname.Substring(0, clipname.Length - 2) + "out";

        _animator.Play(clipname);

        // One frame passes so normalizedTime reads from the outro state, not the state it
        // replaced.
        yield return new WaitForEndOfFrame();
        while (_animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1)
            yield return new WaitForEndOfFrame();

        Close();
    }

    void Close()
    {
        if (OnTurnEnd != null)
            OnTurnEnd();
        // The callback runs before destruction, while this object still exists.
        Destroy(this.gameObject);
    }
}
