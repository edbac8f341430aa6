/*
 * Loads a gallery picture prefab asynchronously into a full-screen viewer, fits it to the screen
 * and plays entry and exit animator clips. Callers set the data, then await Show. Show returns
 * false if the viewer is not idle or the load yields nothing. Hide plays the exit clip, and a
 * coroutine later destroys the picture and deactivates the panel. The close button fades out two
 * seconds after it appears and again after each screen tap.
 */
using DG.Tweening;
using System.Collections;
using System.Linq;
using UnityEngine;

using UniRx.Async;

/// <summary>
/// Full-screen viewer for one gallery picture. State moves Hide to Show on Show() (back to Hide if
/// the picture fails to load), Show to Hiding on Hide(), and back to Hide once the close clip has played.
/// </summary>
public class PictureFullPanel : MonoBehaviour
{
    [SerializeField] private GameObject contentRoot;
    [SerializeField] private Animator animator;
    [SerializeField] private GameObject closeButton;
    [SerializeField] private FullResizer fullResizer;

    public delegate void OnButtonClick();
    public OnButtonClick onClose;

    private GalleryData galleryData;
    private GameObject galleryObj;
    private Tweener tweener;

    private enum State
    {
        Hide,
        Show,
        Hiding,
        Destroyed,
    }
    State state = State.Hide;
    public bool IsShow { get { return state == State.Show; } }

    public void SetData(GalleryData data)
    {
        galleryData = data;
    }

    async UniTask<bool> LoadResourceAsync()
    {
        // The prefab is looked up by the row's GalleryImage name through the novel loader.
        GameObject prefab = await Singleton<NovelLoader>.Instance.LoadEventObject(galleryData.GalleryImage);
        if (prefab != null)
        {
            closeButton.SetActive(true);
            SetCloseButtonTween();

            contentRoot.SetActive(true);
            galleryObj = NGUITools.AddChild(contentRoot, prefab);
            if (galleryObj != null)
            {
                // The panel was deactivated in Show, so nothing is visible until the loaded
                // content is in place.
                gameObject.SetActive(true);

                UITexture texture = galleryObj.GetComponent<UITexture>();
                fullResizer.ResizeContent(texture);
                string clipName = "Popup_EventScene_in";
                animator.Play(clipName);
                AnimationClip clip = animator.runtimeAnimatorController.animationClips.First(x => x.name == clipName);
                float duration = clip ? clip.length : 0.33f;
                // Gyro turns on only after the entry clip has played. The 0.33 s default is used
                // when the found clip is null.
                StartCoroutine(EnableGyro(duration));
            }
            return true;
        }
        // A failed load returns the viewer to Hide so a later Show can try again.
        state = State.Hide;
        return false;
    }

    IEnumerator EnableGyro(float duration)
    {
        yield return new WaitForSeconds(duration);

        fullResizer.EnableGyro(true);
    }

    public async UniTask<bool> Show()
    {
        // Rejects a call while a picture is loading, showing or closing, which stops double opens.
        if (state != State.Hide)
            return false;

        gameObject.SetActive(false);
        contentRoot.SetActive(false);
        closeButton.SetActive(false);

        state = State.Show;

        return await LoadResourceAsync();
    }

    /// <summary>
    /// There is no state check here. Setting Hiding at once makes IsShow false before the exit clip
    /// starts.
    /// </summary>
    public void Hide()
    {
        state = State.Hiding;
        fullResizer.EnableGyro(false);
        closeButton.SetActive(false);

        string clipName = "Popup_EventScene_out";
        animator.Play(clipName);
        AnimationClip clip = animator.runtimeAnimatorController.animationClips.First(x => x.name == clipName);
        float duration = clip ? clip.length : 0.33f;
        StartCoroutine(_Hide(duration));
    }

    void HideParticles()
    {
        ParticleSystem[] psArr = contentRoot.GetComponentsInChildren<ParticleSystem>();
        if (psArr != null)
        {
            for (int i = 0; i < psArr.Length; i++)
            {
                ParticleSystem ps = psArr[i];
            }
        }
    }

    /// <summary>
    /// Only after the exit clip has played is the picture destroyed and the state reset to Hide,
    /// which lets Show be accepted again.
    /// </summary>
    IEnumerator _Hide(float duration)
    {
        yield return new WaitForSeconds(duration);

        CleanUp();
        gameObject.SetActive(false);
        state = State.Hide;
    }

    public void CleanUp()
    {
        if (galleryObj != null)
            Destroy(galleryObj);
    }

    public void OnCloseClick()
    {
        onClose?.Invoke();
    }

    public void OnScreenClick()
    {
        SetCloseButtonTween();
    }

    /// <summary>
    /// Kills any running fade so only one fade drives the alpha. It then shows the button fully,
    /// and after 2 s fades it to 0 over 1 s.
    /// </summary>
    void SetCloseButtonTween()
    {
        UIWidget closeWidget = closeButton.GetComponent<UIWidget>();
        if (closeWidget != null)
        {
            if (tweener != null)
            {
                tweener.Kill();
            }
            closeWidget.alpha = 1.0f;
            tweener = DOTween.To((float alpha) =>
            {
                closeWidget.alpha = alpha;
            }, 1.0f, 0.0f, 1.0f).SetDelay(2.0f);
        }
    }
}
