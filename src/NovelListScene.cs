/*
 * Drives the novel list screen. Start builds every panel and popup under uiRoot from prefabs,
 * wires the top panel buttons and begins loading the tables that fill the list. Picking a novel
 * stores its index and data and opens the info popup, whose start action runs GoLobbyScene.
 * GoLobbyScene changes scene through SceneChanger, with PrepareLobbyScnene opening the novel on
 * the server and loading title art first. isSceneChangeStarted is shared state: it blocks a second
 * scene change, back-key handling and table refreshes while a change runs. Update handles the
 * Android/editor back key by closing the topmost open UI and drives scroll checks each frame.
 */
using System.Collections.Generic;
using System.Linq;
using UniRx.Async;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Guarantees the GetComponent&lt;SceneChanger&gt; call in Start finds a component.
/// </summary>
[RequireComponent(typeof(SceneChanger))]
public class NovelListScene : MonoBehaviour
{
    // linkedPrefab
    [SerializeField]
    GameObject uiRoot;

    [SerializeField]
    GameObject topPanelPrefab;

    [SerializeField]
    GameObject novelListPanelPrefab;

    [SerializeField]
    GameObject novelInfoPopupPrefab;

    [SerializeField]
    GameObject shopPanelPrefab;

    [SerializeField]
    GameObject configPopupPrefab;

    [SerializeField]
    GameObject fadePanelPrefab;

    [SerializeField]
    GameObject novelResetPrefab;

    // variables
    TopPanel topPanel;
    NovelInfoPopup novelInfoPopup;
    NovelListPanel novelListPanel;
    ShopPanel shopPanel;
    ConfigPopup configPopup;
    FadePanel fadePanel;
    /// <summary>
    /// Created only in ShowResetPopup, so it stays null until then; Update checks for null before
    /// reading IsShow.
    /// </summary>
    NovelResetPopup novelResetPopop;

    SceneChanger sceneChanger;
    NovelListData novelListData;
    /// <summary>
    /// Index of the last selected novel, read by ShowResetPopup, GoLobbyScene and
    /// PrepareLobbyScnene.
    /// </summary>
    int novelIndex;

    /// <summary>
    /// Set at the start of GoLobbyScene and cleared only when the change is refused or fails; while
    /// set, back keys and table refreshes are ignored.
    /// </summary>
    bool isSceneChangeStarted = false;
    /// <summary>
    /// False while the shop was opened from the heart or dia button, which pauses list scroll
    /// checks; CloseShopPanel sets it back to true.
    /// </summary>
    bool checkScroll = true;

    /// <summary>
    /// True while the quit confirmation is up, so the next back key closes that popup first.
    /// </summary>
    bool showExitPopup = false;

