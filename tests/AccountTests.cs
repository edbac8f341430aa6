using System;
using Facebook.Unity;
using Firebase.Analytics;
using Garroren.Libs;
using NovelServer;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using static Harness;

/// <summary>
/// The account through UserManager as the game calls it, against the server stand-in: social
/// login, analytics, hearts and their notification, local mode and an event pack bought through the
/// store.
/// </summary>
public class AccountTests : IDisposable
{
    static UserManager Users { get { return UserManager.Instance; } }

    public AccountTests()
    {
        Harness.Fresh();
        GameServer.Start();
        Start();
    }

    public void Dispose()
    {
        GameServer.Stop();
        TestVars.useApiServer.BoolValue = true;
    }

    /// <summary>What LoadingScene does before the login, and novel 1's tables loaded.</summary>
    static void Start()
    {
        BeforeLogin();
        NovelLoader.Instance.SetNovel(1);
        Assert.True(Run(NovelLoader.Instance.LoadTablesForLobby(onOk => onOk())));
        Assert.True(Run(NovelLoader.Instance.LoadTables()));
    }

    static void Restart()
    {
        Application.Quit();
        Harness.Restart();
        Start();
    }

    static void GuestWithNovel()
    {
        Assert.Equal(ErrorCode.Success, Run(Users.Login(LoginMethod.Guest)));
        Assert.Equal(ErrorCode.Success, Run(Users.OpenNovel(1)));
        Assert.Equal(ErrorCode.Success, Run(Users.OpenEpisode(1, 1)));
    }

    /// <summary>A social login makes its own linked account and finds it again in the next run; a
    /// cancelled sign-in fails the login.</summary>
    [Theory]
    [InlineData(LoginMethod.Facebook)]
    [InlineData(LoginMethod.Google)]
    [InlineData(LoginMethod.Naver)]
    public void SocialLoginThenReloginWithTheLastMethod(LoginMethod method)
    {
        Application.platform = RuntimePlatform.Android;
        FB.CancelLogin = GooglePlayGames.PlayGamesPlatform.CancelSignIn = NaverLoginPlugin.CancelLogin = true;
        Assert.Equal(ErrorCode.Fail, Run(Users.Login(method)));
        Assert.Null(Users.UID);
        FB.CancelLogin = GooglePlayGames.PlayGamesPlatform.CancelSignIn = NaverLoginPlugin.CancelLogin = false;

        Assert.Equal(ErrorCode.Success, Run(Users.Login(method)));
        var uid = Users.UID;
        Assert.False(Users.IsGuest);
        Assert.True(method == LoginMethod.Facebook ? Users.IsFacebookLoggined : method == LoginMethod.Google ? Users.IsGoogleLoggined : Users.IsNaverLoggined);

        Restart();
        Application.platform = RuntimePlatform.Android;
        Assert.Equal(method, Users.GetLastLoginMethod());
        Assert.Equal(ErrorCode.Success, Run(Users.Login(Users.GetLastLoginMethod(), true)));
        Assert.Equal(uid, Users.UID);
    }

    [Fact]
    public void NaverTokenKeptFromAnEarlierLoginIsNotLogged()
    {
        Application.platform = RuntimePlatform.Android;
        Assert.Equal(ErrorCode.Success, Run(Users.Login(LoginMethod.Naver)));
        Assert.Equal(ErrorCode.Success, Run(Users.Login(LoginMethod.Naver)));
        Assert.DoesNotContain(Host.Log, l => l.Contains("naver-stand-in-token"));
    }

    /// <summary>Before the novel is opened at the server the user has no record of it: its first episode can open.</summary>
    [Fact]
    public void EpisodeOfANovelNotYetOpenedCanOpen()
    {
        Assert.Equal(ErrorCode.Success, Run(Users.Login(LoginMethod.Guest)));
        int reason = 0;
        Assert.True(Users.CanOpenEpisode(1, 1, ref reason));
    }

