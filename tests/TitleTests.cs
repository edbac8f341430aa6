/*
 * Plays the title scene from a restart into IntroScene, as the player would, against a local
 * GameServer. Each test picks the platform and build number after the restart, waits for the login
 * buttons, and taps through popups by component and method name. Login state such as the chosen
 * method and accepted terms carries over to a later Run in the same test, which the auto-login
 * tests depend on. Success is judged by the active scene, the visible label texts, the log, and
 * the platform calls recorded by Application, Alert and WebView.
 */
using System;
using System.Linq;
using Facebook.Unity;
using NovelServer;
using PaperPlaneTools;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Harness;

/// <summary>
/// The title scene from the intro on (with the UID console action), driven by the player's steps
/// against the server stand-in.
/// </summary>
public class TitleTests : IDisposable
{
    public TitleTests()
    {
        Harness.Fresh();
        GameServer.Start();
    }

    public void Dispose() { GameServer.Stop(); }

    /// <summary>A start of the game from the intro on that platform, with that build number.</summary>
    static void Run(RuntimePlatform platform = RuntimePlatform.LinuxEditor, int build = 1)
    {
        // The platform and both build numbers are set right after the restart, so they are in
        // place before the title checks them.
        Harness.Restart("IntroScene");
        Application.platform = platform;
        BuildVersionManager.Instance._androidBuildVersion = BuildVersionManager.Instance._iosBuildVersion = build;
    }

    /// <summary>The login buttons on screen once the title shows them (within that many frames), by name.</summary>
    static string[] LoginButtons(int frames = Host.StepTimeoutFrames)
    {
        // A button counts only when the grid is active and its own object is active. If the grid
        // never shows within the given frames, the result is empty, which is how the update test
        // checks that no buttons appear.
        var panel = Host.Find("IntroPanel");
        var grid = Harness.Private<UIGrid>(panel, "buttonsGrid").gameObject;
        Host.Until(() => grid.activeInHierarchy, frames);
        return new[] { "guestButton", "googleButton", "facebookButton", "naverButton" }
            .Where(n => grid.activeInHierarchy && Harness.Private<GameObject>(panel, n).activeSelf).ToArray();
    }


    static void FirstLogin()
    {
        // The full first-time path: guest login, accept all terms, start, then wait for the novel
        // list scene.
        Run();
        LoginButtons();
        Host.Do("tap:IntroPanel.OnGuestClick");
        Host.Do("tap:TermsPopup.OnCheckAll");
        Host.Do("tap:TermsPopup.OnStartClick");
        Assert.True(Host.Until(() => SceneManager.GetActiveScene().name == "NovelListScene"));
    }

    [Fact]
    public void TablesLoadBehindTheTitleAndADisconnectRetriesOnOk()
    {
        // With the server down, the table load behind the title fails and a notice with
        // error_disconnect appears. Starting the server before tapping OK lets the retry succeed,
        // which brings up the buttons and the loaded tables.
        GameServer.Stop();
        Run();
        Host.Find("NoticePopup");
        Assert.Contains(LocaleTable.GetString("error_disconnect"), UILabel.VisibleTexts());
        GameServer.Start();
        Host.Do("tap:NoticePopup.OnOk");
        // The editor platform offers only guest login; the theory below shows which extra buttons
        // Android and iPhone add.
        Assert.Equal(new[] { "guestButton" }, LoginButtons());
        Assert.Equal("title_1", NovelListTable.Instance.Get(1).TitleImage);
        Assert.Equal(1, ConfigTable.AosMinVersion);
    }

    [Theory]
    [InlineData(RuntimePlatform.LinuxEditor, new[] { "guestButton" })]
    [InlineData(RuntimePlatform.Android, new[] { "guestButton", "googleButton", "facebookButton", "naverButton" })]
    [InlineData(RuntimePlatform.IPhonePlayer, new[] { "guestButton", "facebookButton", "naverButton" })]
    public void FirstRunShowsTheLoginButtonsThatThePlatformAllows(RuntimePlatform platform, string[] buttons)
    {
        Run(platform);
        Assert.Equal(buttons, LoginButtons());
    }

    [Fact]
    public void GuestLoginTakesTheTermsAndLetsTheNovelListLoad()
    {
        FirstLogin();
        // Accepting all terms during the first login clears the agreement requirement.
        Assert.False(UserManager.Instance.IsAgreeNeeded());
        Assert.True(Host.Until(() => Logged("SceneChanger.ActiveScene NovelListScene")));
    }

