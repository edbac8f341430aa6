using System;
using System.Collections;
using DG.Tweening;
using UniRx.Async;
using UnityEngine;

/// <summary>
/// 인트로 페이지 패널
/// </summary>
public class IntroPanel : MonoBehaviour
{
    [SerializeField] private UIGrid buttonsGrid;
    [SerializeField] private GameObject guestButton;
    [SerializeField] private GameObject facebookButton;
    [SerializeField] private GameObject googleButton;
    [SerializeField] private GameObject naverButton;
    [SerializeField] private GameObject startButton;
    [SerializeField] private GameObject titleObj;
    [SerializeField] private UISlider progressSlider;

    private int progress = 0;
    private Coroutine updateCoroutine = null;

    [SerializeField] private UITexture titleTexture;
    [SerializeField] private UITexture bgTexture;

    public delegate void OnButtonClick();
    public OnButtonClick onStartClick;

    public delegate void OnLoginClick(LoginMethod loginMethod);
    public OnLoginClick onLoginClick;

    /// <summary>
    /// The start button, login grid and progress bar stay hidden until callers reveal them.
    /// </summary>
    private void Awake()
    {
        // 시작 버튼 숨김
        startButton.SetActive(false);

        // 버튼 그리드 숨김
        buttonsGrid.gameObject.SetActive(false);

        // 진행 표시줄 숨김
        progressSlider.gameObject.SetActive(false);
    }

    private void Update()
    {

    }

    /// <summary>
    /// 리소스 불러오기
    /// </summary>
    public async UniTask<bool> LoadResourcesAsync(NovelListData novelListData)
    {
        // 기존 텍스쳐 지우기
        titleTexture.mainTexture = null;
        bgTexture.mainTexture = null;

        // 새 타이틀 텍스처, 배경 텍스처 읽어오기
        UniTask<Texture2D> titleTask = Singleton<NovelLoader>.Instance.LoadTitle(novelListData);
        UniTask<Texture2D> bgTask = Singleton<NovelLoader>.Instance.LoadTitleBg(novelListData);

        // WhenAll returns results in array order, so [0] is the title and [1] the background; both
        // loads finish before either is applied.
        var results = await UniTask.WhenAll(new UniTask<Texture2D>[] { titleTask, bgTask });
        // A null texture leaves that slot cleared, and its object's active state is left as it
        // was.
        if (results[0] != null)
        {
            titleTexture.mainTexture = results[0];
            titleTexture.gameObject.SetActive(true);
        }
        if (results[1] != null)
        {
            bgTexture.mainTexture = results[1];
            bgTexture.gameObject.SetActive(true);
        }
        return true;
    }

    /// <summary>
    /// 로그인 버튼들을 보여준다.
    /// </summary>
    public void SetLoginButtons(bool guest, bool google, bool facebook, bool naver)
    {
        guestButton.SetActive(guest);

        googleButton.SetActive(google);
        facebookButton.SetActive(facebook);
        naverButton.SetActive(naver);

        // The grid is shown only if at least one login option is enabled.
        buttonsGrid.gameObject.SetActive(guest || google || facebook || naver);

        // Lay the grid out again after changing which buttons are active.
        buttonsGrid.Reposition();

        // 타이틀 숨김
        titleObj.SetActive(false);
    }

    /// <summary>
    /// 로그인 버튼들을 숨긴다.
    /// </summary>
    public void HideLoginButtons()
    {
        buttonsGrid.gameObject.SetActive(false);

        // 타이틀 보여줌
        titleObj.SetActive(true);
    }

    /// <summary>
    /// 방문자 로그인 버튼 클릭
    /// </summary>
    public void OnGuestClick()
    {
        // The handler runs before the analytics event; with no handler, only the event is sent.
        onLoginClick?.Invoke(LoginMethod.Guest);
        Singleton<BranchManager>.Instance.SendSelectLoginEvent("guest");
    }

    /// <summary>
    /// 페이스북 로그인버튼 클릭
    /// </summary>
    public void OnFacebookClick()
    {
        onLoginClick?.Invoke(LoginMethod.Facebook);
        Singleton<BranchManager>.Instance.SendSelectLoginEvent("facebook");
    }

    /// <summary>
    /// 구글 로그인 버튼 클릭
    /// </summary>
    public void OnGoogleClick()
    {
        onLoginClick?.Invoke(LoginMethod.Google);
        Singleton<BranchManager>.Instance.SendSelectLoginEvent("google");
    }

    /// <summary>
    /// 네이버 로그인 버튼 클릭
    /// </summary>
    public void OnNaverClick()
    {
        onLoginClick?.Invoke(LoginMethod.Naver);
        Singleton<BranchManager>.Instance.SendSelectLoginEvent("naver");
    }

    /// <summary>
    /// 시작 버튼 클릭
    /// </summary>
    public void OnStartClick()
    {
        onStartClick?.Invoke();
    }

    /// <summary>
    /// 터치투스타트 버튼 활성화 수행
    /// </summary>
    public void OnReady()
    {
        startButton.SetActive(true);
    }

    /// <summary>
    /// 진행 표시줄 시작
    /// </summary>
    public void StartProgress()
    {
        // 진행 표시줄 보여줌
        progressSlider.gameObject.SetActive(true);

        // 진행 상태가 없으면 초기화
        if (progress == 0)
        {
            // The first start shows 5% instead of an empty bar; a later start continues from the
            // stored value.
            SetProgress(5);
        }

        // 진행 표시줄 애니메이트 시작
        if (updateCoroutine != null) StopCoroutine(updateCoroutine);
        updateCoroutine = StartCoroutine(ProgressUpdate());
    }

    /// <summary>
    /// 진행 표시줄 정지
    /// </summary>
    public void StopProgress()
    {
        // 진행 표시줄 숨김
        progressSlider.gameObject.SetActive(false);
    }

    /// <summary>
    /// 진행 표시줄 세팅
    /// </summary>
    private void SetProgress(int perc)
    {
        // Only the upper bound is clamped.
        if (perc > 100)
        {
            perc = 100;
        }
        // 진행 표시줄 값 설정
        progress = perc;
        // The slider takes 0–1, e.g. 40 becomes 0.4.
        progressSlider.value = perc / 100f;
    }

    /// <summary>
    /// 진행 상태 업데이트
    /// </summary>
    private IEnumerator ProgressUpdate()
    {
        // This loop never ends on its own; it is stopped in OnDestroy.
        while (true)
        {
            // 진행 표시줄이 숨김상태이면 업데이트 하지 않음
            if (progressSlider.gameObject.activeSelf)
            {
                // The bar advances only while the slider is active, so StopProgress pauses it and
                // keeps the value for the next StartProgress.
                progress += 2;
                // The bar wraps rather than stopping: 100 + 2 = 102 resets to 0, so one full sweep
                // takes about 50 ticks of 0.1s, about 5 seconds.
                if (progress > 100)
                {
                    progress = 0;
                }
                SetProgress(progress);
            }
            yield return new WaitForSeconds(0.1f);
        }
    }

    private void OnDestroy()
    {
        if (updateCoroutine != null)
        {
            StopCoroutine(updateCoroutine);
        }
    }
}
