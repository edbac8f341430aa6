/*
 * Drives the novel viewer's background layer: it loads and places background prefabs, slides them
 * with DOTween, fades an NGUI overlay, shows the episode title, spawns particle effects and
 * returns to the lobby scene. BackgroundCmd is the animated path. It sets _effectFlag and starts
 * one coroutine per command, and that coroutine clears the flag and calls _viewerScene.TurnEnd
 * when its timing ends, so commands arriving meanwhile are dropped. LoadRun is the instant path:
 * it rebuilds the same end state without tweens and never ends a turn. _bg and _bgImg hold the
 * current instance and its image and are shared across commands.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UniRx.Async;
using UnityEngine;

[RequireComponent(typeof(SceneChanger))]
public class BackgroundManager : MonoBehaviour
{
    [SerializeField]
    private ViewerScene _viewerScene;
    [SerializeField]
    private CameraManager _cameraManager;
    [SerializeField]
    private UISprite _fadeSprite;
    [SerializeField]
    private UILabel _bgEpisode;
    [SerializeField]
    private UILabel _bgTitle;
    [SerializeField]
    private UISprite _bgTitleSprite;
    [SerializeField]
    private TweenAlpha _twFade;
    [SerializeField]
    private TweenAlpha _twTitle;
    [SerializeField]
    private GameObject _fade2Obj;
    [SerializeField]
    private Animator _fade2Ani;
    [SerializeField]
    private GameObject _effectNode;
    [SerializeField]
    private GameObject _loadingNode;

    /// <summary>
    /// The current background instance; destroyed before each new one loads.
    /// </summary>
    private GameObject _bg = null;
    /// <summary>
    /// The scene object named backgroundImage, found after each load, which commands position and
    /// tween.
    /// </summary>
    private GameObject _bgImg = null;
    /// <summary>
    /// True while an animated command runs; BackgroundCmd ignores new commands until it is cleared
    /// again.
    /// </summary>
    private bool _effectFlag = false;
    /// <summary>
    /// Makes the title backing colour be read from the novel list only once.
    /// </summary>
    private bool _bgTitleColorSet = false;

    /// <summary>
    /// Maps asset name to the resource path recorded at preload; used for the duplicate check and
    /// for unloading.
    /// </summary>
    private Dictionary<string, string> _backgroundList = new Dictionary<string, string>();
    private Dictionary<string, string> _effectList = new Dictionary<string, string>();

    private SceneChanger _sceneChanger;

    /// <summary>
    /// This is the horizontal offset, in local units, for the off-centre start and end positions.
    /// </summary>
    public const float BackgroundX = 560f;
    /// <summary>
    /// Local z given to the image in every position this class sets.
    /// </summary>
    public const float BackgroundZ = 10f;

    private void Start()
    {
        // RequireComponent guarantees the SceneChanger exists; Init gives it the loading node
        // before any scene change made by this class.
        _sceneChanger = GetComponent<SceneChanger>();
        _sceneChanger.Init(_loadingNode);
    }

    /// <summary>
    /// Loads a background once per name and records its resource path so UnloadGameBackground can
    /// release it. The path is the lower-cased name under the prefab folder, e.g. "Forest" gives
    /// ".../prefab/forest". A null load records nothing, so a later call tries again.
    /// </summary>
    public async UniTask PreloadBackground(string assetName)
    {
        if (!_backgroundList.ContainsKey(assetName))
        {
            var obj = await NovelLoader.Instance.LoadBackgroundObjectAsync(assetName);
            if (obj != null)
                _backgroundList.Add(assetName, "novel/common/background/prefab/" + assetName.ToLower());
        }
    }

    /// <summary>
    /// Same caching as PreloadBackground, for effect prefabs under the effects folder.
    /// </summary>
    public async UniTask PreloadGameEffect(string assetName)
    {
        if (!_effectList.ContainsKey(assetName))
        {
            var obj = await NovelLoader.Instance.LoadGameEffectObject(assetName);
            if (obj != null)
                _effectList.Add(assetName, "novel/common/effects/" + assetName.ToLower());
        }
    }

    /// <summary>
    /// Releases every path recorded by the two preload methods and empties both maps, so a later
    /// preload loads the asset again.
    /// </summary>
    public void UnloadGameBackground()
    {
        foreach (KeyValuePair<string, string> keyValuePair in _backgroundList)
        {
            ResourceLoader.UnloadResource(keyValuePair.Value);
        }
        foreach (KeyValuePair<string, string> keyValuePair in _effectList)
        {
            ResourceLoader.UnloadResource(keyValuePair.Value);
        }

        _backgroundList.Clear();
        _effectList.Clear();
    }

    /// <summary>
    /// Applies a command instantly, without the tweens, fades or title timing of BackgroundCmd.
    /// Only INMOVE, INFADE and EFFECT ON take effect; EFFECT with any other Param1 does nothing.
    /// </summary>
    public void LoadRun(NovelData data)
    {
        UserNovel novel = UserManager.Instance.GetNovel(NovelLoader.Instance.GetNovelIndex(), false);
        string replaceText = DramaUtil.CharacterNameConversion(novel, data.Text);

        switch (data.Cmd.ToUpper())
        {
            case "INMOVE":
                _bgTitle.text = replaceText;
                StartCoroutine(LoadBackground(data));
                break;
            case "INFADE":
                _bgTitle.text = replaceText;
                StartCoroutine(LoadBackground(data));
                break;
            case "EFFECT":
                if(data.Param1.ToUpper() == "ON")
                {
                    // simulation true keeps EffectLoad from calling TurnEnd, matching the rest of
                    // this method.
                    EffectLoad(data.Asset, data.Param2, true);
                }
                break;
            default:
                Debug.LogError("LoadRun() Cmd 에러 : data.Cmd = " + data.Cmd);
                // Clears the busy flag so a following BackgroundCmd is not dropped.
                _effectFlag = false;
                break;
        }
    }

    /// <summary>
    /// Replaces the background and puts its image where the matching animated command would leave
    /// it. INMOVE LEFTTORIGHT lands at x = -560, where InMove's left-to-right sweep stops, and
    /// INFADE uses the same LEFT, RIGHT and CENTER positions as InFade.
    /// </summary>
    private IEnumerator LoadBackground(NovelData data)
    {
        if (_bg) Destroy(_bg);
        // Stops any running slide on the old image before it is replaced.
        if(_bgImg != null) _bgImg.transform.DOKill();

        yield return StartCoroutine(NovelLoader.Instance.LoadBackgroundObject(data.Asset, delegate (GameObject obj)
        {
            if (obj != null)
            {
                _bg = Instantiate<GameObject>(obj);

                _bg.transform.SetParent(gameObject.transform);
                
                // GameObject.Find searches the whole scene by name for an active object. If the
                // load yields null, _bg and _bgImg keep their previous references.
                _bgImg = GameObject.Find("backgroundImage");
            }
        }));

        if(_bgImg != null)
        {
            // SetParent keeps the world transform by default, which can change local scale;
            // resetting it to 1 makes the instance take the parent's scale.
            _bg.transform.localScale = new Vector3(1, 1, 1);
            _bgImg.transform.localPosition = new Vector3(0, 0, BackgroundZ);
            switch (data.Cmd.ToUpper())
            {
                case "INMOVE":
                    switch (data.Param1.ToUpper())
                    {
                        case "LEFTTORIGHT":
                            _bgImg.transform.localPosition = new Vector3(BackgroundX * -1, 0, BackgroundZ);
                            break;
                        case "RIGHTTOLEFT":
                            _bgImg.transform.localPosition = new Vector3(BackgroundX, 0, BackgroundZ);
                            break;
                        default:
                            Debug.LogError("BackgroundCmd() Param1 에러 : data.Param1 = " + data.Param1);
                            break;
                    }
                    break;
                case "INFADE":
                    switch (data.Param1.ToUpper())
                    {
                        case "LEFT":
                            _bgImg.transform.localPosition = new Vector3(BackgroundX, 0, BackgroundZ);
                            break;
                        case "RIGHT":
                            _bgImg.transform.localPosition = new Vector3(BackgroundX * -1, 0, BackgroundZ);
                            break;
                        case "CENTER":
                            _bgImg.transform.localPosition = new Vector3(0, 0, BackgroundZ);
                            break;
                        default:
                            _bgImg.transform.localPosition = new Vector3(0, 0, BackgroundZ);
                            Debug.LogError("BackgroundCmd() Param1 에러 : data.Param1 = " + data.Param1);
                            break;
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Entry point for animated commands. Each accepted command ends its turn, either from its
    /// coroutine or at once for an unknown command or EFFECT parameter. While _effectFlag is set, a
    /// call returns without ending a turn.
    /// </summary>
    public void BackgroundCmd(NovelData data)
    {
        if (_effectFlag)
            return;

        // The flag is set even when no colour was applied, so a missing or unparsable entry is not
        // retried.
        if(!_bgTitleColorSet)
        {
            TitleBgColorSet();
            _bgTitleColorSet = true;
        }

        UserNovel novel = UserManager.Instance.GetNovel(NovelLoader.Instance.GetNovelIndex(), false);
        string replaceText = DramaUtil.CharacterNameConversion(novel, data.Text);

        // Set before dispatch so the guard covers the started coroutine, which finishes on later
        // frames.
        _effectFlag = true;

        switch (data.Cmd.ToUpper())
        {
            case "INMOVE":
                // Indexes from 100 upward count as secret: 7 gives "EPISODE 7", and 100 gives
                // "SECRET EPISODE".
                if (data.EpisodeIndex < 100)
                {
                    _bgEpisode.text = string.Format("EPISODE {0}", data.EpisodeIndex);
                }
                else
                {
                    _bgEpisode.text = "SECRET EPISODE";
                }
                _bgTitle.text = replaceText;
                StartCoroutine(InMove(data.Asset, data.Param1, data.Param2));    // InMove( name, move val, color);
                break;
            case "INFADE":
                if (data.EpisodeIndex < 100)
                {
                    _bgEpisode.text = string.Format("EPISODE {0}", data.EpisodeIndex);
                }
                else
                {
                    _bgEpisode.text = "SECRET EPISODE";
                }
                _bgTitle.text = replaceText;
                StartCoroutine(InFade(data.Asset, data.Param1, data.Param2));    // InFade( name, pos val, color);
                break;
            case "OUTMOVE":
                StartCoroutine(OutMove(data.Param1, data.Param2));   // OutMove( move val, color);
                break;
            case "OUTFADE":
                StartCoroutine(OutFade(data.Param2));    // OutFade( color);
                break;
            case "OUTGRADIENT":
                StartCoroutine(OutGradient());      // OutGradient();
                break;
            case "BGMOVE":
                StartCoroutine(BgMove(data.Param1)); // BgMove( move val );
                break;
            case "EFFECT":
                if(data.Param1.ToUpper() == "ON")
                {
                    EffectLoad(data.Asset, data.Param2);
                }
                else if(data.Param1.ToUpper() == "OFF")
                {
                    EffectOff();
                }
                else
                {
                    // An EFFECT parameter other than ON or OFF changes nothing but still clears
                    // the flag and ends the turn.
                    _effectFlag = false;
                    _viewerScene.TurnEnd();
                }
                break;
            default:
                Debug.LogError("BackgroundCmd() Cmd 에러 : data.Cmd = " + data.Cmd);
                _effectFlag = false;
                _viewerScene.TurnEnd();
                break;
        }
    }

    /// <summary>
    /// Applies only the RGB of the novel's HTML colour string, e.g. "#336699" gives (0.2, 0.4, 0.6,
    /// 0.8). A missing entry or unparsable string leaves the sprite colour unchanged.
    /// </summary>
    private void TitleBgColorSet()
    {
        NovelListData novelList = NovelListTable.Instance.Get(NovelLoader.Instance.GetNovelIndex());
        if(novelList != null)
        {
            //RGB는 새로 넣은 값, alpha는 하드코딩 해 놓은 값
            Color color;
            if (ColorUtility.TryParseHtmlString(novelList.Color, out color))
            {
                _bgTitleSprite.color = new Color(color.r, color.g, color.b, 0.8f);
            }
        }
    }

    /// <summary>
    /// The overlay starts opaque in the chosen colour and the new background loads behind it and
    /// begins a 3 s eased sweep. After 0.2 s the overlay fades out over 1.8 s, while a non-empty
    /// title fades in for 0.8 s, holds, then fades out. The turn ends 3.0 s after loading (0.2 + 2
    /// + 0.8), as the sweep finishes.
    /// </summary>
    private IEnumerator InMove(string name, string move, string color) // name( asset ), move val, color
    {
        if (_bg) Destroy(_bg);
        // Hides the gradient overlay that OutGradient turns on, so it does not cover the new
        // background.
        if (_fade2Obj.activeSelf) _fade2Obj.SetActive(false);

        // Fade 컬러 설정
        switch (color.ToUpper())
        {
            // Any colour other than BLACK falls back to white; alpha 1 keeps the screen covered
            // while the background loads.
            case "WHITE": _twFade.gameObject.GetComponent<UISprite>().color = new Color(1, 1, 1, 1); break;
            case "BLACK": _twFade.gameObject.GetComponent<UISprite>().color = new Color(0, 0, 0, 1); break;
            default: _twFade.gameObject.GetComponent<UISprite>().color = new Color(1, 1, 1, 1); break;
        }

        // Title Alpha 초기화
        _twTitle.gameObject.GetComponent<UIWidget>().alpha = 0f;

        yield return StartCoroutine(NovelLoader.Instance.LoadBackgroundObject(name, delegate (GameObject obj)
        {
            if (obj != null)
            {
                _bg = Instantiate<GameObject>(obj);

                _bg.transform.SetParent(gameObject.transform); 
                _bgImg = GameObject.Find("backgroundImage");
            }
        }));

        if (_bgImg != null)
        {
            _bg.transform.localScale = new Vector3(1, 1, 1);
            _bgImg.transform.localPosition = new Vector3(0, 0, BackgroundZ);
            switch (move.ToUpper())
            {
                case "LEFTTORIGHT":
                    // LEFTTORIGHT eases the image from x = +560 to -560 over 3 s; RIGHTTOLEFT runs
                    // the mirror path from -560 to +560.
                    _bgImg.transform.localPosition = new Vector3(BackgroundX, 0, BackgroundZ);
                    _bgImg.transform.DOLocalMoveX(-BackgroundX, 3f).SetEase(Ease.OutCubic);
                    break;
                case "RIGHTTOLEFT":
                    _bgImg.transform.localPosition = new Vector3(BackgroundX * -1, 0, BackgroundZ);
                    _bgImg.transform.DOLocalMoveX(BackgroundX, 3f).SetEase(Ease.OutCubic);
                    break;
                default:
                    Debug.LogError("BackgroundCmd() Param1 에러 : data.Param1 = " + move);
                    break;
            }
        }

        // Fade 재생
        _twFade.from = 1;
        // Going from 1 to 0 clears the overlay; ResetToBeginning, called after the fields are set,
        // restarts the tween from its from value.
        _twFade.to = 0;
        _twFade.duration = 1.8f;
        _twFade.delay = 0.2f;
        _twFade.enabled = true;
        _twFade.ResetToBeginning();
        yield return new WaitForSeconds(0.2f);

        // 타이틀 재생
        if(!string.IsNullOrEmpty(_bgTitle.text))
        {
            if (!_twTitle.gameObject.activeSelf) _twTitle.gameObject.SetActive(true);
            _twTitle.from = 0;
            _twTitle.to = 1;
            _twTitle.duration = 0.8f;
            _twTitle.delay = 0;
            _twTitle.enabled = true;
            _twTitle.ResetToBeginning();
        }
        else
        {
            // An empty title hides the title object, but the waits below still run, so the turn
            // length stays the same.
            if (_twTitle.gameObject.activeSelf) _twTitle.gameObject.SetActive(false);
        }
        
        yield return new WaitForSeconds(2f);

        if (!string.IsNullOrEmpty(_bgTitle.text))
        {
            _twTitle.from = 1;
            _twTitle.to = 0;
            _twTitle.duration = 0.8f;
            _twTitle.delay = 0;
            _twTitle.enabled = true;
            _twTitle.ResetToBeginning();
        }
        yield return new WaitForSeconds(0.8f);

        // 턴 종료
        _effectFlag = false;
        _viewerScene.TurnEnd();
    }

    /// <summary>
    /// Like InMove but without a sweep. The image is placed at LEFT (+560), RIGHT (-560) or centre,
    /// the overlay clears over 1.2 s with no delay, and the title object is hidden rather than
    /// shown. The turn ends after 1 s of that fade.
    /// </summary>
    private IEnumerator InFade(string name, string pos, string color) // name( asset ), pos val, color
    {
        if (_bg) Destroy(_bg);
        if (_fade2Obj.activeSelf) _fade2Obj.SetActive(false);

        // Fade 컬러 설정
        switch (color.ToUpper())
        {
            case "WHITE": _twFade.gameObject.GetComponent<UISprite>().color = new Color(1, 1, 1, 1); break;
            case "BLACK": _twFade.gameObject.GetComponent<UISprite>().color = new Color(0, 0, 0, 1); break;
            default: _twFade.gameObject.GetComponent<UISprite>().color = new Color(1, 1, 1, 1); break;
        }

        // Title Alpha 초기화
        _twTitle.gameObject.GetComponent<UIWidget>().alpha = 0f;

        yield return StartCoroutine(NovelLoader.Instance.LoadBackgroundObject(name, delegate (GameObject obj)
        {
            if (obj != null)
            {
                _bg = Instantiate<GameObject>(obj);

                _bg.transform.SetParent(gameObject.transform);
                
                _bgImg = GameObject.Find("backgroundImage");
            }
        }));

        if (_bgImg != null)
        {
            _bg.transform.localScale = new Vector3(1, 1, 1);
            _bgImg.transform.localPosition = new Vector3(0, 0, BackgroundZ);
            switch (pos.ToUpper())
            {
                case "LEFT":  _bgImg.transform.localPosition = new Vector3(BackgroundX, 0, BackgroundZ); break;
                case "RIGHT":  _bgImg.transform.localPosition = new Vector3(BackgroundX * -1, 0, BackgroundZ); break;
                case "CENTER":  _bgImg.transform.localPosition = new Vector3(0, 0, BackgroundZ); break;
                default: _bgImg.transform.localPosition = new Vector3(0, 0, BackgroundZ);
                    Debug.LogError("BackgroundCmd() Param1 에러 : data.Param1 = " + pos); break;
            }
        }

        // Fade 재생
        _twFade.from = 1;
        _twFade.to = 0;
        _twFade.duration = 1.2f;
        _twFade.delay = 0;
        _twFade.enabled = true;
        _twFade.ResetToBeginning();
        
        if (_twTitle.gameObject.activeSelf) _twTitle.gameObject.SetActive(false);
        yield return new WaitForSeconds(1f);

        _effectFlag = false;
        // 턴 종료
        _viewerScene.TurnEnd();
    }

    /// <summary>
    /// Slides the current image without reloading it. Full sweeps between ±560 take 3 s and moves
    /// to or from centre take 1.5 s, and the wait matches the slide. For example, LEFTTOCENTER
    /// jumps to +560 and eases to 0 over 1.5 s before the turn ends.
    /// </summary>
    private IEnumerator BgMove(string move) // move val
    {
        // Stays 0 when there is no image or the direction is unknown, so the wait is zero seconds
        // and the turn ends on a following frame.
        float moveTime = 0;

        if (_bgImg != null)
        {
            _cameraManager.SetBlur(false);

            switch (move.ToUpper())
            {
                case "LEFTTORIGHT":
                    moveTime = 3f;
                    _bgImg.transform.localPosition = new Vector3(BackgroundX, 0, BackgroundZ);
                    _bgImg.transform.DOLocalMoveX(-BackgroundX, moveTime).SetEase(Ease.OutCubic);
                    break;
                case "RIGHTTOLEFT":
                    moveTime = 3f;
                    _bgImg.transform.localPosition = new Vector3(BackgroundX * -1, 0, BackgroundZ);
                    _bgImg.transform.DOLocalMoveX(BackgroundX, moveTime).SetEase(Ease.OutCubic);
                    break;
                case "LEFTTOCENTER":
                    moveTime = 1.5f;
                    _bgImg.transform.localPosition = new Vector3(BackgroundX, 0, BackgroundZ);
                    _bgImg.transform.DOLocalMoveX(0, moveTime).SetEase(Ease.OutCubic);
                    break;
                case "RIGHTTOCENTER":
                    moveTime = 1.5f;
                    _bgImg.transform.localPosition = new Vector3(BackgroundX * -1, 0, BackgroundZ);
                    _bgImg.transform.DOLocalMoveX(0, moveTime).SetEase(Ease.OutCubic);
                    break;
                case "CENTERTOLEFT":
                    moveTime = 1.5f;
                    _bgImg.transform.localPosition = new Vector3(0, 0, BackgroundZ);
                    _bgImg.transform.DOLocalMoveX(BackgroundX, moveTime).SetEase(Ease.OutCubic);
                    break;
                case "CENTERTORIGHT":
                    moveTime = 1.5f;
                    _bgImg.transform.localPosition = new Vector3(0, 0, BackgroundZ);
                    _bgImg.transform.DOLocalMoveX(BackgroundX * -1, moveTime).SetEase(Ease.OutCubic);
                    break;
                default:
                    Debug.LogError("BackgroundCmd() Param1 에러 : data.Param1 = " + move);
                    break;
            }
        }

        yield return new WaitForSeconds(moveTime);

        _effectFlag = false;
        // 턴 종료
        _viewerScene.TurnEnd();
    }

    /// <summary>
    /// Leaves the scene. The image sweeps for 3 s while the overlay, set to the chosen colour at
    /// alpha 0, rises to opaque over the same 3 s, so the screen is covered when the turn ends. The
    /// background instance stays until the next load destroys it.
    /// </summary>
    private IEnumerator OutMove(string move, string color) // move val, color
    {
        // Fade 컬러 설정
        switch (color.ToUpper())
        {
            case "WHITE": _twFade.gameObject.GetComponent<UISprite>().color = new Color(1, 1, 1, 0); break;
            case "BLACK": _twFade.gameObject.GetComponent<UISprite>().color = new Color(0, 0, 0, 0); break;
            default: _twFade.gameObject.GetComponent<UISprite>().color = new Color(1, 1, 1, 0); break;
        }

        if (_bgImg != null)
        {
            _cameraManager.SetBlur(false);
            switch (move.ToUpper())
            {
                case "LEFTTORIGHT":
                    _bgImg.transform.localPosition = new Vector3(BackgroundX, 0, BackgroundZ);
                    _bgImg.transform.DOLocalMoveX(-BackgroundX, 3f).SetEase(Ease.OutCubic);
                    break;
                case "RIGHTTOLEFT":
                    _bgImg.transform.localPosition = new Vector3(BackgroundX * -1, 0, BackgroundZ);
                    _bgImg.transform.DOLocalMoveX(BackgroundX, 3f).SetEase(Ease.OutCubic);
                    break;
                default:
                    Debug.LogError("BackgroundCmd() Param1 에러 : data.Param1 = " + move);
                    break;
            }
        }

        // Fade 재생
        _twFade.from = 0;
        _twFade.to = 1;
        _twFade.duration = 3f;
        _twFade.delay = 0;
        _twFade.enabled = true;
        _twFade.ResetToBeginning();
        yield return new WaitForSeconds(3f);

        _effectFlag = false;

        // 턴 종료
        _viewerScene.TurnEnd();
    }

    /// <summary>
    /// Covers the screen without moving the image. The overlay goes from transparent to opaque over
    /// 1.1 s after a 0.1 s delay, and the turn ends after 1 s, while the last 0.2 s of the fade is
    /// still running.
    /// </summary>
    private IEnumerator OutFade(string color) // color
    {
        // Fade 컬러 설정
        switch (color.ToUpper())
        {
            case "WHITE": _twFade.gameObject.GetComponent<UISprite>().color = new Color(1, 1, 1, 0); break;
            case "BLACK": _twFade.gameObject.GetComponent<UISprite>().color = new Color(0, 0, 0, 0); break;
            default: _twFade.gameObject.GetComponent<UISprite>().color = new Color(1, 1, 1, 0); break;
        }

        if (_bgImg != null)
        {
            _cameraManager.SetBlur(false);
        }

        // Fade 재생
        _twFade.from = 0;
        _twFade.to = 1;
        _twFade.duration = 1.1f;
        _twFade.delay = 0.1f;
        _twFade.enabled = true;
        _twFade.ResetToBeginning();
        yield return new WaitForSeconds(1f);

        _effectFlag = false;

        // 턴 종료
        _viewerScene.TurnEnd();
    }

    /// <summary>
    /// Plays the Fade_in state of the separate gradient overlay and ends the turn after that
    /// state's length, so the clip's length sets the turn length.
    /// </summary>
    private IEnumerator OutGradient()
    {
        if (!_fade2Obj.activeSelf) _fade2Obj.SetActive(true);
        gameObject.SetActive(true);
        _fade2Ani.Play("Fade_in");
        // Waits a frame so the animator has switched to Fade_in before its length is read.
        yield return null;
        float duration = _fade2Ani.GetCurrentAnimatorStateInfo(0).length;

        yield return new WaitForSeconds(duration);

        _effectFlag = false;
        // 턴 종료
        _viewerScene.TurnEnd();
    }

    /// <summary>
    /// Fades a black overlay from transparent to opaque over 2 s, then loads LobbyScene with
    /// PrepareGameScnene as its preparation step; GameBackLoad makes the same load with no fade.
    /// </summary>
    public IEnumerator GameEndFade()
    {
        _twFade.gameObject.GetComponent<UISprite>().color = new Color(0, 0, 0, 0);

        // Fade 재생
        _twFade.from = 0;
        _twFade.to = 1;
        _twFade.duration = 2f;
        _twFade.delay = 0;
        _twFade.enabled = true;
        _twFade.ResetToBeginning();
        yield return new WaitForSeconds(2f);

        _sceneChanger.ChangeSceneAsync("LobbyScene", PrepareGameScnene);
    }

    public void GameBackLoad()
    {
        _sceneChanger.ChangeSceneAsync("LobbyScene", PrepareGameScnene);
    }

    /// <summary>
    /// Runs during the scene change. When no secret episode was last read, the stored read line is
    /// recomputed from the novel table; the default network handler is then cleared, and after a 2
    /// s delay the method returns true.
    /// </summary>
    private async UniTask<bool> PrepareGameScnene()
    {
        var userNovel = UserManager.Instance.GetNovel(NovelLoader.Instance.GetNovelIndex(), false);
        //시크릿 에피소드를 읽을 당시에는 작품을 끝까지 읽었으므로 리드라인 값이 max가 된다.
        //하지만 추가된 시크릿 에피소드가 다 실패하고 본편에서 시작될 수 있으므로 
        //리드라인을 다시 계산해야 한다.
        if (userNovel.LastReadSecretEpisode == 0)
            UserManager.Instance.SetNovelReadLine(NovelLoader.Instance.GetNovelIndex(), NovelTable.Instance.GetReadLines(userNovel.ReadLine));

        PopupManager.Instance.ClearDefaultNetworkHandler();

        await UniTask.Delay(2000);

        return true;
    }

    /// <summary>
    /// Spawns an effect prefab under _effectNode at local origin and unit scale, on layer 8 down
    /// through its children. Effects pile up until EffectOff removes them. The flag is cleared and,
    /// unless simulation is set, the turn ends even when loading fails.
    /// </summary>
    private async UniTask EffectLoad(string name, string pos, bool simulation = false)
    {
        // Instantiate
        var obj = await NovelLoader.Instance.LoadGameEffectObject(name);

        if (obj != null)
        {
            GameObject effect = Instantiate<GameObject>(obj);
            effect.transform.SetParent(_effectNode.transform);
            effect.transform.localPosition = new Vector3(0, 0, 0);
            effect.transform.localScale = new Vector3(1, 1, 1);
            effect.layer = 8;
            NGUITools.SetChildLayer(effect.transform, 8);

            // Only direct children are checked. FRONT gives their particle renderers sorting order
            // 10 and any other value gives 1, so front effects draw above back ones in the same
            // sorting layer.
            for (int i = 0; i < effect.transform.childCount; i++)
            {
                GameObject particleObj = effect.transform.GetChild(i).gameObject;
                ParticleSystemRenderer particle = particleObj.GetComponent<ParticleSystemRenderer>();

                if(particle != null)
                {
                    if(pos.ToUpper() == "FRONT")
                    {
                        particle.sortingOrder = 10;
                    }
                    else
                    {
                        particle.sortingOrder = 1;
                    }
                }
            }
        }
        else
        {
            Debug.LogError("BackgroundManager EffectLoad() / name = " + name);
        }
        _effectFlag = false;
        if(!simulation) _viewerScene.TurnEnd();
    }

    /// <summary>
    /// Removes every spawned effect. Destroy is deferred to frame end, so each child is detached
    /// first to leave childCount at once, and walking from the last index down keeps the remaining
    /// indices valid.
    /// </summary>
    private void EffectOff()
    {
        if (_effectNode.transform.childCount > 0)
        {
            for (int i = _effectNode.transform.childCount - 1; 0 <= i; i--)
            {
                GameObject obj = _effectNode.transform.GetChild(i).gameObject;
                obj.transform.parent = null;
                Destroy(obj);
            }
        }
        _effectFlag = false;
        _viewerScene.TurnEnd();
    }
}