    void Start()
    {
        // The list panel is created and activated first; its topPanel reference is set once the
        // top panel exists.
        var go = NGUITools.AddChild(uiRoot, novelListPanelPrefab);
        novelListPanel = go.GetComponent<NovelListPanel>();
        go.SetActive(true);

        go = NGUITools.AddChild(uiRoot, topPanelPrefab);
        topPanel = go.GetComponent<TopPanel>();
        go.SetActive(true);
        novelListPanel.topPanel = topPanel;

        go = NGUITools.AddChild(uiRoot, novelInfoPopupPrefab);
        novelInfoPopup = go.GetComponent<NovelInfoPopup>();
        go.SetActive(false);

        go = NGUITools.AddChild(uiRoot, shopPanelPrefab);
        shopPanel = go.GetComponent<ShopPanel>();
        shopPanel.topPanel = topPanel;
        go.SetActive(false);

        go = NGUITools.AddChild(uiRoot, configPopupPrefab);
        configPopup = go.GetComponent<ConfigPopup>();
        go.SetActive(false);

        // The fade panel is deactivated and made ready here; LoadResourcesAsync calls FadeOut once
        // the list is initialised.
        go = NGUITools.AddChild(uiRoot, fadePanelPrefab);
        fadePanel = go.GetComponent<FadePanel>();
        go.SetActive(false);
        fadePanel.Ready();

        sceneChanger = GetComponent<SceneChanger>();
        sceneChanger.Init(uiRoot);

        topPanel.onClose = CloseShopPanel;
        topPanel.onMenuClick = () => { configPopup.Show(); };
        // When the shop is already showing, the button does nothing. Otherwise it sets the top
        // panel to the Heart type, opens the shop with its localized title and pauses list scroll
        // checks.
        topPanel.onHeartClick = () =>
        {
            if (shopPanel != null && shopPanel.IsShow)
            {
            }
            else
            {
                topPanel.SetType(TopPanel.Type.Heart);
                ShowPanel(shopPanel, LocaleTable.GetString("shop_title"));
                checkScroll = false;
            }
        };
        // Behaves the same as the heart button, including setting the Heart type.
        topPanel.onDiaClick = () =>
        {
            if (shopPanel != null && shopPanel.IsShow)
            {
            }
            else
            {
                topPanel.SetType(TopPanel.Type.Heart);
                ShowPanel(shopPanel, LocaleTable.GetString("shop_title"));
                checkScroll = false;
            }
        };
        topPanel.SetTitleInList("");

        configPopup.onResetClick = () =>
        {

        };

        // Not awaited, so Start goes on to music, touch effects and handlers while the tables
        // load.
        LoadResourcesAsync();

        SoundManager.Instance.PlayMusicAsync("drama_main");

        TouchEffect.SetParent(uiRoot);

        PopupManager.Instance.SetDefaultNetworkHandler(uiRoot);

        // PrepareLobbyScnene clears this handler before a scene change, and GoLobbyScene registers
        // it again if the change fails.
        MetaLoader.Instance.SetTableUpdateHandler(OnTableUpdated);
    }

    private void OnDestroy()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Back-key handling runs only in the editor or on Android.
        if (Application.isEditor || Application.platform == RuntimePlatform.Android)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // While the quit prompt is up, a back key that closes a popup clears the flag and
                // ends there; if nothing closes, handling falls through.
                if (showExitPopup)
                {
                    if (PopupManager.Instance.HideLastPopup())
                    {
                        showExitPopup = false;
                        return;
                    }
                }

                // During a scene change the back key does nothing at all.
                if (isSceneChangeStarted)
                {
                    return;
                }

                // 현재 있는 팝업들 종료
                if (PopupManager.Instance.HideLastPopup())
                {
                    return;
                }

                // The coupon and data-select popups are found by GameObject name rather than held
                // by reference.
                GameObject go = GameObject.Find("Popup_Coupon");
                if (go != null)
                {
                    var controller = go.GetComponent<CouponPopup>();
                    controller.Close();
                    return;
                }

                go = GameObject.Find("Popup_DataSelect");
                if (go != null)
                {
                    var controller = go.GetComponent<AccountSelectPopup>();
                    controller.Hide(false);
                    return;
                }

                // Each press closes only the first open item in this order: reset popup, info
                // popup, config popup, shop.
                if (novelResetPopop != null && novelResetPopop.IsShow)
                {
                    novelResetPopop.Hide(true);
                    return;
                }

                if (novelInfoPopup != null && novelInfoPopup.IsShow)
                {
                    novelInfoPopup.Hide(false);
                    return;
                }

                if (configPopup != null && configPopup.IsShow)
                {
                    configPopup.Hide();
                    return;
                }

                if (shopPanel != null && shopPanel.IsShow)
                {
                    CloseShopPanel();
                    return;
                }

