/*
 * Runs the app's startup screen. Start sets up the singleton services and creates the intro panel,
 * then ShowLogoAsync loads the remote tables, checks the minimum app version, and either logs in
 * again with the last used method or shows the login buttons. After login, the terms popup appears
 * if agreement is needed, and GoNextScene then hands off to SceneChanger, which runs
 * PrepareNovelListScnene to load the store tables and preload lobby images before opening
 * NovelListScene. Two flags coordinate input: readyForUserAction lets the Android back key work
 * only once buttons or the terms popup are showing, and isSceneChangeStarted makes the scene
 * switch run once.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UniRx.Async;
using PaperPlaneTools;

/// <summary>
/// RequireComponent guarantees the GetComponent&lt;SceneChanger&gt;() call in Start finds a
/// component on this object.
/// </summary>
[RequireComponent(typeof(SceneChanger))]
public class LoadingScene : MonoBehaviour
{
    /// <summary>
    /// Parent for the intro panel, the terms popup, the popups shown through PopupManager and the
    /// touch effect, so it must be assigned in the inspector.
    /// </summary>
    [SerializeField]
    private GameObject uiRoot = null;
    [SerializeField]
    private GameObject introPanelPrefab = null;
    [SerializeField]
    private GameObject termsPopupPrefab = null;

    private IntroPanel introPanel = null;
    private SceneChanger sceneChanger = null;
    private TermsPopup termsPopup = null;

    /// <summary>
    /// True when no login method is stored. ShowLogoAsync then shows the panel with progress at
    /// once instead of first loading a random background.
    /// </summary>
    private bool isFirst = false;
    private Animator introAnimator = null;

    /// <summary>
    /// Set only in GoNextScene and never cleared here, so later start clicks and back key presses
    /// do nothing.
    /// </summary>
    private bool isSceneChangeStarted = false;
    private bool showExitPopup = false;
    
    /// <summary>
    /// True only while login buttons or the terms popup wait for input; the back key quit prompt
    /// checks it.
    /// </summary>
    private bool readyForUserAction = false;

    void Awake()
    {
        // ios 에서 framerate 60 fps 사용시 10분지나면 background에서 발열로 frame chop 이 발생. 당분간 50프레임 ios에서 사용.
        QualitySettings.vSyncCount = 0;
        // targetFrameRate only takes effect while vSyncCount is 0, so the order of these two lines
        // matters.
        Application.targetFrameRate = 50;
    }

    void Start()
    {
        // Singleton Manager Init
        Singleton<BuildVersionManager>.Instance.Init();
        Singleton<PushManager>.Instance.Init();
        Singleton<BranchManager>.Instance.Init();
        // Launch is called after Init on the same BranchManager instance.
        Singleton<BranchManager>.Instance.Launch();
        // Without the console instance, all Unity logging is turned off, including the Debug.Log
        // calls in this class.
        if (LunarConsolePlugin.LunarConsole.instance != null)
        {
            LunarConsolePlugin.LunarConsole.SetConsoleEnabled(GameConfig.Instance.USE_LOG_CONSOLE);

        }
        else
        {
            Debug.unityLogger.logEnabled = false;
        }

        TestVars.forceErrorCode.IntValue = 0;

        OptionData.Instance.Init();
        // This handler is cleared again in PrepareNovelListScnene before the store tables load.
        PopupManager.Instance.SetDefaultNetworkHandler(this.uiRoot);

        // IntroPanel 생성
        var obj = NGUITools.AddChild(this.uiRoot, this.introPanelPrefab);
        this.introPanel = obj.GetComponent<IntroPanel>();

        this.sceneChanger = GetComponent<SceneChanger>();
        this.sceneChanger.Init(this.uiRoot);

        this.introAnimator = this.introPanel.gameObject.GetComponent<Animator>();
        // The panel stays hidden until ShowLogoAsync chooses which path to take.
        this.introPanel.gameObject.SetActive(false);

        this.introPanel.onStartClick = this.GoNextScene;

        // 처음 로그인인지 체크
        this.isFirst = (Singleton<UserManager>.Instance.GetLastLoginMethod() == LoginMethod.None);

        // Not awaited: Start returns while the tables load, and the rest of the flow runs on later
        // frames.
        this.ShowLogoAsync();

        TouchEffect.SetParent(this.uiRoot);
    }

    // Update is called once per frame
    void Update()
    {
        // Android Back Key 처리
        if (Application.isEditor || Application.platform == RuntimePlatform.Android)
        {
            // The checks run in order: open exit prompt, scene change, closing the top popup, then
            // readiness. A popup can therefore be closed with the back key even while loading.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // 종료 팝업이 호출된 상태에서 Back Key 외 처리
                if (showExitPopup == true)
                {
                    return;
                }

                // 씬 전환 중에는 Back Key 처리를 하지 않음
                if (this.isSceneChangeStarted == true)
                {
                    return;
                }

                // Popup이 떠있으면 Popup Hide && Cancel 처리
                if (PopupManager.Instance.HideLastPopup())
                {
                    return;
                }
                
                // 로딩 중에는 Back Key 처리를 하지 않음.
                if (readyForUserAction == false)
                {
                    return;
                }

                // 게임 종료
                PopupManager.Instance.ShowConfirmPopup(this.uiRoot, LocaleTable.GetString("quit_confirm"), (bool isYes) =>
                {
                    // The flag is reset for both answers, so a later press can ask again.
                    if (isYes)
                    {
                        Debug.Log("Quit");
                        Application.Quit();
                    }
                    
                    showExitPopup = false;
                });
            }
        }
    }

    void OnDestroy()
    {
    }

    // 게임시작 버튼 클릭
    private void GoNextScene()
    {
        // Guards against a second call from the start button, the terms popup or the automatic
        // login path.
        if (isSceneChangeStarted == true)
        {
            return;
        }

        // 화면씬 시작
        this.readyForUserAction = false;
        this.isSceneChangeStarted = true;
        this.introPanel.StartProgress();
        // SceneChanger runs PrepareNovelListScnene as part of this change; the scene name must
        // match a scene in the build.
        this.sceneChanger.ChangeSceneAsync("NovelListScene", this.PrepareNovelListScnene);
    }

    // Table 로딩중 네트워크 오류 알림 및 종료 처리
    private void ShowTableNetworkError(Action onClick)
    {
        // The table loaders supply onClick, which runs when the notice is dismissed.
        PopupManager.Instance.ShowNoticePopup(
            this.uiRoot,
            LocaleTable.GetString("error_disconnect"),
            onClick
        );
    }
    
    // 테이블 로딩
    private async UniTask<bool> LoadTables()
    {
        // Asset bundles are set up before any table loads.
        await ResourceLoader.InitAssetBundleAsync();
        
        // Handlers are set before Init and Load so that failures during loading raise the
        // disconnect notice.
        Singleton<MetaLoader>.Instance.SetErrorHandler(this.ShowTableNetworkError);
        Singleton<ConfigTable>.Instance.SetErrorHandler(this.ShowTableNetworkError);
        Singleton<DocListTable>.Instance.SetErrorHandler(this.ShowTableNetworkError);
        Singleton<NovelListTable>.Instance.SetErrorHandler(this.ShowTableNetworkError);
        Singleton<LocaleTable>.Instance.SetErrorHandler(this.ShowTableNetworkError);

        Singleton<MetaLoader>.Instance.Init();
        TableResult result = await Singleton<MetaLoader>.Instance.Load(false);
        if (!TableResultHelper.IsSuccess(result))
        {
            // meta table 로딩 실패는 무시하고 계속 진행
        }
        
        // The document list is required: if it fails, the method returns false before the other
        // three tables start.
        result = await Singleton<DocListTable>.Instance.Load();
        if (!TableResultHelper.IsSuccess(result))
        {
            return false;
        }

        // The three tables load at the same time. WhenAll waits for all of them, and the result is
        // true only if every one succeeded.
        var tasks = new List<UniTask<TableResult>>
        {
            Singleton<NovelListTable>.Instance.LoadTable(),
            Singleton<LocaleTable>.Instance.LoadTable(),
            Singleton<ConfigTable>.Instance.LoadTable(),
        };
        var results = await UniTask.WhenAll(tasks);

        return results.All(x => TableResultHelper.IsSuccess(x));
    }

    // 로고 이미지 표시
    private async UniTask ShowLogoAsync()
    {
        // 테이블 다운로드
        var task = this.LoadTables();
        var isSuccess = false;
        // IsCompleted is read right after the call, so it is true only if LoadTables finished
        // synchronously. Returning users whose tables are still pending also take the
        // immediate-progress branch.
        if (isFirst == true || task.IsCompleted == false)
        {
            // 다이얼로그 오픈후 다음 버튼 준비 완료시 표시
            this.introPanel.gameObject.SetActive(true);
            this.introPanel.StartProgress();
            isSuccess = await task;
            if (isSuccess == false)
            {
                Debug.LogError("Table Loading Fail");
                // On failure the panel stays up with progress running and no retry starts here;
                // the table error handlers show the notice.
                return;
            }
        }
        else
        {
            isSuccess = await task;
            if (isSuccess == false)
            {
                Debug.LogError("Table Loading Fail");
                return;
            }

            // 랜덤 배경 선택
            int[] indexList = new int[] { 1, 2, 5, 6, 7, 11 };
            // Range with ints excludes the max, so idx is 0 to 5; for example, idx 2 picks novel
            // 5. If Get returns null, the panel is shown without loading that background.
            var idx = UnityEngine.Random.Range(0, indexList.Length);
            var novelData = Singleton<NovelListTable>.Instance.Get(indexList[idx]);
            if (novelData != null)
            {
                await this.introPanel.LoadResourcesAsync(novelData);
            }

            this.introPanel.gameObject.SetActive(true);
        }

        // pop-up open 애니메이션 종료 대기
        await UniTask.WaitWhile(() => introAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f);

        // 애니메이션 최소 출력 시간 체크
        var loadingStartTime = Time.realtimeSinceStartup;
        
        // 테이블 로딩이 완료되면 User Data 초기화
        Singleton<UserManager>.Instance.Init();
        
        //app version 체크
        if (Application.platform == RuntimePlatform.Android)
        {
            // If the build is older than the configured minimum, the forced update alert opens the
            // store and this flow stops here for good.
            if (Singleton<BuildVersionManager>.Instance._androidBuildVersion < ConfigTable.AosMinVersion)
            {
                this.introPanel.StopProgress();
                RateBox.Instance.Init(RateBox.GetStoreUrl("YOUR_APPLE_APP_ID", "YOUR_ANDROID_PACKAGE_NAME"), null, null, null);
                Debug.Log("rate url = " + RateBox.Instance.RateUrl);
                Alert forceUpdateAlert = new Alert(LocaleTable.GetString("force_update_title"),
                    LocaleTable.GetString("force_update_text"));
                forceUpdateAlert.SetPositiveButton(LocaleTable.GetString("common_popup_ok"),
                    () => { Application.OpenURL(RateBox.Instance.RateUrl); });
                forceUpdateAlert.Show();
                return;
            }
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            // Same forced update path as Android, using the iOS minimum.
            if (Singleton<BuildVersionManager>.Instance._iosBuildVersion < ConfigTable.IosMinVersion)
            {
                this.introPanel.StopProgress();
                RateBox.Instance.Init(RateBox.GetStoreUrl("YOUR_APPLE_APP_ID", "YOUR_ANDROID_PACKAGE_NAME"), null, null, null);
                Debug.Log("rate url = " + RateBox.Instance.RateUrl);
                Alert forceUpdateAlert = new Alert(LocaleTable.GetString("force_update_title"),
                    LocaleTable.GetString("force_update_text"));
                forceUpdateAlert.SetPositiveButton(LocaleTable.GetString("common_popup_ok"),
                    () => { Application.OpenURL(RateBox.Instance.RateUrl); });
                forceUpdateAlert.Show();
                return;
            }
        }

        // 정상 로그인이 되었는지 체크
        // 첫 로그인이면 로그인 선택
        // 이전 로그인 정보가 있으면 해당 계정으로 다시 로그인 시도
        var loginMethod = Singleton<UserManager>.Instance.GetLastLoginMethod();
        Debug.Log("Last login method " + loginMethod);
        // With no stored method, progress stops and the user chooses from the login buttons.
        if (loginMethod == LoginMethod.None)
        {
            this.introPanel.StopProgress();
            this.ShowButtons();
        }
        else
        {
            //마지막 로그인 방식으로 로그인 시도
            isSuccess = ErrorCodeHelper.IsSuccess(await Singleton<UserManager>.Instance.Login(loginMethod, true));
            // On failure the flow falls back to the manual login buttons.
            if (isSuccess == false)
            {
                Debug.LogError("Login Error");

                // 로그인 버튼 표시
                this.introPanel.StopProgress();
                this.ShowButtons();
                return;
            }

            // 사용자 입력 방지
            this.readyForUserAction = false;

            // 로그인 버튼 숨김
            this.introPanel.HideLoginButtons();

            DoAfterLogin();

            // 로딩 최소 시간 체크
            var animDelay = 1.0f - (Time.realtimeSinceStartup - loadingStartTime);
            if (animDelay > 0.0f)
            {
                var delay = (int)(animDelay * 1000);
                await UniTask.Delay(delay);
            }

            // 약관 동의 체크
            if (Singleton<UserManager>.Instance.IsAgreeNeeded())
            {
                this.introPanel.StopProgress();
                this.ShowTermsPoup();
            }
            else
            {
                this.GoNextScene();
            }
        }
    }

    /// <summary>
    /// Does nothing unless TestVars.useApiServer is true.
    /// </summary>
    private void DoAfterLogin()
    {
        //log event - Login
        if (TestVars.useApiServer == true)
        {
            Singleton<BranchManager>.Instance.Login(Singleton<UserManager>.Instance.UID);
            Singleton<BranchManager>.Instance.SendEvent("Login");

            // Clears this object's console actions before registering the UID action, so repeated
            // logins do not stack duplicates.
            LunarConsolePlugin.LunarConsole.UnregisterAllActions(this);

            if (LunarConsolePlugin.LunarConsole.instance != null)
            {
                LunarConsolePlugin.LunarConsole.RegisterAction("UID: " + Singleton<UserManager>.Instance.UID,
                    () =>
                    {
                        Debug.Log(string.Format("UID: {0}", Singleton<UserManager>.Instance.UID));
                        Debug.Log(string.Format("Device ID: {0}", Singleton<UserManager>.Instance.GetDeviceId()));
                    });
            }
            
            Singleton<UserManager>.Instance.LoadTotalLines();
            Singleton<UserManager>.Instance.LoadReadLines();
        }
    }

    // 로그인 버튼 표시
    private void ShowButtons()
    {
        // 사용자 입력 허용
        this.readyForUserAction = true;

        // Assigned every time ShowButtons runs, replacing the earlier handler. On failure the
        // buttons stay usable and readyForUserAction stays true; only ErrorCode.Fail shows a
        // notice, and other failure codes return silently.
        this.introPanel.onLoginClick = async (LoginMethod _loginMethod) =>
        {
            // 로그인 처리
            var result = await Singleton<UserManager>.Instance.Login(_loginMethod, false);
            if (ErrorCodeHelper.IsSuccess(result) == false)
            {
                Debug.LogError("Login Error");
                if (result == ErrorCode.Fail)
                {
                    PopupManager.Instance.ShowNoticePopup(
                            this.uiRoot,
                        LocaleTable.GetString("error_login")
                        );
                }
                return;
            }

            // 사용자 입력 방지
            this.readyForUserAction = false;

            // 로그인 버튼 숨김
            this.introPanel.HideLoginButtons();

            DoAfterLogin();
            
            // 약관 동의 체크
            if (Singleton<UserManager>.Instance.IsAgreeNeeded() == true)
            {
                this.ShowTermsPoup();
            }
            else
            {
                this.GoNextScene();
            }
        };

        // ios로그인 버튼에 apple계정 로그인 버튼 추가. ios에서만 apple login 버튼 오픈.
        if (Application.platform == RuntimePlatform.Android)
        {
            // Android enables all four button flags, iOS clears the second, and every other
            // platform keeps only the first.
            this.introPanel.SetLoginButtons(true, true, true, true);
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            this.introPanel.SetLoginButtons(true, false, true, true);
        }
        else
        {
            // 버튼에서 비회원 로그인 버튼 삭제
            this.introPanel.SetLoginButtons(true, false, false, false);
        }
    }

    /// <summary>
    /// The error handlers are set only for this load and removed afterwards. StoreUtil is
    /// initialized only if both tables succeed; a failure does not stop the scene change.
    /// </summary>
    private async UniTask InitStore()
    {
        Singleton<ShopTable>.Instance.SetErrorHandler(this.ShowTableNetworkError);
        Singleton<EventGroupTable>.Instance.SetErrorHandler(this.ShowTableNetworkError);
        var tasks = new List<UniTask<TableResult>>
        {
            Singleton<ShopTable>.Instance.LoadTable(),
            Singleton<EventGroupTable>.Instance.LoadTable()
        };
        
        var results = await UniTask.WhenAll(tasks);
        var tableSuccess = results.All(x => TableResultHelper.IsSuccess(x));
        if (tableSuccess)
        {
            Singleton<StoreUtil>.Instance.Init();
        }
        
        Singleton<ShopTable>.Instance.SetErrorHandler(null);
        Singleton<EventGroupTable>.Instance.SetErrorHandler(null);
    }

    // 약관 팝업 표시
    private void ShowTermsPoup()
    {
        // 사용자 입력 허용
        this.readyForUserAction = true;

        // The popup is created under uiRoot, and its start callback leads into GoNextScene.
        var obj = NGUITools.AddChild(this.uiRoot, this.termsPopupPrefab);
        this.termsPopup = obj.GetComponent<TermsPopup>();
        this.termsPopup.onStart = this.GoNextScene;
        this.termsPopup.ShowTermsPopup();
    }

    //NovelList Scene 로딩 준비
    private async UniTask<bool> PrepareNovelListScnene()
    {
        // Cleared before the store load, so table errors from here on go only to the handlers that
        // InitStore sets.
        PopupManager.Instance.ClearDefaultNetworkHandler();
        await InitStore();

        var tasks = new List<UniTask>();

        // Novels with a positive BannerOrder get their banner texture preloaded, plus their title
        // when TitleImage is not empty.
        foreach (var data in Singleton<NovelListTable>.Instance.Data)
        {
            if (data.BannerOrder > 0)
            {
                // Banner Image 미리 로딩
                tasks.Add(ResourceLoader.LoadResourceAync<Texture2D>("lobby/banner/lobby", data.BannerImage));
                if (string.IsNullOrEmpty(data.TitleImage) == false)
                {
                    // Title Image 미리 로딩
                    tasks.Add(Singleton<NovelLoader>.Instance.LoadTitle(data));
                }
            }
        }

        // NovelBookImg_prefab 미리 로딩
        tasks.Add(ResourceLoader.LoadResourceAync<GameObject>("lobby/atlas", "UI_NovelBookImg_prefab"));

        // Waits for every preload; the method then returns true whatever the table or image
        // results.
        await UniTask.WhenAll(tasks);

        return true;
    }
}