    [Fact]
    public void EventsReachBranchAmplitudeAndFirebase()
    {
        Harness.Restart("LoadingScene");
        Do("wait:1", "tap:IntroPanel.OnGuestClick");
        Host.Find("TermsPopup");
        Assert.True(Host.Until(() => Harness.Private<bool>(BranchManager.Instance, "fbInit"), 30));
        BranchManager.Instance.SendContenLevelEvent("Initiate_Level", "1", "1");
        Assert.Equal(new[] { "event Install {affiliation: maybe}", "event App_launch {affiliation: maybe}" }, Branch.record.Lines.GetRange(1, 2));

        Assert.Contains("identity " + Users.UID, Branch.record.Lines);
        Assert.Contains("user " + Users.UID, Amplitude.record.Lines);
        Assert.Contains("user " + Users.UID, FirebaseAnalytics.record.Lines);
        foreach (var lines in new[] { Branch.record.Lines, Amplitude.record.Lines, FirebaseAnalytics.record.Lines })
        {
            Assert.Contains(lines, l => l.StartsWith("event Login"));
            Assert.Contains(lines, l => l.StartsWith("event Initiate_Level"));
        }
    }

    [Fact]
    public void HeartComesBackOnTimeAndTheFullNotificationFollows()
    {
        GuestWithNovel();
        Assert.Equal(ErrorCode.Success, Run(Users.AgreeToPolicies(true, true, true, true)));
        GameServer.ClockShift = TimeSpan.FromMinutes(-31);
        Assert.Equal(ErrorCode.Success, Run(Users.ResetNovel(1)));
        GameServer.ClockShift = TimeSpan.Zero;
        Assert.Equal(2, Users.User.Heart);
        Assert.True(Users.User.NextHeartChargeDate < DateTime.Now.Ticks);

        Assert.True(Host.Until(() => Users.User.Heart == 3, 300));
        Assert.Contains(Host.Log, l => l.Contains("/api/autoUpdateHeart"));
        Assert.InRange(new TimeSpan(Users.User.NextHeartChargeDate - DateTime.Now.Ticks).TotalMinutes, 28, 29.1);
        var scheduled = Assert.Single(Notification.Instance.scheduled);
        Assert.Equal(LocaleTable.GetString("push_client_heratfull_title"), scheduled.title);
        Assert.InRange(scheduled.delayMilliseconds / 60000.0, 58, 59.1);
    }

    /// <summary>The "hearts full" notification falls at the given hour of tomorrow: at night (22 to 7)
    /// only with night push agreed.</summary>
    [Theory]
    [InlineData(12, false, true)]
    [InlineData(3, false, false)]
    [InlineData(3, true, true)]
    [InlineData(22, false, false)]
    public void FullNotificationKeepsOutOfNightHoursUnlessAgreed(int hour, bool nightPush, bool scheduled)
    {
        GuestWithNovel();
        Assert.Equal(ErrorCode.Success, Run(Users.AgreeToPolicies(true, true, true, nightPush)));
        // Three hearts are spent: the first is back in 30 minutes, all of them in 90.
        GameServer.ClockShift = DateTime.Today.AddDays(1).AddHours(hour).AddMinutes(30) - DateTime.Now - TimeSpan.FromMinutes(90);
        Assert.Equal(ErrorCode.Success, Run(Users.ResetNovel(1)));
        Assert.Equal(scheduled ? 1 : 0, Notification.Instance.scheduled.Count);
    }