                // With nothing left to close, the key asks to quit; the callback clears the flag
                // on either answer.
                showExitPopup = true;
                PopupManager.Instance.ShowConfirmPopup(uiRoot, LocaleTable.GetString("quit_confirm"), (bool isYes) =>
                {
                    if (isYes)
                    {
                        Debug.Log("Quit");

                        Application.Quit();
                    }
                    showExitPopup = false;
                });

            }
        }

        // Each frame runs exactly one scroll check: the shop's if it is showing, otherwise the
        // list's when checkScroll is true.
        if (shopPanel != null && shopPanel.IsShow)
        {
            shopPanel.CheckScrollUpdate();
        }
        else if (novelListPanel != null && checkScroll)
        {
            novelListPanel.CheckScrollUpdate();
        }
    }

    /// <summary>
    /// Shows the event reward popup only when the user manager returns a pending reward.
    /// </summary>
    void ShowEventReward()
    {
        Debug.Log("ShowEventReward");
        var rewardEvent = Singleton<UserManager>.Instance.GetEventReward();
        if (rewardEvent == null)
        {
            return;
        }

        PopupManager.Instance.ShowEventRewardPopup(uiRoot, rewardEvent);
    }

    /// <summary>
    /// The list panel stays hidden while NovelListTable and RewardEventTable load in parallel. It
    /// is then shown and initialised, the fade cleared, lobby images preloaded and any pending
    /// event reward shown.
    /// </summary>
    async UniTask LoadResourcesAsync()
    {
        novelListPanel.gameObject.SetActive(false);

        Singleton<NovelListTable>.Instance.SetErrorHandler(ShowTableNetworkError);
        Singleton<RewardEventTable>.Instance.SetErrorHandler(ShowTableNetworkError);
        // Only the two tables loaded here report errors through ShowTableNetworkError;
        // EpisodeTable's handler is cleared.
        Singleton<EpisodeTable>.Instance.SetErrorHandler(null);

        List<UniTask<TableResult>> tasks = new List<UniTask<TableResult>>();
        tasks.Add(Singleton<NovelListTable>.Instance.LoadTable());
        tasks.Add(Singleton<RewardEventTable>.Instance.LoadTable());
        TableResult[] result = await UniTask.WhenAll(tasks);
        bool tableSuccess = result.All(x => TableResultHelper.IsSuccess(x));

        novelListPanel.gameObject.SetActive(true);
        novelListPanel.InitASync(OnNovelSelect);

        fadePanel.FadeOut();

        // The preloads are fire-and-forget and are not awaited.
        ResourceLoader.PreloadResourceAync("lobby/banner/info");

        EventGroupData eventGroupData = Singleton<StoreUtil>.Instance.GetEventGroup();
        if (eventGroupData != null)
        {
            ResourceLoader.PreloadResourceAync($"lobby/shopevent/{eventGroupData.Index}");
        }

        ShowEventReward();
    }

    /// <summary>
    /// Error handler for the tables: shows the disconnect notice and passes the table's onClick
    /// callback on to it.
    /// </summary>
    void ShowTableNetworkError(System.Action onClick)
    {
        PopupManager.Instance.ShowNoticePopup(uiRoot, LocaleTable.GetString("error_disconnect"), onClick);
    }

    /// <summary>
    /// Called by MetaLoader when tables change. It is skipped during a scene change, and it
    /// rebuilds the list only when the refresh result is SuccessRemote.
    /// </summary>
    async void OnTableUpdated()
    {
        if (isSceneChangeStarted)
            return;

        TableResult result =  await Singleton<NovelListTable>.Instance.RefreshTable();
        if (result == TableResult.SuccessRemote)
        {
            Refresh();
        }
    }

    /// <summary>
    /// Clears the title, hides the shop, forces a list scroll update and resumes per-frame list
    /// scroll checks.
    /// </summary>
    void CloseShopPanel()
    {
        topPanel.SetTitleInList("");

        shopPanel.Hide();
        novelListPanel.CheckScrollUpdate(true);
        checkScroll = true;
    }

    /// <summary>
    /// Rebuilds the list from scratch with the same selection callback.
    /// </summary>
    void Refresh()
    {
        Debug.Log("NovelListScene Refresh");

        novelListPanel.CleanUp();
        novelListPanel.InitASync(OnNovelSelect);
    }

    async void ShowNovelInfoPopup()
    {
        // With no data for the selected index, the popup is hidden instead of shown.
        if (novelListData == null)
        {
            novelInfoPopup.Hide(false);
            return;
        }

        // The loading indicator covers the resource load, so the popup is shown only once its
        // resources are in place.
        var loading = PopupManager.Instance.ShowLoading(uiRoot);
        // 데이터 셋팅
        novelInfoPopup.SetData(novelListData, GoLobbyScene, ShowResetPopup);

        // 리소스 로딩
        await novelInfoPopup.LoadResourcesAsync();

        // 팝업 띄워줌
        novelInfoPopup.Show();

        await loading.HideWithAnim();

    }

    /// <summary>
    /// Hides the info popup, then opens a reset popup only when the user has read at least one
    /// episode. Each call adds a new instance and replaces novelResetPopop.
    /// </summary>
    void ShowResetPopup()
    {
        novelInfoPopup.Hide(false);

        UserNovel novel = Singleton<UserManager>.Instance.GetNovel(this.novelIndex);
        if (novel != null && novel.ReadEpisode > 0)
        {
            var go = NGUITools.AddChild(uiRoot, novelResetPrefab);
            novelResetPopop = go.GetComponent<NovelResetPopup>();

            novelResetPopop.Show(novelIndex, novel.ReadEpisode);
            // Whole-novel reset: when CanResetNovel(false) allows it, the popup closes, the server
            // reset runs and the read line returns to 0 on success. Otherwise a lack-of-heart
            // popup shows.
            novelResetPopop.onResetNovel = async (int novelIndex) =>
            {
                if (Singleton<UserManager>.Instance.CanResetNovel(false))
                {
                    novelResetPopop.Hide(true);
                    ErrorCode result = await Singleton<UserManager>.Instance.ResetNovel(novelIndex);
                    if (ErrorCodeHelper.IsSuccess(result))
                    {
                        Singleton<UserManager>.Instance.SetNovelReadLine(novelIndex, 0);
                    }
                }
                else
                {
                    PopupManager.Instance.ShowSimplePopup(uiRoot, LocaleTable.GetString("error_lack_heart"));
                }
            };

            // Episode reset: after a successful server reset, the novel table is loaded so the
            // read line can be set to GetReadLinesOfEpisode for that episode.
            novelResetPopop.onResetEpisode = async (int novelIndex, int episodeIndex) =>
            {
                if (Singleton<UserManager>.Instance.CanResetNovel(true))
                {
                    novelResetPopop.Hide(true);
                    var result = await Singleton<UserManager>.Instance.ResetEpisode(novelIndex, episodeIndex);
                    if (ErrorCodeHelper.IsSuccess(result))
                    {
                        Singleton<NovelTable>.Instance.SetErrorHandler(null);
                        TableResult tableResult = await Singleton<NovelTable>.Instance.LoadTableInstance(novelIndex);
                        if (TableResultHelper.IsSuccess(tableResult))
                        {
                            Singleton<UserManager>.Instance.SetNovelReadLine(novelIndex, Singleton<NovelTable>.Instance.GetReadLinesOfEpisode(episodeIndex));
                        }
                    }
                }
                else
                {
                    PopupManager.Instance.ShowSimplePopup(uiRoot, LocaleTable.GetString("error_lack_heart"));
                }
            };
        }
    }

    /// <summary>
    /// Start action of the info popup: checks the selected novel and either refuses with a popup or
    /// changes scene.
    /// </summary>
    async void GoLobbyScene()
    {
        Debug.Log($"GoLobbyScene {this.novelIndex}");

        // Prevents a second scene change while one is in progress.
        if (isSceneChangeStarted)
            return;

        isSceneChangeStarted = true;

        NovelListData novelData = Singleton<NovelListTable>.Instance.Get(this.novelIndex);
        if(novelData == null)
        {
            isSceneChangeStarted = false;
            return;
        }

        // A Genre1 value of 4 gets the coming-soon popup and no scene change.
        if (novelData.Genre1 == 4)
        {
            PopupManager.Instance.ShowSimplePopup(uiRoot, LocaleTable.GetString("novelupdatecomingsoon_text"));
            isSceneChangeStarted = false;
            return;
        }

        bool isReleased = novelData.IsReleased;
        if (isReleased)
        {
            NovelLoader.Instance.SetNovel(this.novelIndex);
            // Set before the change so the next scene knows it was reached from this list.
            LobbyScene.useNovelLoading = true;
            // 노벨별로 뮤직이 달라서 언로드만하고 load는 LobbyScene 에서 한다.
            SoundManager.Instance.UnloadMusic("drama_main");

            // Scene choice: no UserNovel, or ReadLine and ReadEpisode both 0, goes to ViewerScene;
            // anything else goes to LobbyScene. E.g. ReadEpisode 2 gives LobbyScene.
            UserNovel novel = Singleton<UserManager>.Instance.GetNovel(this.novelIndex);
            if (novel != null)
            {
                // 처음 한 번도 플레이를 안한 경우면 
                if (novel.ReadLine == 0 && novel.ReadEpisode == 0)
                {
                    BranchManager.Instance.SendContenLevelEvent("Initiate_Level", this.novelIndex.ToString(), "1");
                    bool result = await sceneChanger.ChangeSceneAsync("ViewerScene", PrepareLobbyScnene);
                    if (!result)
                    {
                        // PrepareLobbyScnene may already have cleared these handlers, so they are
                        // set again when the change fails.
                        PopupManager.Instance.SetDefaultNetworkHandler(uiRoot);
                        MetaLoader.Instance.SetTableUpdateHandler(OnTableUpdated);
                        isSceneChangeStarted = false;
                    }
                }
                else
                {
                    // On failure the same handler restore as the ViewerScene branch runs, so the
                    // list stays usable.
                    bool result = await sceneChanger.ChangeSceneAsync("LobbyScene", PrepareLobbyScnene);
                    if (!result)
                    {
                        PopupManager.Instance.SetDefaultNetworkHandler(uiRoot);
                        MetaLoader.Instance.SetTableUpdateHandler(OnTableUpdated);
                        isSceneChangeStarted = false;
                    }
                }
            }
            else
            {
                BranchManager.Instance.SendContenLevelEvent("Initiate_Level", this.novelIndex.ToString(), "1");
                bool result = await sceneChanger.ChangeSceneAsync("ViewerScene", PrepareLobbyScnene);
                if (!result)
                {
                    PopupManager.Instance.SetDefaultNetworkHandler(uiRoot);
                    MetaLoader.Instance.SetTableUpdateHandler(OnTableUpdated);
                    isSceneChangeStarted = false;
                }
            }
        }
        else
        {
            // An unreleased novel closes the info popup, shows a notice and clears the guard.
            novelInfoPopup.Hide(false);
            PopupManager.Instance.ShowNoticePopup(uiRoot, LocaleTable.GetString("novelupdatecomingsoon_text"));
            isSceneChangeStarted = false;
        }
    }

    /// <summary>
    /// Selection callback given to the list panel; it records the index and data that the later
    /// steps read.
    /// </summary>
    void OnNovelSelect(int novelIndex)
    {
        this.novelIndex = novelIndex;
        this.novelListData = Singleton<NovelListTable>.Instance.Get(novelIndex);
        ShowNovelInfoPopup();
    }

    /// <summary>
    /// Runs as the scene changer's preparation step. It returns false when no novel data is
    /// selected, OpenNovel fails, or opening episode 1 for a first play fails.
    /// </summary>
    async UniTask<bool> PrepareLobbyScnene()
    {
        if (novelListData == null)
        {
            return false;
        }

        bool isSuccess = ErrorCodeHelper.IsSuccess(await Singleton<UserManager>.Instance.OpenNovel(this.novelIndex));
        if (isSuccess == false)
        {
            return false;
        }

        UserNovel novel = Singleton<UserManager>.Instance.GetNovel(this.novelIndex);
        if (novel != null)
        {
            // 처음 한 번도 플레이를 안한 경우면 
            if (novel.ReadLine == 0 && novel.ReadEpisode == 0)
            {
                ErrorCode episodeResult = await Singleton<UserManager>.Instance.OpenEpisode(novelIndex, 1);
                if (ErrorCodeHelper.IsSuccess(episodeResult) == false) return false;
            }
        }

        // Cleared only after the server calls succeed, so no table refresh or default network
        // popup runs during the change.
        MetaLoader.Instance.SetTableUpdateHandler(null);
        PopupManager.Instance.ClearDefaultNetworkHandler();

        // Both title loads start before the await, so they run concurrently.
        var titleTask = NovelLoader.Instance.LoadTitle(novelListData);
        var titleBgTask = NovelLoader.Instance.LoadTitleBg(novelListData);
        await UniTask.WhenAll(titleTask, titleBgTask);

        return true;
    }

    /// <summary>
    /// Opens any IPanel and shows the given title in the top panel.
    /// </summary>
    void ShowPanel(IPanel panel, string title)
    {
        panel.Show();
        topPanel.SetTitleInList(title);
    }
}