    [Fact]
    public void CancelledSignInShowsTheLoginErrorAndKeepsTheButtons()
    {
        Run(RuntimePlatform.Android);
        LoginButtons();
        // FB.CancelLogin makes the Facebook sign-in cancel, which should show error_login and
        // leave all four Android buttons in place.
        FB.CancelLogin = true;
        Host.Do("tap:IntroPanel.OnFacebookClick");
        Host.Find("NoticePopup");
        Assert.Contains(LocaleTable.GetString("error_login"), UILabel.VisibleTexts());
        Assert.Equal(4, LoginButtons().Length);
    }

    [Fact]
    public void SecondRunLogsInByItselfAndSkipsTheTerms()
    {
        // The first login saves the guest method, so the next run logs in by itself and never
        // opens the terms popup.
        FirstLogin();
        Run();
        Assert.True(Host.Until(() => SceneManager.GetActiveScene().name == "NovelListScene"));
        Assert.True(Logged("Login: login method Guest"));
        Assert.Null(UnityEngine.Object.FindObjectOfType<TermsPopup>());
    }

    [Fact]
    public void FailedAutoLoginFallsBackToTheButtons()
    {
        Run(RuntimePlatform.Android);
        LoginButtons();
        // Reaching the terms popup after a Facebook sign-in is enough for Facebook to become the
        // saved method.
        Host.Do("tap:IntroPanel.OnFacebookClick");
        Host.Find("TermsPopup");
        Run(RuntimePlatform.Android);
        // The saved Facebook login is retried and cancelled, so the title falls back to its four
        // buttons; the log shows which method was tried.
        FB.CancelLogin = true;
        Assert.Equal(4, LoginButtons().Length);
        Assert.True(Logged("Login: login method Facebook"));
    }

    [Theory]
    [InlineData(RuntimePlatform.Android, "market://details?id=YOUR_ANDROID_PACKAGE_NAME")]
    [InlineData(RuntimePlatform.IPhonePlayer, "itms-apps://itunes.apple.com/app/idYOUR_APPLE_APP_ID")]
    public void BuildBelowTheMinimumShowsOnlyTheUpdateAlert(RuntimePlatform platform, string store)
    {
        // Build 0 is below the minimum version, which is 1 per AosMinVersion in the disconnect
        // test, so only the update alert shows.
        Run(platform, build: 0);
        Assert.True(Host.Until(() => Alert.shown.Count == 1));
        Alert.shown[0].Press(LocaleTable.GetString("common_popup_ok"));
        Assert.Equal(store, Application.openedUrls.Single());
        // Only 60 frames are waited here, because the buttons are expected never to appear and the
        // scene stays on LoadingScene.
        Assert.Empty(LoginButtons(60));
        Assert.Equal("LoadingScene", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void BackKeyClosesThePopupFirstThenAsksBeforeQuitting()
    {
        Run();
        LoginButtons();
        Host.Do("tap:IntroPanel.OnGuestClick");
        // OnOk1 opens the service terms page in the web view.
        Host.Do("tap:TermsPopup.OnOk1");
        Assert.Equal(GameConfig.Instance.SERVICE_URL, WebView.page);
        // The first Escape only closes the web view and opens no notice; the second asks
        // quit_confirm, and Yes requests the quit.
        Host.Do("key:Escape");
        Assert.Null(WebView.page);
        Assert.Null(UnityEngine.Object.FindObjectOfType<NoticePopup>());
        Host.Do("key:Escape");
        Assert.Contains(LocaleTable.GetString("quit_confirm"), UILabel.VisibleTexts());
        Host.Do("tap:NoticePopup.OnYes");
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void UidActionLogsTheUidAndDeviceIdWhereTheServerProfileHasTheConsole()
    {
        Run();
        LoginButtons();
        Host.Do("tap:IntroPanel.OnGuestClick");
        // Under the default server profile the UID console action is not available, so Host.Do
        // throws.
        Assert.Throws<InvalidOperationException>(() => Host.Do("console:UID"));
        Run();
        // After switching to the dev profile, the action logs the UID and the device id.
        Host.Do("console:서버=dev");
        LoginButtons();
        Host.Do("tap:IntroPanel.OnGuestClick");
        Host.Do("console:UID");
        Assert.True(Logged("UID: " + UserManager.Instance.UID));
        Assert.True(Logged("Device ID: " + UserManager.Instance.GetDeviceId()));
        Host.Do("console:서버=real");
    }

    [Fact]
    public void ProgressBarKeepsOnePaceHoweverOftenItStarts()
    {
        var panel = new GameObject("panel").AddComponent<IntroPanel>();
        // Starting the bar again after a stop must not speed it up. After 30 frames the slider
        // must read 0.27 to three decimals.
        panel.StartProgress();
        panel.StopProgress();
        panel.StartProgress();
        Host.Frames(30);
        Assert.Equal(0.27f, Harness.Private<UISlider>(panel, "progressSlider").value, 3);
    }
}
