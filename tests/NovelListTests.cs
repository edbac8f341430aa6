/*
 * These tests drive the novel list scene and the screens it opens through player steps. The
 * constructor and Dispose start and stop the game server around each test, since xUnit makes a new
 * instance for each one. Start reaches the list and decides from the last login method whether the
 * guest login and the terms are needed, so a second call within a test acts as a restart that
 * lands back on the list. Steps are strings passed to Do, such as "tap:Type.Method", "key:",
 * "type:", "wait:" and "server:". Results are checked with Shows for visible text, Logged for log
 * lines and UserManager for stored state, and Host.Until waits for replies that arrive later.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using NovelServer;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using Xunit;
using static Harness;

/// <summary>
/// The novel list scene and the screens it opens, driven by the player's steps after the
/// guest's first login, against the server stand-in.
/// </summary>
public class NovelListTests : IDisposable
{
    public NovelListTests()
    {
        // Harness.Fresh runs before the server starts, so each test begins with both a new game
        // and a new server.
        Harness.Fresh();
        GameServer.Start();
    }

    public void Dispose() { GameServer.Stop(); }

    /// <summary>A start of the game on that platform up to the novel list: the guest's first login
    /// with the terms, or by itself on a later start.</summary>
    internal static void Start(RuntimePlatform platform = RuntimePlatform.LinuxEditor)
    {
        // The last login method is read before the restart. After a guest login it is no longer
        // None, so a later call skips the login taps.
        bool first = UserManager.Instance.GetLastLoginMethod() == LoginMethod.None;
        Harness.Restart("IntroScene");
        Application.platform = platform;
        // Platform and both build versions are set after the restart, before the intro is driven.
        BuildVersionManager.Instance._androidBuildVersion = BuildVersionManager.Instance._iosBuildVersion = 1;
        if (first)
        {
            Do("wait:1", "tap:IntroPanel.OnGuestClick");
            // The terms popup appears only on some first logins, so the wait ends on either the
            // popup or the list scene.
            Host.Until(() => Terms() != null || SceneManager.GetActiveScene().name == "NovelListScene");
            if (Terms() != null) Do("tap:TermsPopup.OnCheckAll", "tap:TermsPopup.OnStartClick");
        }
        // Tests that follow rely on a cover slot and the reward popup both being present once
        // Start has returned.
        Host.Find("NovelCoverSlot");
        Host.Find("RewardPopup");
    }

    /// <summary>
    /// Returns null when no active and enabled TermsPopup exists.
    /// </summary>
    static TermsPopup Terms() { return UnityEngine.Object.FindObjectsOfType<TermsPopup>().FirstOrDefault(t => t.isActiveAndEnabled); }




    static User Wallet { get { return UserManager.Instance.User; } }

    /// <summary>
    /// Finds an object by the type's name and casts it, so the cast throws if that name belongs to
    /// an object of another type.
    /// </summary>
    static T Shown<T>() where T : Component { return (T)Host.Find(typeof(T).Name); }

    [Fact]
    public void ListShowsBannerRecentRowAndGenreRowsWithMarksAndProgress()
    {
        Start();
        var covers = UnityEngine.Object.FindObjectsOfType<NovelCoverSlot>().Where(s => s.isActiveAndEnabled).ToArray();
        Assert.Equal(new[] { "달빛 서점", "유리 정원", "별의 항구" }, covers.Select(c => Harness.Private<UILabel>(c, "titleLabel").text));
        // Single requires exactly one of the three marks to be active on each cover, so a cover
        // with no mark or with two marks fails here.
        Assert.Equal(new[] { "newBanner", "hotBanner", "updateBanner" }, covers.Select(c =>
            new[] { "newBanner", "hotBanner", "updateBanner" }.Single(m => Harness.Private<GameObject>(c, m).activeSelf)));
        Assert.True(Shows("로맨스") && Shows("판타지") && Shows("미스터리"));
        var banners = UnityEngine.Object.FindObjectsOfType<NovelBannerSlot>().Where(s => s.isActiveAndEnabled);
        Assert.Equal(new[] { 1, 2 }, banners.Select(b => b.Data.Index));
        // The recent row stays hidden until a novel has been opened.
        Assert.False(Harness.Private<CategoryList>(Host.Find("NovelListPanel"), "recentCategoryList").gameObject.activeSelf);

        Harness.Run(UserManager.Instance.OpenNovel(1));
        UserManager.Instance.SetNovelTotalLine(1, 8);
        UserManager.Instance.SetNovelReadLine(1, 2);
        Start();
        var recent = Harness.Private<CategoryList>(Host.Find("NovelListPanel"), "recentCategoryList").GetComponentsInChildren<NovelCoverSlot>();
        Assert.Equal("달빛 서점", Harness.Private<UILabel>(recent.Single(), "titleLabel").text);
        Assert.True(Shows(LocaleTable.GetString("novellist_progress_text", 25)));
    }

    [Fact]
    public void CategoryListForAGenreBuildsWithoutRecentNovels()
    {
        Start();
        var list = Harness.Private<CategoryList>(Host.Find("NovelListPanel"), "recentCategoryList");
        // Initialising for genre 2 with both optional arguments null must leave no cover slot
        // active.
        list.Init(2, null, null);
        Assert.DoesNotContain(list.GetComponentsInChildren<NovelCoverSlot>(), s => s.isActiveAndEnabled);
    }

    [Fact]
    public void StartOpensEpisodeOneAndTheViewerOnAFirstReadElseTheLobby()
    {
        Start();
        Do("tap:NovelCoverSlot.OnSlotClick");
        Shown<NovelInfoPopup>();
        // The expected text joins the weekday string and the episode count string with " | ".
        Assert.True(Shows(LocaleTable.GetString("novelinfopopup_day_text", "월") + " | " + LocaleTable.GetString("novelinfopopup_episodenumber_text", 2)));
        Do("tap:NovelInfoPopup.OnEnterClick");
        Assert.True(Host.Until(() => SceneManager.GetActiveScene().name == "ViewerScene"));
        Assert.Equal(1, UserManager.Instance.GetNovel(1).ReadEpisode);
        Assert.True(UserManager.Instance.IsEpisodeOpen(1, 1));

        // On the second entry novel 1 has already been read, so the same taps are expected to lead
        // to the lobby instead of the viewer.
        Start();
        Do("tap:NovelCoverSlot.OnSlotClick", "tap:NovelInfoPopup.OnEnterClick");
        Assert.True(Host.Until(() => SceneManager.GetActiveScene().name == "LobbyScene"));
    }

    /// <summary>A scene change whose preparation throws (a failed request) leaves the next one free to run.</summary>
    [Fact]
    public void StartStillOpensTheViewerAfterAChangeWhosePreparationThrew()
    {
        Start();
        var changer = Harness.Private<SceneChanger>(Shown<NovelListScene>(), "sceneChanger");
        // The preparation's exception comes out through Harness.Run. The taps that follow check
        // that the changer still runs the next change.
        Assert.Throws<InvalidOperationException>(() => Harness.Run(changer.ChangeSceneAsync("LobbyScene", () => throw new InvalidOperationException("network"))));
        Do("tap:NovelCoverSlot.OnSlotClick", "tap:NovelInfoPopup.OnEnterClick");
        Assert.True(Host.Until(() => SceneManager.GetActiveScene().name == "ViewerScene"));
    }

    [Fact]
    public void ComingSoonNovelShowsItsMarkAndStaysInTheList()
    {
        Start();
        // The last active cover is the coming-soon novel, which has no enter button.
        UnityEngine.Object.FindObjectsOfType<NovelCoverSlot>().Last(s => s.isActiveAndEnabled).OnSlotClick();
        var info = Shown<NovelInfoPopup>();
        Assert.True(Harness.Private<GameObject>(info, "comingSoonObj").activeSelf);
        Assert.False(Harness.Private<GameObject>(info, "buttonObj").activeSelf);
        Assert.True(Shows(LocaleTable.GetString("secretstory_comingsoon_button")));
        Do("tap:NovelInfoPopup.OnEnterClick");
        Assert.True(Shows(LocaleTable.GetString("novelupdatecomingsoon_text")));
        Do("wait:1");
        Assert.Equal("NovelListScene", SceneManager.GetActiveScene().name);
        // The novel stays unopened, so the user has no record of novel 3.
        Assert.Null(UserManager.Instance.GetNovel(3));
    }

    [Fact]
    public void ResetPopupSpendsHeartsAndRefusesWhenShort()
    {
        Start();
        Harness.Run(UserManager.Instance.OpenNovel(1));
        Harness.Run(UserManager.Instance.OpenEpisode(1, 1));
        Do("tap:NovelCoverSlot.OnSlotClick", "tap:NovelInfoPopup.OnResetClick", "tap:NovelResetPopup.OnResetEpisode");
        // From 5 hearts, resetting an episode costs 1 heart, leaving 4.
        Assert.True(Host.Until(() => Wallet.Heart == 4));
        Assert.True(Host.Until(() => Logged("GetReadLines 1 0")));

        Do("tap:NovelCoverSlot.OnSlotClick", "tap:NovelInfoPopup.OnResetClick", "tap:NovelResetPopup.OnResetNovel");
        // Resetting the whole novel costs 3 hearts, taking 4 down to 1, and clears the read
        // episode.
        Assert.True(Host.Until(() => Wallet.Heart == 1));
        Assert.Equal(0, UserManager.Instance.GetNovel(1).ReadEpisode);

        Harness.Run(UserManager.Instance.OpenEpisode(1, 1));
        // The two-frame wait lets the earlier popups close before the taps. With a single heart
        // left, the novel reset is refused with a lack-of-hearts notice and the wallet is left as
        // it was.
        Do("wait:2", "tap:NovelCoverSlot.OnSlotClick", "tap:NovelInfoPopup.OnResetClick", "tap:NovelResetPopup.OnResetNovel");
        Assert.True(Shows(LocaleTable.GetString("error_lack_heart")));
        Assert.Equal(1, Wallet.Heart);
    }

    [Fact]
    public void RunningRewardEventIsClaimedOnCloseThenTheNextShows()
    {
        Start();
        Assert.True(Shows("환영 선물") && Shows("동그란 안경"));
        Do("tap:RewardPopup.Close");
        Assert.True(Host.Until(() => Shows("출석 선물")));
        // Closing the first reward claims it, adding 3 hearts to the starting 5 and giving 5
        // diamonds and item 3 of novel 1.
        Assert.Equal((5 + 3, 5), (Wallet.Heart, Wallet.Diamond));
        Assert.True(UserManager.Instance.GetNovel(1).HasItem(3));
        Do("tap:RewardPopup.Close");
        Assert.True(Host.Until(() => UnityEngine.Object.FindObjectOfType<RewardPopup>() == null));
        // The second reward adds 1 heart, after which no event reward is left.
        Assert.Equal(5 + 3 + 1, Wallet.Heart);
        Assert.Null(UserManager.Instance.GetEventReward());
    }

    [Fact]
    public void TopBarFollowsTheWalletAndCountsDownToTheNextHeart()
    {
        Start();
        var top = Shown<TopPanel>();
        // With the full 5 hearts, the refill timer is hidden.
        Assert.Equal("5", Harness.Private<UILabel>(top, "_heartLabel").text);
        Assert.False(Harness.Private<GameObject>(top, "timerObj").activeSelf);
        Harness.Run(UserManager.Instance.OpenNovel(1));
        Harness.Run(UserManager.Instance.OpenEpisode(1, 1));
        Harness.Run(UserManager.Instance.ResetEpisode(1, 1));
        Host.Frame();
        Assert.Equal("4", Harness.Private<UILabel>(top, "_heartLabel").text);
        Assert.True(Harness.Private<GameObject>(top, "timerObj").activeSelf);
        // Spending a heart starts the refill countdown. Either 29 or 30 minutes is accepted
        // because time passes during the test.
        Assert.Matches("^00:(29|30):[0-5][0-9]$", Harness.Private<UILabel>(top, "heartTime").text);
    }

    [Fact]
    public void ChangedHashReloadsTheListInThisScene()
    {
        // The server reads its data from the returned copy, so editing NovelList.json there
        // changes what it serves while the scene is running.
        var data = Harness.ServerOnCopy();
        Start();
        var novels = Path.Combine(data, "NovelList.json");
        // Renames the second title, which is expected to trigger a refresh of the list within
        // 3000.
        File.WriteAllText(novels, File.ReadAllText(novels).Replace("유리 정원\",\"Genre1", "유리 정원 2부\",\"Genre1"));
        Assert.True(Host.Until(() => Logged("NovelListScene Refresh"), 3000));
        Assert.True(Host.Until(() => Shows("유리 정원 2부")));

        // The rebuilt list keeps one banner rotation, the old one stopped.
        var banner = Harness.Private<NovelListBanner>(Host.Find("NovelListPanel"), "banner");
        // Engine's private static routines list is read by reflection, together with each
        // routine's public owner and done fields.
        var routines = (System.Collections.IEnumerable)typeof(Engine).GetField("routines", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        Func<object, string, object> field = (r, name) => r.GetType().GetField(name).GetValue(r);
        Assert.Single(routines.Cast<object>(), r => field(r, "owner") == (object)banner && !(bool)field(r, "done"));
    }

    [Fact]
    public void MusicAndSoundSwitchesActAtOnceAndHoldAfterARestart()
    {
        Start();
        // Both toggles are switched off, which must stop the first AudioSource at once and mute
        // sounds.
        Do("tap:TopPanel.OnMenuClick", "tap:ConfigPopup.OnMusicToggle/musicToggle", "tap:ConfigPopup.OnSoundToggle/soundToggle");
        var bgm = SoundManager.Instance.GetComponents<AudioSource>()[0];
        Assert.False(bgm.isPlaying);
        Assert.Equal(0f, NGUITools.soundVolume);

        Start();
        // A default of 1 means a preference that was never saved would fail the check, so the
        // zeros prove the settings were written.
        Assert.Equal((0, 0), (PlayerPrefs.GetInt("IsMusicOn", 1), PlayerPrefs.GetInt("IsSoundOn", 1)));
        Assert.Null(SoundManager.Instance.GetComponents<AudioSource>()[0].clip);
        Do("tap:TopPanel.OnMenuClick");
        var config = Shown<ConfigPopup>();
        Assert.False(Harness.Private<UIToggle>(config, "musicToggle").value || Harness.Private<UIToggle>(config, "soundToggle").value);
    }

    [Fact]
    public void PushAndNightPushSwitchesReachThePushStandInAndTheServerOnClose()
    {
        Start();
        Do("tap:TopPanel.OnMenuClick", "wait:1", "tap:ConfigPopup.OnPushToggle/pushToggle");
        Assert.True(Shows(LocaleTable.GetString("terms_push_ban", DateTime.Now.ToString("yyyy.MM.dd"))));
        // The night-push change is held until the popup closes. Until then no unsubscribe line is
        // recorded and the agreement still reads true.
        Do("tap:ConfigPopup.OnNightPushToggle/nightPushToggle");
        Assert.DoesNotContain("subscription False", OneSignal.record.Lines);
        Assert.True(UserManager.Instance.IsAgreePolicyNightPush());
        Do("tap:ConfigPopup.OnCloseClick");
        // Closing the popup sends the unsubscribe, then updates the server, and removes the
        // NightPush tag.
        Assert.Contains("subscription False", OneSignal.record.Lines);
        Assert.True(Host.Until(() => !UserManager.Instance.IsAgreePolicyNightPush()));
        Assert.False(OneSignal.Tags.ContainsKey("NightPush"));
    }

    /// <summary>
    /// The three rows are hard-linking the Facebook account to the new guest, logging in as the
    /// account it already belongs to, or backing out with Escape.
    /// </summary>
    [Theory]
    [InlineData("tap:AccountSelectPopup.OnHardLink", "u1002", true)]
    [InlineData("tap:AccountSelectPopup.OnLoginAs", "u1001", true)]
    [InlineData("key:Escape", "u1002", false)]
    public void LinkingAnAccountLinkedElsewhereOffersTheChoice(string step, string uid, bool linked)
    {
        Start();
        // The first guest links the Facebook account and logs out. The next Start makes a new
        // guest, whose link attempt then meets the account that is already linked.
        Do("tap:TopPanel.OnMenuClick", "tap:ConfigPopup.OnFbLoginClick");
        Assert.True(Host.Until(() => UserManager.Instance.IsFacebookLoggined));
        Do("tap:ConfigPopup.OnLogout");
        Assert.True(Host.Until(() => SceneManager.GetActiveScene().name == "LoadingScene"));
        Start();
        Do("tap:TopPanel.OnMenuClick", "tap:ConfigPopup.OnFbLoginClick");
        Shown<AccountSelectPopup>();
        Do(step, "wait:1");
        Assert.Null(GameObject.Find("Popup_DataSelect"));
        Assert.True(Host.Until(() => UserManager.Instance.UID == uid && UserManager.Instance.IsFacebookLoggined == linked));
        // Only the login-as row is expected to return to the loading scene within a limit of 60.
        Assert.Equal(step.EndsWith("OnLoginAs"), Host.Until(() => SceneManager.GetActiveScene().name == "LoadingScene", 60));
    }

    [Fact]
    public void LogoutAndWithdrawReturnToTheTitle()
    {
        Start();
        Do("tap:TopPanel.OnMenuClick", "tap:ConfigPopup.OnLogout");
        Assert.True(Host.Until(() => SceneManager.GetActiveScene().name == "LoadingScene"));
        // Logging out clears the last login method, so the next Start goes through the guest login
        // again.
        Assert.Equal(LoginMethod.None, UserManager.Instance.GetLastLoginMethod());

        Start();
        Do("tap:TopPanel.OnMenuClick", "tap:ConfigPopup.OnWithdrawClick");
        Assert.True(Shows(LocaleTable.GetString("withdraw_desc")));
        Do("tap:NoticePopup.OnYes");
        Assert.True(Host.Until(() => SceneManager.GetActiveScene().name == "LoadingScene"));
        Start();
        Assert.Equal("u1002", UserManager.Instance.UID);
    }

    [Fact]
    public void TermsPrivacyAndSupportPagesOpenWithTheirUrls()
    {
        Start();
        Do("tap:TopPanel.OnMenuClick", "tap:ConfigPopup.OnTermsClick");
        Assert.Equal(GameConfig.Instance.SERVICE_URL, WebView.page);
        Do("tap:ConfigPopup.OnPrivacyClick");
        Assert.Equal(GameConfig.Instance.PRIVACY_URL, WebView.page);
        Do("tap:ConfigPopup.OnAskClick");
        var uid = UserManager.Instance.UID;
        // The support page is expected to end with the uid, AES256-encrypted with its '+'
        // characters escaped as %2B, and with the uid's MD5 hash as enc.
        Assert.EndsWith("?uid=" + CryptoUtil.AES256(uid, "YOUR_AES_KEY", "").Replace("+", "%2B") + "&enc=" + CryptoUtil.GetMD5Hash(uid), WebView.page);
    }

    [Theory]
    [InlineData("MOONLIGHT")]
    [InlineData("   ")]
    [InlineData("NOSUCHCODE")]
    public void CouponGivesItsRewardOrANotice(string code)
    {
        Start();
        // Both reward popups are closed first so that their hearts are counted before the coupon
        // is used.
        Do("tap:RewardPopup.Close", "wait:2", "tap:RewardPopup.Close", "wait:2");
        var wallet = (Wallet.Heart, Wallet.Diamond);
        Do("tap:TopPanel.OnMenuClick", "tap:ConfigPopup.OnCouponClick");
        Assert.NotNull(GameObject.Find("Popup_Coupon"));
        Do("type:CouponPopup._uiInput=" + code, "tap:CouponPopup.SendBtn", "wait:1");
        if (code == "MOONLIGHT")
        {
            Assert.True(Shows("긴 머리") && Shows("2") && Shows("10"));
            Assert.Equal((wallet.Heart + 2, wallet.Diamond + 10), (Wallet.Heart, Wallet.Diamond));
        }
        else
        {
            Assert.True(Shows(LocaleTable.GetString("coupon_error")));
            // A blank code is expected to fail without any useCoupon request, while an unknown
            // code fails only after one.
            Assert.Equal(code == "NOSUCHCODE", Logged("Req: " + GameConfig.GetPostUrl() + "/api/useCoupon"));
            Assert.Equal(wallet, (Wallet.Heart, Wallet.Diamond));
        }
        Assert.True(Host.Until(() => GameObject.Find("Popup_Coupon") == null));
    }

    /// <summary>A coupon with items of two novels other than the loaded one gives that novel back on close.</summary>
    [Fact]
    public void CouponOfTwoOtherNovelsRestoresTheLoadedNovelOnClose()
    {
        var data = Harness.ServerOnCopy();
        // Copies of novel 1's item file give novels 2 and 3 item data that the coupon reward can
        // load.
        foreach (var novel in new[] { 2, 3 }) File.Copy(Path.Combine(data, "Item_1.json"), Path.Combine(data, "Item_" + novel + ".json"));
        Start();
        Do("tap:RewardPopup.Close", "wait:2", "tap:RewardPopup.Close", "wait:2");
        NovelLoader.Instance.SetNovel(1);
        Harness.Run(ItemTable.Instance.LoadTableInstance(1));
        Wallet.CouponReward["novels"] = SimpleJSON.JSON.Parse("{\"2\":{\"items\":[4]},\"3\":{\"items\":[4]}}");
        PopupManager.Instance.ShowCouponRewardPopup(GameObject.Find("UI Root"));
        // The reward popup clears the novels entry once it has handled both novels.
        Assert.True(Host.Until(() => Wallet.CouponReward["novels"] == null));
        Do("tap:RewardPopup.Close", "wait:2");
        // Handling items of other novels must leave novel 1 loaded once the popup closes.
        Assert.Equal(1, NovelLoader.Instance.GetNovelIndex());
    }

    [Fact]
    public void RestoreOnIosConfirmsAPurchaseLeftPending()
    {
        Start(RuntimePlatform.IPhonePlayer);
        // With the server stopped, the purchase that goes through cannot be confirmed and stays
        // pending.
        Do("tap:TopPanel.OnHeartClick", "server:stop");
        StandInStore.LetNextPurchaseThrough();
        Do("tap:ShopItem.OnShopClick", "wait:5", "server:start", "tap:TopPanel.OnMenuClick");
        Assert.True(Harness.Private<GameObject>(Shown<ConfigPopup>(), "restorePurchaseObj").activeSelf);
        // Hearts stay at 5 until the pending purchase is restored, which then adds 5.
        Assert.Equal(5, Wallet.Heart);
        Do("tap:ConfigPopup.OnRestorePurchase");
        Assert.True(Host.Until(() => Wallet.Heart == 10));
    }

    [Fact]
    public void ShopListsPacksInOrderAndTheEventGroupsPacksWithTimeLeft()
    {
        Start(RuntimePlatform.Android);
        Do("tap:TopPanel.OnDiaClick");
        var shop = Shown<ShopPanel>();
        var table = Harness.Private<UITable>(shop, "heartTable").transform;
        // The four visible pack slots are expected to hold shop indexes 1 to 4 in order, and slot
        // h3 is expected to be hidden.
        Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { "Slot_h0", "Slot_h1", "Slot_d0", "Slot_d1" }
            .Select(n => table.Find(n).GetComponentInChildren<ShopItem>().shopData.Index));
        Assert.False(table.Find("Slot_h3").gameObject.activeSelf);
        var item = Harness.Private<GameObject>(shop, "eventItemRoot").transform.Find("List/Slot_1/0").GetComponentInChildren<EventShopItem>();
        Assert.Equal(5, item.shopData.Index);
        // The time left until the event's fixed end is broken into days, hours and minutes, in the
        // same form as the shop label.
        var left = DateTime.Parse("2099-12-31") - DateTime.Now;
        Assert.True(Shows(LocaleTable.GetString("shop_event_time", left.Days, left.Hours, left.Minutes)));
        Assert.True(Shows(LocaleTable.GetString("shop_title")) && Shows("봄맞이 패키지") && Shows("1200"));
    }

    [Fact]
    public void UnpaidPurchaseFailsAndALetThroughOneGrowsTheWallet()
    {
        Start(RuntimePlatform.Android);
        Do("tap:TopPanel.OnHeartClick", "tap:ShopItem.OnShopClick", "wait:1");
        // By default the store declines a purchase, so the wallet stays at 5.
        Assert.True(Logged("OnPurchaseFailed: FAIL. Product: novel.heart.5, PurchaseFailureReason: PaymentDeclined"));
        Assert.Equal(5, Wallet.Heart);

        StandInStore.LetNextPurchaseThrough();
        Do("tap:ShopItem.OnShopClick");
        Assert.True(Host.Until(() => Wallet.Heart == 10));
        Assert.Equal("10", Harness.Private<UILabel>(Shown<TopPanel>(), "_heartLabel").text);
        Assert.True(Logged("[Store] purchase finished, GPA.stand-in.1"));
    }

    /// <summary>A shop closed while a purchase is pending closes its loading panel and takes a purchase when shown again.</summary>
    [Fact]
    public void ShopClosedWhileAPurchaseIsPendingTakesOneWhenShownAgain()
    {
        Start(RuntimePlatform.Android);
        Do("tap:TopPanel.OnHeartClick", "server:stop");
        StandInStore.LetNextPurchaseThrough();
        Do("tap:ShopItem.OnShopClick", "key:Escape", "wait:5", "server:start");
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<LoadingPanel>());
        Do("tap:TopPanel.OnHeartClick", "tap:ShopItem.OnShopClick", "wait:1");
        // Two ShopClick lines show that the reopened shop took a second purchase. The log is
        // counted under a lock on Host.Log.
        lock (Host.Log) Assert.Equal(2, Host.Log.Count(l => l.StartsWith("ShopClick ")));
    }

    /// <summary>A confirm shown after a notice with an OK callback, then closed by force, answers the confirm with no.</summary>
    [Fact]
    public void AConfirmClosedByForceAnswersNoEvenAfterANoticeWithOk()
    {
        Start();
        bool ok = false, answered = false, answer = true;
        PopupManager.Instance.ShowNoticePopup(GameObject.Find("UI Root"), "notice", () => ok = true);
        var popup = Shown<NoticePopup>();
        popup.ShowConfirm("confirm", yes => { answered = true; answer = yes; });
        popup.HideForce();
        // The forced close must answer the confirm with no and must not run the earlier notice's
        // OK callback.
        Assert.True(!ok && answered && !answer);
    }

    [Fact]
    public void BackKeyClosesOnePopupAtATimeThenAsksBeforeQuitting()
    {
        Start();
        Harness.Run(UserManager.Instance.OpenNovel(1));
        Harness.Run(UserManager.Instance.OpenEpisode(1, 1));
        // Escape closes the coupon popup and leaves the config popup open.
        Do("tap:TopPanel.OnMenuClick", "tap:ConfigPopup.OnCouponClick", "key:Escape", "wait:1");
        Assert.Null(GameObject.Find("Popup_Coupon"));
        var config = Shown<ConfigPopup>();
        Do("tap:TopPanel.OnHeartClick", "tap:NovelCoverSlot.OnSlotClick");
        var info = Shown<NovelInfoPopup>();
        var shop = Shown<ShopPanel>();
        Do("key:Escape");
        // The info popup opened last is closed first.
        Assert.False(info.IsShow);
        Do("wait:1", "tap:NovelCoverSlot.OnSlotClick", "tap:NovelInfoPopup.OnResetClick");
        var reset = Shown<NovelResetPopup>();
        Do("key:Escape");
        Assert.False(reset.IsShow);
        Assert.True(config.IsShow && shop.IsShow);
        Do("key:Escape");
        // After the reset popup is closed, the next Escape closes config before the shop, and the
        // one after closes the shop.
        Assert.False(config.IsShow);
        Assert.True(shop.IsShow);
        Do("key:Escape");
        Assert.False(shop.IsShow);
        Do("key:Escape");
        // With no popup left, Escape asks for confirmation before quitting, and a yes requests the
        // quit.
        Assert.True(Shows(LocaleTable.GetString("quit_confirm")));
        Do("tap:NoticePopup.OnYes");
        Assert.True(Application.quitRequested);
    }
}
