/*
 * Holds per-seat state for a Spine character and runs coroutine fades that step the skeleton's
 * alpha by a fixed amount each frame until it reaches its limit. Both fades share _fadeValue and
 * the in/out flags: starting one clears the other's flag, so a running fade stops at its next
 * check. When a fade-out ends on a seat whose _Idx is 0, its child objects are destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CharacterSeat : MonoBehaviour
{
    public int _Idx = 0;

    public Spine.Unity.SkeletonAnimation _skeletonAnimation = null;
    public GameObject _effect = null;
    public Animator _effectAnimator = null;
    public SeatPosition _position;

    public GameObject _facebone = null;
    public CharacterAction _action = CharacterAction.None;
    public bool _load = false;

    public void Init()
    {
        _Idx = 0;
        _action = CharacterAction.None;
        _load = false;
    }

    /// <summary>
    /// Cancels a running fade-out and marks the seat opaque, but leaves the skeleton's alpha as it
    /// is until the next fade writes it.
    /// </summary>
    public void ResetFadeValue()
    {
        _fadeValue = 1.0f;
        _outFlag = false;
    }

    /// <summary>
    /// Always starts from 0; with speed 0.25 the alpha goes 0.25, 0.5, 0.75, 1.0 over four frames.
    /// </summary>
    public IEnumerator CharacterFadeIn(float speed)
    {
        _outFlag = false;
        _inFlag = true;

        _fadeValue = 0.0f;
        while (_fadeValue < 1.0f && _inFlag == true)
        {
            _fadeValue += speed;

            if (_fadeValue > 1.0f)
                _fadeValue = 1.0f;

            _skeletonAnimation.skeleton.a = _fadeValue;
            yield return new WaitForEndOfFrame();
        }

    }

    /// <summary>
    /// Starts from the current _fadeValue, so a half-finished fade-in fades out from where it
    /// stopped.
    /// </summary>
    public IEnumerator CharacterFadeOut(float speed)
    {
        _outFlag = true;
        _inFlag = false;

        while (_fadeValue > 0f && _outFlag == true)
        {
            _fadeValue -= speed;

            if (_fadeValue < 0.0f)
                _fadeValue = 0f;

            _skeletonAnimation.skeleton.a = _fadeValue;
            yield return new WaitForEndOfFrame();
        }

        // Runs whether the loop finished or was cut short by a fade-in. Children are taken from
        // the last index down, so detaching one does not shift the indices still to visit, and
        // detaching takes them out of the hierarchy at once even though Destroy is deferred.
        if (_Idx == 0)
        {
            if (this.gameObject.transform.childCount > 0)
            {
                for (int child = this.gameObject.transform.childCount - 1; child >= 0; child--)
                {
                    GameObject spineObj = this.gameObject.transform.GetChild(child).gameObject;

                    spineObj.transform.parent = null;
                    Destroy(spineObj);
                }
            }
        }

    }

    private bool _outFlag = false;
    private bool _inFlag = false;

    public bool _flip = false;

    private float _fadeValue = 1.0f;
}