    /// <summary>Without the API server: a coupon shows an empty reward, a novel starts from the list into
    /// the viewer with its characters, buying spends and gives locally, and the next run reads it all back.</summary>
    [Fact]
    public void LocalModeSavesUserAndNovelsAndReadsThemBack()
    {
        TestVars.useApiServer.BoolValue = false;
        Harness.Restart("IntroScene");
        Do("wait:1", "tap:IntroPanel.OnGuestClick", "tap:TermsPopup.OnCheckAll", "tap:TermsPopup.OnStartClick",
            "tap:TopPanel.OnMenuClick", "tap:ConfigPopup.OnCouponClick", "type:CouponPopup._uiInput=MOONLIGHT", "tap:CouponPopup.SendBtn", "wait:1",
            "tap:NovelCoverSlot.OnSlotClick", "tap:NovelInfoPopup.OnEnterClick");
        Assert.True(Host.Until(() => UnityEngine.Object.FindObjectOfType<ViewerScene>() is ViewerScene viewer && Private<bool>(viewer, "_play")));
        Assert.DoesNotContain(Host.Log, l => l.StartsWith("Exception"));
        Assert.Equal("윤서아", Users.GetNovel(1).GetCharacterLastName(1) + Users.GetNovel(1).GetCharacterFirstName(1));
        var results = new System.Collections.Generic.List<int>();
        StoreUtil.Instance.OnPurchaseResult = results.Add;
        StoreUtil.Instance.BuyProduct(ShopTable.Instance.Get(1));
        StoreUtil.Instance.BuyProduct(ShopTable.Instance.Get(3));
        Assert.Equal(new[] { 1, 3 }, results);
        Assert.Equal(ErrorCode.Success, Run(Users.OpenEpisode(1, 2)));
        Assert.Equal(ErrorCode.Success, Run(Users.BuyItem(1, 3)));
        Assert.Equal(ErrorCode.Disconnect, Run(Users.BuyItem(1, 5)));
        Users.AddGallery(1, 2);
        Assert.Equal(ErrorCode.Success, Run(Users.AgreeToPolicies(true, true, true, false)));
        Assert.True(System.IO.File.Exists(Application.persistentDataPath + "/userdata/novel_1"));

        Restart();
        Assert.Equal(5 - 1, Users.User.Heart);
        Assert.Equal(10 - 5, Users.User.Diamond);
        Assert.True(Users.User.IsOpen(1));
        Assert.False(Users.IsAgreeNeeded());
        var novel = Users.GetNovel(1);
        Assert.True(novel.IsEpisodeOpen(2));
        Assert.True(novel.HasItem(3));
        Assert.True(novel.HaveGallery(2));
        Assert.Equal("도한결", novel.GetCharacterLastName(2) + novel.GetCharacterFirstName(2));
    }

    /// <summary>On Android: an unpaid purchase reports failure; the server refuses a token that the store
    /// has not issued; one that the test lets through carries its event group in the payload, is
    /// confirmed by the server, and the wallet grows.</summary>
    [Fact]
    public void StorePurchaseUnpaidFailsPaidIsConfirmedByTheServer()
    {
        Application.platform = RuntimePlatform.Android;
        Assert.Equal(ErrorCode.Success, Run(Users.Login(LoginMethod.Guest)));
        var results = new System.Collections.Generic.List<int>();
        StoreUtil.Instance.OnPurchaseResult = results.Add;
        StoreUtil.Instance.Init();
        Assert.True(Host.Until(() => StoreUtil.Instance.GetProductMeta(ShopTable.Instance.Get(3)) != null, 30));

        StoreUtil.Instance.BuyProduct(ShopTable.Instance.Get(3));
        Assert.True(Host.Until(() => results.Count == 1, 30));
        Assert.Equal(0, results[0]);
        Assert.Equal(0, Users.User.Diamond);

        var spring = ShopTable.Instance.Get(5);
        var group = StoreUtil.Instance.GetEventGroup();
        Assert.False(Users.User.IsBought(spring.Index, group.Index));
        Assert.Equal(ErrorCode.InvalidPurchaseToken, Run(Users.ConfirmGooglePurchase(spring.GoogleProductId, "token.GPA.stand-in.1", group.Index)));
        StandInStore.LetNextPurchaseThrough();
        StoreUtil.Instance.BuyProduct(spring, group.Index);
        Assert.True(Host.Until(() => results.Count == 2, 300));
        Assert.Equal(spring.Index, results[1]);
        Assert.Contains(Host.Log, l => l.Contains("groupIndex from payload " + group.Index));
        Assert.Contains(Host.Log, l => l.Contains("/api/confirmGooglePurchase"));
        Assert.Equal(spring.Diamond, Users.User.Diamond);
        Assert.Equal(5 + spring.Heart, Users.User.Heart);
        Assert.True(Users.User.IsBought(spring.Index, group.Index));
    }

    /// <summary>A store set up before the shop table loaded registers the products at its next Init.</summary>
    [Fact]
    public void StoreInitBeforeTheShopTableRegistersTheProductsAtTheNextInit()
    {
        Application.platform = RuntimePlatform.Android;
        ShopTable.Instance.CleanUp(true);
        StoreUtil.Instance.Init();
        Assert.True(TableResultHelper.IsSuccess(Run(ShopTable.Instance.LoadTable())));
        StoreUtil.Instance.Init();
        Assert.True(Host.Until(() => StoreUtil.Instance.GetProductMeta(ShopTable.Instance.Get(3)) != null, 30));
    }
}
