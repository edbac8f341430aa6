using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Harness;

/// <summary>
/// Each Lunar Console switch (TestVars), set by the player's console step, changes what its
/// readers do; the lobby's two console actions.
/// </summary>
public class ConsoleTests : IDisposable
{
    public ConsoleTests()
    {
        Fresh();
        NovelServer.GameServer.Start();
        // The console is on only where the server profile says so: the dev server, picked before the title.
        Do("console:서버=dev");
    }

    /// <summary>The switches live as long as the process, as the console keeps them; back to their defaults.</summary>
    public void Dispose()
    {
        NovelServer.GameServer.Stop();
        // The server profile goes back to real last, because the console takes the earlier
        // commands only under the dev profile.
        Do("console:강제 에러코드=0", "console:강제 이벤트그룹=0", "console:갤러리=0", "console:시크릿=0", "console:캐릭터=0", "console:릴리즈=1", "console:서버=real");
    }

    /// <summary>
    /// Console switches take their value as the text 1 or 0.
    /// </summary>
    static string On(bool on) { return on ? "1" : "0"; }

    /// <summary>Novel 1's lobby, entered from the novel list once its first episode is open.</summary>
    static void Lobby()
    {
        NovelListTests.Start();
        Run(UserManager.Instance.OpenNovel(1));
        Run(UserManager.Instance.OpenEpisode(1, 1));
        // The taps enter through the first cover slot and its info popup, which works only because
        // novel 1 and its episode 1 were opened at the server just before. The wait lets
        // LobbyScene load before it is looked for.
        Do("tap:NovelCoverSlot.OnSlotClick", "tap:NovelInfoPopup.OnEnterClick", "wait:2");
        Host.Find("LobbyScene");
    }

    [Fact]
    public void ForcedErrorCodeIsShownAsThatErrorUntilTheTitleClearsIt()
    {
        NovelListTests.Start();
        // With code 401 forced, entering the novel fails with the lack-of-diamonds message, and
        // the game stays on the novel list.
        Do("console:강제 에러코드=401", "tap:NovelCoverSlot.OnSlotClick", "tap:NovelInfoPopup.OnEnterClick", "wait:1");
        Assert.True(Shows(LocaleTable.GetString("error_lack_dia")));
        Assert.Equal("NovelListScene", SceneManager.GetActiveScene().name);

        // Starting again passes through the title, which sets the forced code back to 0.
        NovelListTests.Start();
        Assert.Equal(0, TestVars.forceErrorCode.IntValue);
    }

    [Fact]
    public void ForcedEventGroupIsTheOneTheShopShowsAndItsClickOnlyPlaysTheEffect()
    {
        NovelListTests.Start(RuntimePlatform.Android);
        // The diamond button opens the shop, on the Android platform that the start picked.
        Do("console:강제 이벤트그룹=2", "tap:TopPanel.OnDiaClick");
        var item = (EventShopItem)Host.Find("EventShopItem");
        // Shop entry 6 belongs to the forced group 2, so only that group's package is shown.
        Assert.Equal(6, item.shopData.Index);
        Assert.True(Shows("여름 패키지") && !Shows("봄맞이 패키지"));
        // The click ends in the purchased animation state, and no purchase failure appears in the
        // log.
        Do("tap:EventShopItem.OnShopClick", "wait:3");
        Assert.Equal("Slot_Shop_Event_purchased", Private<Animator>(item, "animator").currentState);
        Assert.DoesNotContain(Host.Log, l => l.Contains("OnPurchaseFailed"));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void OpenSwitchesOpenEveryPictureSecretStoryAndCharacter(bool open)
    {
        Do("console:갤러리=" + On(open), "console:시크릿=" + On(open), "console:캐릭터=" + On(open));
        Lobby();
        // Two right taps reach the last character slot, whose label shows exactly when the
        // character switch is on.
        Do("tap:LobbyPanel.OnRightClick", "wait:1", "tap:LobbyPanel.OnRightClick", "wait:1");
        Assert.Equal(open, Shows("아직 만나지 못한 손님"));

        Do("tap:LobbyPanel.OnPictureClick", "wait:1");
        var gallery = Host.Find("GalleryPanel");
        // When open, every picture slot has its lock hidden and the first slot's tap fills the
        // full view; when closed, the locks show and the full view stays shut.
        Assert.All(Private<System.Collections.Generic.List<PictureSlot>>(gallery, "pictureSlots"), s => Assert.Equal(open, !Private<GameObject>(s, "lockObj").activeSelf));
        Do("tap:PictureSlot.OnSlotClick", "wait:1");
        Assert.Equal(open, Private<PictureFullPanel>(gallery, "pictureFullPanel").IsShow);

        Do("tap:TopPanel.OnCloseClick", "tap:LobbyPanel.OnSecretClick", "wait:1");
        Assert.Equal(open, Private<GameObject>(Host.Find("SecretSlot"), "startObj").activeSelf);
        int reason = 0;
        UserManager.Instance.CanOpenEpisode(1, 3, ref reason);
        // For episode 3, CanOpenEpisode reports 1 through reason with the secret switch on, and 4
        // with it off.
        Assert.Equal(open ? 1 : 4, reason);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void WithReleaseDatesIgnoredUnreleasedNovelsAndEpisodesAreListed(bool use)
    {
        var novels = Path.Combine(ServerOnCopy(), "NovelList.json");
        // The edit on the copy moves one record's release date far into the future, which makes
        // that novel unreleased.
        File.WriteAllText(novels, File.ReadAllText(novels).Replace("\"2020-01-01\",\"Day\":\"\",\"Order\":1,\"Mark\":2", "\"2099-12-31\",\"Day\":\"\",\"Order\":1,\"Mark\":2"));
        Do("console:릴리즈=" + On(use));
        NovelListTests.Start();
        var covers = UnityEngine.Object.FindObjectsOfType<NovelCoverSlot>().Where(s => s.isActiveAndEnabled);
        // With release dates in use, the unreleased novel's cover is missing; with them ignored,
        // it is listed.
        Assert.Equal(!use, covers.Any(c => Private<UILabel>(c, "titleLabel").text == "유리 정원"));
        Do("tap:NovelCoverSlot.OnSlotClick", "wait:1");
        // The popup of the first cover shows its day text and episode count: 2 when release dates
        // count, and 3 when the unreleased episode is listed too.
        Assert.True(Shows(LocaleTable.GetString("novelinfopopup_day_text", "월") + " | " + LocaleTable.GetString("novelinfopopup_episodenumber_text", use ? 2 : 3)));
    }

    [Theory]
    [InlineData("게임 리셋", "userdata")]
    [InlineData("캐시(번들, 테이블) 삭제 후 종료", "tables/NovelList")]
    public void LobbyActionsClearTheSavesOrTheTablesAndQuit(string action, string saved)
    {
        Lobby();
        Do("console:" + action);
        // Each action asks for a quit, deletes its own path under persistentDataPath, and leaves
        // no last login method behind.
        Assert.True(Application.quitRequested);
        Assert.False(Path.Exists(Path.Combine(Application.persistentDataPath, saved)));
        Assert.Equal(LoginMethod.None, UserManager.Instance.GetLastLoginMethod());
    }
}
