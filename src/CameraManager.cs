/*
 * Drives the scene camera rig. CameraCmd turns text commands into timed screen effects or lasting
 * filters, and CameraMoveCmd turns them into zoom and pan tweens aimed at a character's face.
 * Timed effects run as coroutines that wait out their duration, then call _viewerScene.TurnEnd and
 * clear _effectFlag; while that flag is set, any new non-OFF effect command is dropped. Lasting
 * filters and the black fade record themselves in _longEffectFlag and _onLongEffectType, only one
 * is held at a time, and CameraEffectOff removes it. Each frame, Update reads those flags to swap
 * the character camera for layer 8 on the main camera and to gate the blur set by SetBlur.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using UnityEngine.UI;
using DG.Tweening;

public class CameraManager : MonoBehaviour
{
    /// <summary>
    /// Moved in step with _characterCamera by every pan tween. Both are GameObjects, so only their
    /// transforms are tweened.
    /// </summary>
    [SerializeField] GameObject _backgroundCamera;
    /// <summary>
    /// _mainCamera and _subCamera receive identical orthographic-size tweens in every zoom path, so
    /// both layers zoom together.
    /// </summary>
    [SerializeField] Camera _mainCamera;
    /// <summary>
    /// Update deactivates this object while any effect runs and reactivates it afterwards.
    /// </summary>
    [SerializeField] GameObject _characterCamera;
    [SerializeField] Camera _subCamera;
    [SerializeField] ViewerScene _viewerScene;
    [SerializeField] BlurOptimized _blurEffect;  
    [SerializeField] Blur _lowphoneBlurEffect; 
    [SerializeField] Grayscale _grayscale;
    /// <summary>
    /// REMINISCE ON activates this object, and CameraEffectOff deactivates it.
    /// </summary>
    [SerializeField] GameObject _reminisceEffect;
    [SerializeField] CharacterManager _characterManager;
    float _blurValue = 0;
    /// <summary>
    /// SetBlur sets this to 2 or 0. Update enables _lowphoneBlurEffect only when it equals 2 and no
    /// long effect is active.
    /// </summary>
    float _targetValue = 0;
    /// <summary>
    /// Guard for one effect at a time. CameraCmd sets it when a non-OFF command starts, and the
    /// command's own end path clears it. While it is set, further non-OFF commands return without
    /// ending a turn.
    /// </summary>
    bool _effectFlag = false;
    /// <summary>
    /// True while a lasting filter or the black fade is on. It survives across turns, unlike
    /// _effectFlag.
    /// </summary>
    bool _longEffectFlag = false;
    /// <summary>
    /// Only ZoomMove makes CameraMoveCheck follow later position updates. ZOOMOUT and PINGPONG
    /// reset it to None.
    /// </summary>
    CameraState _cameraState = CameraState.None;
    /// <summary>
    /// Which lasting effect is on. Because None is the first member (0), the `&gt; 0` tests in
    /// CameraCmd mean that any effect is active.
    /// </summary>
    CameraEffectType _onLongEffectType = CameraEffectType.None;

    /// <summary>
    /// Orthographic size at rest. Zoom commands subtract their amount from it, and ZOOMOUT or the
    /// end of PINGPONG tweens back to it.
    /// </summary>
    private const float CAMERA_DEFAULT_SIZE = 740;

    public enum CameraState
    {
        None,
        ZoomStay,
        ZoomMove,
    }

    /// <summary>
    /// FADEIN is never parsed from a command name. Only FadeOn sets it, and CameraEffectOff maps it
    /// to a fade-out.
    /// </summary>
    public enum CameraEffectType
    {
        None,
        DRUNK,
        BLACKWHITE,
        REMINISCE,
        INFRARED,
        FADEIN,
    };

    /// <summary>
    /// Both branches first check activeSelf, so the culling-mask and SetActive changes happen only
    /// on transitions, not on every frame.
    /// </summary>
    private void Update()
    {
        if (_effectFlag || _longEffectFlag)
        {
            if (_characterCamera.activeSelf)
            {
                // The main camera and the character camera take turns drawing layer 8. The layer
                // is added to the main camera before the character camera goes off, and removed
                // when the character camera comes back.
                LayerCullingShow(8);
                _characterCamera.SetActive(false);
            }
        }
        else
        {
            if (!_characterCamera.activeSelf)
            {
                LayerCullingHide(8);
                _characterCamera.SetActive(true);
            }
        }

        // A lasting effect always suppresses the blur. Without one, the blur follows SetBlur: on
        // when _targetValue is 2, off otherwise.
        if (_longEffectFlag)
        {
            if (_lowphoneBlurEffect.enabled)
                _lowphoneBlurEffect.enabled = false;
        }
        else
        {
            if (_targetValue == 2f)
            {
                if (!_lowphoneBlurEffect.enabled)
                    _lowphoneBlurEffect.enabled = true;
            }
            else
            {
                if (_lowphoneBlurEffect.enabled)
                    _lowphoneBlurEffect.enabled = false;
            }
        }
    }

    void LayerCullingShow(int layer)
    {
        // For layer 8 the mask bit is 1 << 8 = 256. OR sets only that bit and leaves the other
        // layers as they were.
        _mainCamera.cullingMask |= 1 << layer;
    }

    void LayerCullingHide(int layer)
    {
        // ~(1 << 8) has every bit set except 256, so AND clears only layer 8.
        _mainCamera.cullingMask &= ~(1 << layer);
    }    

    /// <summary>
    /// Only records the request. Update applies it on its next run, and only while no lasting
    /// effect is active.
    /// </summary>
    public void SetBlur(bool flag)
    {
        if(flag)
        {
            _targetValue = 2;
        }
        else
        {
            _targetValue = 0;
        }
    }

    /// <summary>
    /// The simulation flag only stops TurnEnd for lasting filters, fades, unknown names and a
    /// non-ON Param1. The timed coroutines (shake, blur, noise, glitch, pixel, hit, flash) ignore
    /// it and always end the turn after their duration.
    /// </summary>
    public void CameraCmd(NovelData data, bool simulation = false)
    {
        // An OFF command ignores Cmd's own effect type and turns off whichever long effect is
        // currently active. If none is active, CameraEffectOff only ends the turn.
        if(data.Param1.ToUpper() == "OFF")
        {
            switch (data.Cmd.ToUpper())
            {
                case "DRUNK":
                    CameraEffectOff();
                    break;
                case "BLACKWHITE":
                    CameraEffectOff();
                    break;
                case "REMINISCE":
                    CameraEffectOff();
                    break;
                case "INFRARED":
                    CameraEffectOff();
                    break;  
                default:
                    // Unlike the other branches, this one ends the turn and clears the guard
                    // regardless of simulation.
                    Debug.Log("Off 없는 카메라 효과 요청 : " + data.Cmd);
                    _viewerScene.TurnEnd();
                    _effectFlag = false;
                    break;
            }            
        }
        else
        {
            // A second effect requested while one is running is dropped silently. No TurnEnd is
            // called for it.
            if (_effectFlag)
                return;

            _effectFlag = true;
            
            switch (data.Cmd.ToUpper())
            {
                case "SHAKE":
                    // A bad number is logged, and the effect still runs for 0.1 seconds, so the
                    // turn still ends.
                    if (float.TryParse(data.Param1, out float _time))
                    {
                        StartCoroutine(EarthQuakeShake(_time));
                    }
                    else
                    {
                        Debug.LogError("Param1 에 시간 입력이 잘못되었습니다.");
                        StartCoroutine(EarthQuakeShake(0.1f));
                    }
                    break;
                // Same effect as SHAKE. The coroutine clears the guard before ending the turn
                // instead of after.
                case "SHAKE_NOTWAIT":
                    if (float.TryParse(data.Param1, out float _time_nw))
                    {
                        StartCoroutine(EarthQuakeShakeNotWait(_time_nw));
                    }
                    else
                    {
                        Debug.LogError("Param1 에 시간 입력이 잘못되었습니다.");
                        StartCoroutine(EarthQuakeShakeNotWait (0.1f));
                    }
                    break;
                case "DRUNK":
                    if (data.Param1.ToUpper() == "ON")
                    {
                        // Only one long filter is kept at a time. Any existing one is turned off
                        // first, without ending a turn: this command ends its own turn below.
                        if(_onLongEffectType > 0)
                            CameraEffectOff(true);

                        _longEffectFlag = true;
                        _onLongEffectType = CameraEffectType.DRUNK;
                        CameraPlay.Drunk_ON(CameraPlay.Drunk_Preset.Default, 1f);
                    }   
                    
                    // Any Param1 other than ON (OFF is handled above) reaches this line with
                    // nothing applied. The turn still ends and the guard clears.
                    if(!simulation)
                        _viewerScene.TurnEnd();
                    
                    _effectFlag = false;
                    break;
                case "BLUR":
                    if (float.TryParse(data.Param1, out float _time1))
                    {
                        StartCoroutine(Blur(_time1));
                    }
                    else
                    {
                        Debug.LogError("Param1 에 시간 입력이 잘못되었습니다.");
                        StartCoroutine(Blur(0.1f));
                    }
                    break;
                case "NOISE":
                    if (float.TryParse(data.Param1, out float _time2))
                    {
                        StartCoroutine(Noise(_time2));
                    }
                    else
                    {
                        Debug.LogError("Param1 에 시간 입력이 잘못되었습니다.");
                        StartCoroutine(Noise(0.1f));
                    }
                    break;
                case "BLACKWHITE":
                    if (data.Param1.ToUpper() == "ON")
                    {
                        if (_onLongEffectType > 0)
                            CameraEffectOff(true);

                        _longEffectFlag = true;
                        _onLongEffectType = CameraEffectType.BLACKWHITE;
                        CameraPlay.BlackWhite_ON();
                    }

                    if(!simulation)
                        _viewerScene.TurnEnd();
                    
                    _effectFlag = false;
                    break;
                case "REMINISCE":
                    if (data.Param1.ToUpper() == "ON")
                    {
                        if (_onLongEffectType > 0)
                            CameraEffectOff(true);

                        _longEffectFlag = true;
                        _onLongEffectType = CameraEffectType.REMINISCE;
                        // The activeSelf check means a second REMINISCE ON leaves the object as it
                        // is.
                        if (!_reminisceEffect.activeSelf)
                            _reminisceEffect.SetActive(true);                        
                    }

                    if(!simulation)
                        _viewerScene.TurnEnd();
                    
                    _effectFlag = false;
                    break;
                case "GLITCH":
                    if (float.TryParse(data.Param1, out float time_glitch))
                    {
                        StartCoroutine(Glitch(time_glitch));
                    }
                    else
                    {
                        Debug.LogError("Param1 에 시간 입력이 잘못되었습니다.");
                        StartCoroutine(Glitch(0.1f));
                    }
                    break;
                case "FADEON":
                    // Fading to black counts as a long effect, so any mood filter is removed first
                    // so the two do not stack; a fade already on stays. The removal ends no turn
                    // and the guard stays set until the fade ends its own.
                    if (_onLongEffectType > 0 && _onLongEffectType != CameraEffectType.FADEIN)
                    {
                        CameraEffectOff(true);
                        // CameraEffectOff cleared _effectFlag. It is restored here so no other
                        // effect can start before FadeOn ends.
                        _effectFlag = true;
                    }

                    if (float.TryParse(data.Param1, out float time_fadeon))
                    {
                        StartCoroutine(FadeOn(time_fadeon, simulation));
                    }
                    else
                    {
                        Debug.LogError("Param1 에 시간 입력이 잘못되었습니다.");
                        StartCoroutine(FadeOn(0.1f, simulation));
                    }
                    break;
                case "FADEOFF":
                    if (float.TryParse(data.Param1, out float time_fadeoff))
                    {
                        StartCoroutine(FadeOff(time_fadeoff));
                    }
                    else
                    {
                        Debug.LogError("Param1 에 시간 입력이 잘못되었습니다.");
                        StartCoroutine(FadeOff(0.1f));
                    }
                    break;
                case "PIXELON":
                    // Both values must parse. If either fails, the defaults of 0.1 seconds and
                    // size 5 are used together.
                    if (float.TryParse(data.Param1, out float time_pixelon) && float.TryParse(data.Param2, out float size_pixelon))
                    {
                        StartCoroutine(PixelON(time_pixelon, size_pixelon));
                    }
                    else
                    {
                        Debug.LogError("Param1 or Param2 에 입력이 잘못되었습니다.");
                        StartCoroutine(PixelON(0.1f, 5f));
                    }
                    break;
                case "PIXELOFF":
                    if (float.TryParse(data.Param1, out float time_pixeloff))
                    {
                        StartCoroutine(PixelOFF(time_pixeloff));
                    }
                    else
                    {
                        Debug.LogError("Param1 에 시간입력이 잘못되었습니다.");
                        StartCoroutine(PixelOFF(0.1f));
                    }
                    break;
                case "INFRARED":
                    if (data.Param1.ToUpper() == "ON")
                    {
                        if (_onLongEffectType > 0)
                            CameraEffectOff(true);

                        _longEffectFlag = true;
                        _onLongEffectType = CameraEffectType.INFRARED;
                        CameraPlay.Infrared_ON();
                    }

                    if(!simulation)
                        _viewerScene.TurnEnd();
                    
                    _effectFlag = false;
                    break;
                case "HIT":
                    if (float.TryParse(data.Param1, out float time_hit))
                    {
                        StartCoroutine(Hit(time_hit));
                    }
                    else
                    {
                        Debug.LogError("Param1 에 시간입력이 잘못되었습니다.");
                        StartCoroutine(Hit(0.1f));
                    }
                    break;
                case "HIT_NOTWAIT":
                    if (float.TryParse(data.Param1, out float time_hit_nw))
                    {
                        StartCoroutine(HitNotWait(time_hit_nw));
                    }
                    else
                    {
                        Debug.LogError("Param1 에 시간입력이 잘못되었습니다.");
                        StartCoroutine(HitNotWait(0.1f));
                    }
                    break;
                case "FLASHLIGHT":
                    if (float.TryParse(data.Param1, out float time_flash))
                    {
                        StartCoroutine(FlashLight(time_flash));
                    }
                    else
                    {
                        Debug.LogError("Param1 에 시간입력이 잘못되었습니다.");
                        StartCoroutine(FlashLight(0.1f));
                    }
                    break;
                case "FLASHLIGHT_NOTWAIT":
                    if (float.TryParse(data.Param1, out float time_flash_nw))
                    {
                        StartCoroutine(FlashLightNotWait(time_flash_nw));
                    }
                    else
                    {
                        Debug.LogError("Param1 에 시간입력이 잘못되었습니다.");
                        StartCoroutine(FlashLightNotWait(0.1f));
                    }
                    break;
                // An unknown name is logged and ends the turn right away, so the scene keeps
                // moving.
                default:
                    Debug.Log("없는 카메라 효과 요청 : " + data.Cmd);
                    if(!simulation)
                        _viewerScene.TurnEnd();
                    
                    _effectFlag = false;
                    break;
            }
        }
    }

    /// <summary>
    /// Removes whichever lasting effect _onLongEffectType names, then resets both flags and the
    /// type. Passing true skips TurnEnd, which CameraCmd does when it replaces one filter with
    /// another.
    /// </summary>
    public void CameraEffectOff(bool simulation = false)
    {
        switch (_onLongEffectType)
        {
            // With no long effect active, no flags are touched; the turn still ends.
            case CameraEffectType.None:
                if(!simulation)
                    _viewerScene.TurnEnd();
                break;
            case CameraEffectType.DRUNK:
                CameraPlay.Drunk_OFF(1f);

                if(!simulation)
                    _viewerScene.TurnEnd();
                
                _effectFlag = false;
                _longEffectFlag = false;
                _onLongEffectType = CameraEffectType.None;
                break;
            case CameraEffectType.BLACKWHITE:
                CameraPlay.BlackWhite_OFF();
                
                if(!simulation)
                    _viewerScene.TurnEnd();
                
                _effectFlag = false;
                _longEffectFlag = false;
                _onLongEffectType = CameraEffectType.None;
                break;
            case CameraEffectType.REMINISCE:
                if (_reminisceEffect.activeSelf)
                    _reminisceEffect.SetActive(false);

                if(!simulation)
                    _viewerScene.TurnEnd();
                
                _effectFlag = false;
                _longEffectFlag = false;
                _onLongEffectType = CameraEffectType.None;
                break;
            case CameraEffectType.INFRARED:
                CameraPlay.Infrared_OFF();
                
                if(!simulation)
                    _viewerScene.TurnEnd();
                
                _effectFlag = false;
                _longEffectFlag = false;
                _onLongEffectType = CameraEffectType.None;
                break;
            case CameraEffectType.FADEIN:
                // The fade is removed instantly; outside simulation FadeOff ends the turn.
                StartCoroutine(FadeOff(0f, simulation));
                break;
        }
    }

    /// <summary>
    /// Starts the shake, then waits the same duration before ending the turn. The scene therefore
    /// stays blocked until the shake finishes.
    /// </summary>
    IEnumerator EarthQuakeShake(float duration)
    {
        CameraPlay.EarthQuakeShake(duration, 30, 3);
        yield return new WaitForSeconds(duration);
        _viewerScene.TurnEnd();
        _effectFlag = false;
    }

    /// <summary>
    /// Clears the guard before TurnEnd, the reverse of EarthQuakeShake. If TurnEnd starts the next
    /// camera command at once, that command finds the guard cleared and runs instead of returning
    /// early.
    /// </summary>
    IEnumerator EarthQuakeShakeNotWait(float duration)
    {
        CameraPlay.EarthQuakeShake(duration, 30, 3);
        yield return new WaitForSeconds(duration);
        _effectFlag = false;
        _viewerScene.TurnEnd();
    }

    IEnumerator Blur(float duration)
    {
        CameraPlay.Blur(duration);
        yield return new WaitForSeconds(duration);
        _viewerScene.TurnEnd();
        _effectFlag = false;
    }

    IEnumerator Noise(float duration)
    {
        CameraPlay.Noise(duration);
        yield return new WaitForSeconds(duration);
        _viewerScene.TurnEnd();
        _effectFlag = false;
    }

    IEnumerator Glitch(float duration)
    {
        CameraPlay.Glitch(duration);
        yield return new WaitForSeconds(duration);
        _viewerScene.TurnEnd();
        _effectFlag = false;
    }

    /// <summary>
    /// In simulation the fade is applied instantly and no turn ends. The long flags are set before
    /// the wait, so Update hides the character camera for the whole fade.
    /// </summary>
    IEnumerator FadeOn(float duration, bool simulation = false)
    {
        if(simulation)
            duration = 0;

        _longEffectFlag = true;
        _onLongEffectType = CameraEffectType.FADEIN;
        CameraPlay.Fade_ON(Color.black, duration);
        yield return new WaitForSeconds(duration);
        
        if(!simulation)
            _viewerScene.TurnEnd();
        
        _effectFlag = false;        
    }

    /// <summary>
    /// With duration 0, the code after the yield still runs only after StartCoroutine has returned.
    /// CameraCmd can therefore set a new filter type first, and the check below then leaves it in
    /// place.
    /// </summary>
    IEnumerator FadeOff(float duration, bool simulation = false)
    {
        if(simulation)
            duration = 0;

        CameraPlay.Fade_OFF(duration);
        yield return new WaitForSeconds(duration);

        if(!simulation)
             _viewerScene.TurnEnd();
        
        // The guard is cleared even when this fade-out was started by a filter switch.
        _effectFlag = false;
        // A filter switched on since this fade was removed keeps its flags.
        if (_onLongEffectType == CameraEffectType.FADEIN)
        {
            _longEffectFlag = false;
            _onLongEffectType = CameraEffectType.None;
        }
    }

    IEnumerator PixelON(float duration, float size)
    {
        CameraPlay.Pixel_ON(size, duration);
        yield return new WaitForSeconds(duration);
        _viewerScene.TurnEnd();
        _effectFlag = false;
    }

    IEnumerator PixelOFF(float duration)
    {
        CameraPlay.Pixel_OFF(duration);
        yield return new WaitForSeconds(duration);
        _viewerScene.TurnEnd();
        _effectFlag = false;
    }

    IEnumerator Hit(float duration)
    {
        CameraPlay.Hit(Color.red, duration);
        yield return new WaitForSeconds(duration);
        _viewerScene.TurnEnd();
        _effectFlag = false;
    }

    /// <summary>
    /// Same order as EarthQuakeShakeNotWait: the guard is cleared before TurnEnd.
    /// </summary>
    IEnumerator HitNotWait(float duration)
    {
        CameraPlay.Hit(Color.red, duration);
        yield return new WaitForSeconds(duration);
        _effectFlag = false;
        _viewerScene.TurnEnd();
    }

    IEnumerator FlashLight(float duration)
    {
        CameraPlay.FlashLight(Color.white, duration);
        yield return new WaitForSeconds(duration);
        _viewerScene.TurnEnd();
        _effectFlag = false;
    }

    /// <summary>
    /// Clears the guard before TurnEnd, so a command started from TurnEnd is not dropped.
    /// </summary>
    IEnumerator FlashLightNotWait(float duration)
    {
        CameraPlay.FlashLight(Color.white, duration);
        yield return new WaitForSeconds(duration);
        _effectFlag = false;
        _viewerScene.TurnEnd();
    }

    /// <summary>
    /// Looks up the character's seat and face position, then dispatches on Cmd. Param1 is the zoom
    /// amount subtracted from the default size, and Param2 is the tween time. A parse failure only
    /// logs, so no tween runs.
    /// </summary>
    public void CameraMoveCmd(NovelData data)
    {
        // A negative index means the character is not on screen. In that case only ZOOMOUT, which
        // needs no position, is allowed.
        int _seatIndex = _characterManager.GetIndex(data.CharacterIndex);

        if (_seatIndex >= 0)
        {
            Vector2 _pos = _characterManager.GetCharacterFacePosition(_seatIndex);
            switch (data.Cmd.ToUpper())
            {
                case "ZOOMSTAY":
                    // ZOOMSTAY and ZOOMMOVE run the same tween. They differ only in the state
                    // stored here, which decides whether CameraMoveCheck keeps following the face
                    // later.
                    _cameraState = CameraState.ZoomStay;
                    if (float.TryParse(data.Param1, out float _moving) && float.TryParse(data.Param2, out float _time1))
                    {
                        CameraMoveRun(_pos, _moving, _time1);
                    }
                    else
                    {
                        Debug.LogError("CameraMoveCmd() Param1 or Param2 에 입력이 잘못되었습니다.");
                    }
                    break;
                case "ZOOMMOVE":
                    _cameraState = CameraState.ZoomMove;
                    if (float.TryParse(data.Param1, out float _moving2) && float.TryParse(data.Param2, out float _time2))
                    {
                        CameraMoveRun(_pos, _moving2, _time2);
                    }
                    else
                    {
                        Debug.LogError("CameraMoveCmd() Param1 or Param2 에 입력이 잘못되었습니다.");
                    }
                    break;
                case "ZOOMOUT":
                    // ZOOMOUT reads only Param2, the time. Param1 is ignored.
                    if(float.TryParse(data.Param2, out float _time3))
                    {
                        CameraZoomOut(_time3);
                    }
                    else
                    {
                        Debug.LogError("CameraMoveCmd() Param2 에 입력이 잘못되었습니다.");
                    }
                    break;
                case "PINGPONG":
                    _cameraState = CameraState.None;
                    if (float.TryParse(data.Param1, out float _moving4) && float.TryParse(data.Param2, out float _time4))
                    {
                        CameraPingpong(_pos, _moving4, _time4);
                    }
                    else
                    {
                        Debug.LogError("CameraMoveCmd() Param1 or Param2 에 입력이 잘못되었습니다.");
                    }
                    break;

                default:
                    Debug.LogError("없는 카메라 이동 명령어 = " + data.Cmd);
                    break;
            }
        }
        else
        {
            if (data.Cmd.ToUpper() == "ZOOMOUT")
            {
                if (float.TryParse(data.Param2, out float _time))
                {
                    CameraZoomOut(_time);
                }
                else
                {
                    Debug.LogError("CameraMoveCmd() Param2 에 입력이 잘못되었습니다.");
                }
            }
            else
            {
                Debug.LogError("현재 화면에 없는 캐릭터에 대한 camera move : data.CharacterIdx = " + data.CharacterIndex);
            }
        }
    }

    /// <summary>
    /// Re-aims the pan at a new position only while the state is ZoomMove. It leaves any running
    /// zoom tween untouched, because the two-argument CameraMoveRun kills only position tweens.
    /// </summary>
    public void CameraMoveCheck(Vector2 pos, float time)
    {
        if(_cameraState == CameraState.ZoomMove)
        {
            CameraMoveRun(pos, time);
        }
    }

    /// <summary>
    /// Kills running size tweens first, so a new zoom replaces an old one instead of competing with
    /// it.
    /// </summary>
    void CameraMoveRun(Vector2 pos, float size, float time)
    {
        _mainCamera.DOKill();
        _subCamera.DOKill();

        // Smaller orthographic size means closer. A size of 100 tweens both cameras from their
        // current size to 740 - 100 = 640.
        _mainCamera.DOOrthoSize(CAMERA_DEFAULT_SIZE - size, time);
        _subCamera.DOOrthoSize(CAMERA_DEFAULT_SIZE - size, time);

        CameraMoveRun(pos, time);
    }

    /// <summary>
    /// Moves both camera objects to the same point. DOKill first stops earlier pans, so the newest
    /// target wins.
    /// </summary>
    void CameraMoveRun(Vector2 pos, float time)
    {
        _backgroundCamera.transform.DOKill();
        _characterCamera.transform.DOKill();
        // The target sits 180 units below the face and is capped at y = 230. A face at (120, 300)
        // gives (120, 120), and one at (120, 500) gives (120, 320), clamped to (120, 230). The
        // Vector2 converts to a Vector3 with z = 0.
        Vector2 _result = new Vector2(pos.x, pos.y - 180);
        if (_result.y > 230)
            _result.y = 230;
        _backgroundCamera.transform.DOLocalMove(_result, time);
        _characterCamera.transform.DOLocalMove(_result, time);
    }

    /// <summary>
    /// Zooms and pans toward the face over half the time, then back to default size and origin over
    /// the other half. Four separate sequences run in parallel.
    /// </summary>
    void CameraPingpong(Vector2 pos, float size, float time)
    {
        _mainCamera.DOKill();
        _subCamera.DOKill();
        _backgroundCamera.transform.DOKill();
        _characterCamera.transform.DOKill();

        Vector2 _result = new Vector2(pos.x, pos.y - 180);
        if (_result.y > 230)
            _result.y = 230;

        Sequence _mainCameraSizeSeq = DOTween.Sequence();

        // With size 100 and time 2, the main camera reaches 640 after 1 second and returns to 740
        // after 2 seconds.
        _mainCameraSizeSeq.Append(_mainCamera.DOOrthoSize(CAMERA_DEFAULT_SIZE - size, time / 2));
        _mainCameraSizeSeq.Append(_mainCamera.DOOrthoSize(CAMERA_DEFAULT_SIZE, time / 2));
        _mainCameraSizeSeq.Play();

        Sequence _subCameraSizeSeq = DOTween.Sequence();

        _subCameraSizeSeq.Append(_subCamera.DOOrthoSize(CAMERA_DEFAULT_SIZE - size, time / 2));
        _subCameraSizeSeq.Append(_subCamera.DOOrthoSize(CAMERA_DEFAULT_SIZE, time / 2));
        _subCameraSizeSeq.Play();

        Sequence _backgroundCameraMoveSeq = DOTween.Sequence();

        _backgroundCameraMoveSeq.Append(_backgroundCamera.transform.DOLocalMove(_result, time / 2));
        _backgroundCameraMoveSeq.Append(_backgroundCamera.transform.DOLocalMove(Vector2.zero, time / 2));
        _backgroundCameraMoveSeq.Play();

        Sequence _characterLayerCameraMoveSeq = DOTween.Sequence();

        _characterLayerCameraMoveSeq.Append(_characterCamera.transform.DOLocalMove(_result, time / 2));
        _characterLayerCameraMoveSeq.Append(_characterCamera.transform.DOLocalMove(Vector2.zero, time / 2));
        _characterLayerCameraMoveSeq.Play();
    }

    /// <summary>
    /// Resetting the state to None stops CameraMoveCheck from re-aiming afterwards. Size and
    /// position tweens are both killed and sent back to 740 and the origin over the same time.
    /// </summary>
    public void CameraZoomOut(float time)
    {
        _cameraState = CameraState.None;

        _mainCamera.DOKill();
        _subCamera.DOKill();
        _mainCamera.DOOrthoSize(CAMERA_DEFAULT_SIZE, time);
        _subCamera.DOOrthoSize(CAMERA_DEFAULT_SIZE, time);

        _backgroundCamera.transform.DOKill();
        _characterCamera.transform.DOKill();
        _backgroundCamera.transform.DOLocalMove(Vector2.zero, time);
        _characterCamera.transform.DOLocalMove(Vector2.zero, time);
    }
}
