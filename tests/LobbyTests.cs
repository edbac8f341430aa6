using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using NovelServer;
using Spine.Unity;
using UniRx.Async;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Harness;

/// <summary>
/// The lobby scene and its panels as a reader reaches it: the novel list's start on
/// novel 1 already read, then the player's steps, against the server stand-in.
/// </summary>
public class LobbyTests : IDisposable
{
    public LobbyTests()
    {
        Fresh();
        GameServer.Start();
    }

    public void Dispose() { GameServer.Stop(); }

    static UserManager Users { get { return UserManager.Instance; } }

    /// <summary>The guest's first start, episode 1 opened and read to its end (or only opened) and
    /// what else the reader did at the server; a later start, then the novel's start into the lobby.</summary>
    static LobbyScene Lobby(bool read = true, params Func<UniTask<ErrorCode>>[] also)
    {
        // The first start makes the account that the server calls below act on.
        NovelListTests.Start();
        Assert.Equal(ErrorCode.Success, Run(Users.OpenNovel(1)));
        Assert.Equal(ErrorCode.Success, Run(Users.OpenEpisode(1, 1)));
        if (read) Assert.Equal(ErrorCode.Success, Run(Users.EndEpisode(1, 1, 2, 30)));
        // The extra calls run in the given order after the reading, and each one must return
        // Success.
        foreach (var call in also) Assert.Equal(ErrorCode.Success, Run(call()));
        // The second start loads the state the server now holds, so the lobby reflects the calls
        // above.
        NovelListTests.Start();
        Do("tap:NovelCoverSlot.OnSlotClick", "tap:NovelInfoPopup.OnEnterClick");
        Assert.True(Host.Until(() => Scene() == "LobbyScene"));
        var lobby = (LobbyScene)Host.Find("LobbyScene");
        // _load turning true marks the lobby as loaded; one more wait step follows before it is
        // handed back.
        Assert.True(Host.Until(() => Private<bool>(lobby, "_load")));
        Do("wait:1");
        return lobby;
    }

    /// <summary>
    /// With episode 1 read, the coupon brings the diamonds to 12, and it gives the long hair item
    /// that the deco test equips.
    /// </summary>
    static UniTask<ErrorCode> Coupon() { return Users.UseCoupon("MOONLIGHT"); }



    static string Scene() { return SceneManager.GetActiveScene().name; }

    /// <summary>
    /// Only components that are active and enabled count, so hidden panels drop out of the result.
    /// </summary>
    static T[] Shown<T>() where T : Behaviour { return UnityEngine.Object.FindObjectsOfType<T>().Where(c => c.isActiveAndEnabled).ToArray(); }

    [Fact]
    public void LobbyShowsTheNovelAndItsCharactersWearingTheirItems_BrowseAndZoom()
    {
        var lobby = Lobby();
        var panel = Shown<LobbyPanel>().Single();
        Assert.Equal("title_1", Private<UITexture>(panel, "titleImage").mainTexture.name);
        // Theme object 1 is active, the novel's main music played, and the first character wears
        // items 1 and 2 on a custom skin.
        Assert.True(Private<GameObject[]>(panel.GetComponent<ThemeChange>(), "themeObjs")[1].activeSelf);
        Assert.Contains("PlayMusicAsync bgm_main_1", Host.Log);
        Assert.True(Shows("윤서아") && Shows("서점의 새 아르바이트생"));
        Assert.Equal(new[] { 1, 2 }, Private<List<int>>(Private<DecoPanel>(lobby, "decoPanel"), "itemList"));
        Assert.Equal("customSkin", Private<SkeletonAnimation>(lobby, "curSkeletonAnimation").skeleton.Skin.Name);

        Do("tap:LobbyPanel.OnRightClick", "wait:1");
        // One right tap shows the second character with a 10 label; a second tap past the end
        // shows the last-character notice.
        Assert.True(Shows("도한결") && Shows("10"));
        Do("tap:LobbyPanel.OnRightClick");
        Assert.True(Shows(LocaleTable.GetString("lobby_last_char")));
        Do("wait:1", "tap:LobbyPanel.OnLeftClick", "wait:1");
        Assert.True(Shows("윤서아"));

        Do("tap:LobbyPanel.OnZoomClick", "wait:1");
        Assert.Equal("icon_zoomIn", Private<UISprite>(panel, "zoomSprite").spriteName);
        // Zooming sets the zoom-in icon and scales the background root to 1.4.
        Assert.Equal(1.4f, Private<GameObject>(lobby, "bgRoot").transform.localScale.x, 3);

        // The same by touch, once the menu popup has been opened and closed: a swipe to the left
        // shows the next character, a pinch in zooms out.
        Do("tap:TopPanel.OnMenuClick", "wait:1", "tap:ConfigPopup.OnCloseClick", "wait:1");
        Do("swipe:Left", "wait:1");
        Assert.True(Shows("도한결"));
        Do("pinch:0.5", "wait:1");
        // A pinch of 0.5 zooms out again, so the icon switches back.
        Assert.Equal("icon_zoomOut", Private<UISprite>(panel, "zoomSprite").spriteName);
    }

    [Fact]
    public void CurrentEpisodeShowsItsPrice_StartSpendsOrSaysWhyNotAndOpensTheViewer()
    {
        Lobby();
        var panel = Shown<LobbyPanel>().Single();
        Assert.True(Shows(LocaleTable.GetString("lobby_episode_text", 2, 2)) && Shows("2화 빌린 책"));
        Assert.True(Private<GameObject>(panel, "heartObject").activeSelf);
        // Episode 2 of 2 is current, and it costs 1 heart.
        Assert.Equal("1", Private<UILabel>(panel, "heartLabel").text);
        // The secret story asks 5 diamonds of the 2 that episode 1 gave.
        Do("tap:LobbyPanel.OnSecretClick", "tap:SecretSlot.OnEpispodeBuy");
        Assert.True(Shows(LocaleTable.GetString("error_lack_dia")));
        // The lack of diamonds leads on to the shop; the two close taps then leave the shop and
        // the secret panel.
        Assert.True(Host.Until(() => Shown<ShopPanel>().Length == 1));
        Do("tap:TopPanel.OnCloseClick", "tap:TopPanel.OnCloseClick");

        Do("tap:LobbyPanel.OnStartClick");
        Assert.True(Host.Until(() => Scene() == "ViewerScene"));
        // Starting takes one of the 5 hearts, leaves the diamonds alone, and opens episode 2.
        Assert.Equal((5 - 1, 2), (Users.User.Heart, Users.User.Diamond));
        Assert.True(Users.IsEpisodeOpen(1, 2));
    }

    /// <summary>An episode whose earlier episode is unread (a secret story), or not released yet (the
    /// lobby's current episode after episode 2): the lobby says why and spends nothing.</summary>
    [Theory]
    [InlineData(3, "secretstory_lock_text", "1")]
    [InlineData(5, "secretstory_update_text", "2099.12.31")]
    public void EpisodeThatCannotOpenSaysWhy(int episode, string key, string arg)
    {
        int diamonds;
        if (episode == 3)
        {
            // Episode 1 is only opened, not read, so episode 3 stays locked; the buy is called
            // straight on the slot.
            Lobby(false, Coupon);
            Do("tap:LobbyPanel.OnSecretClick");
            var slot = Shown<SecretSlot>().Single();
            Assert.True(Private<GameObject>(slot, "lockObj").activeSelf);
            diamonds = Users.User.Diamond;
            slot.OnEpispodeBuy();
        }
        else
        {
            // Reading episode 2 makes the lobby's current episode 5, which is not released yet.
            Lobby(true, Coupon, () => Users.OpenEpisode(1, 2), () => Users.EndEpisode(1, 2, 5, 101));
            diamonds = Users.User.Diamond;
            Do("tap:LobbyPanel.OnStartClick");
        }
        // arg fills the locale text: the episode to read first for the lock, or the release date
        // for the update message.
        Assert.True(Host.Until(() => Shows(LocaleTable.GetString(key, arg))));
        Assert.False(Users.IsEpisodeOpen(1, episode));
        // The refusal comes before any charge, so the diamond count is unchanged.
        Assert.Equal(diamonds, Users.User.Diamond);
    }

    /// <summary>The server holds episode 2, already opened, as the next one while the reading is still on
    /// episode 1: start enters episode 2.</summary>
    [Fact]
    public void StartEntersTheNextEpisodeThatTheServerHolds()
    {
        Lobby(true, () => Users.OpenEpisode(1, 2), () =>
        {
            GameServer.Stop();
            var path = Path.Combine(DataDir, "server-users.json");
            var users = JObject.Parse(File.ReadAllText(path));
            // SelectToken throws when its wildcard matches more than one token, so this relies on
            // the fresh data folder holding a single account.
            var novel = users.SelectToken("Accounts.*.Novels.1");
            novel["readEpisodeIndex"] = 1;
            novel["nextEpisodeIndex"] = 2;
            File.WriteAllText(path, users.ToString());
            GameServer.Start();
            // This step makes no server call and just reports Success itself.
            return new UniTask<ErrorCode>(ErrorCode.Success);
        });
        Do("tap:LobbyPanel.OnStartClick");
        ViewerScene viewer = null;
        // _play marks the viewer as playing; by then the title of episode 2 is shown.
        Assert.True(Host.Until(() => (viewer = UnityEngine.Object.FindObjectOfType<ViewerScene>()) != null && Private<bool>(viewer, "_play")));
        Assert.True(Shows("2화 빌린 책"));
    }

    [Fact]
    public void DecoListsByCategory_PreviewsBuysWithTheLoveToast_EquipsAndUnequips()
    {
        Lobby(true, Coupon);
        Do("tap:LobbyPanel.OnDecoClick", "wait:1");
        var deco = Shown<DecoPanel>().Single();
        Func<string[]> items = () => Shown<ItemSlot>().Select(s => Private<UILabel>(s, "nameLabel").text).ToArray();
        Assert.Equal(new[] { "단발 머리", "긴 머리" }, items());
        // The long hair (the coupon's) takes the place of the short one.
        Do("tap:ItemSlot[1].OnItemSelect", "tap:DecoPanel.OnInfoButtonClick");
        // Item 4 takes the place of item 1, leaving 2 and 4 equipped; the values are sorted
        // because their order is not fixed.
        Assert.True(Host.Until(() => Users.GetNovel(1).GetCharacter(1).EquippedItems.Values.OrderBy(i => i).SequenceEqual(new[] { 2, 4 })));
        Do("tap:DecoPanel.OnCategoryClick/btn_001");
        // Each category button lists only the items of its own category.
        Assert.Equal(new[] { "앞치마" }, items());
        Do("tap:DecoPanel.OnCategoryClick/btn_004");
        Assert.Equal(new[] { "밤 산책 세트" }, items());
        Do("tap:DecoPanel.OnCategoryClick/btn_003");
        Assert.Equal(new[] { "동그란 안경" }, items());

        Do("tap:ItemSlot.OnItemSelect");
        Assert.Contains(3, Private<List<int>>(deco, "itemList"));
        // Selecting an item not yet owned adds it to the preview list and shows the buy button,
        // without buying it.
        Assert.True(Private<GameObject[]>(deco, "buttons")[0].activeSelf);
        Assert.False(Users.GetNovel(1).HasItem(3));

        Do("tap:DecoPanel.OnInfoButtonClick");
        Assert.True(Host.Until(() => Shows("서아의 매력이 5 올랐습니다.")));
        var novel = Users.GetNovel(1);
        Assert.Equal(12 - 5, Users.User.Diamond);
        // Buying costs 5 of the 12 diamonds, equips item 3 under key 200, and raises the love from
        // 3 to 8, which the lobby panel's label also shows.
        Assert.Equal(3, novel.GetCharacter(1).EquippedItems[200]);
        Assert.Equal(3 + 5, novel.GetLove(1));
        Assert.Equal("8", Private<UILabel>(Shown<LobbyPanel>().Single(), "loveLabel").text);

        Do("wait:1", "tap:DecoPanel.OnInfoButtonClick", "wait:1");
        // Pressing the info button on a worn item takes it off and out of the preview list.
        Assert.False(novel.GetCharacter(1).EquippedItems.ContainsKey(200));
        Assert.DoesNotContain(3, Private<List<int>>(deco, "itemList"));
        Do("tap:DecoPanel.OnInfoButtonClick", "wait:1");
        Assert.Equal(3, novel.GetCharacter(1).EquippedItems[200]);
        // Pressing again puts it back on with no second charge, since the item is now owned.
        Assert.Equal(12 - 5, Users.User.Diamond);
    }

    [Fact]
    public void GalleryShowsThePicturesThatReadingOpened_OneFullScreen()
    {
        // The reading's reward draw (group 21) gives its picture when the other prize is left out.
        var branches = Path.Combine(ServerOnCopy(), "Branch_1.json");
        File.WriteAllLines(branches, File.ReadAllLines(branches).Where(l => !l.Contains("\"Index\":211,")));
        // With the other prize gone, the branch choice in group 21 unlocks the second picture,
        // making one of two or 50%.
        Lobby(true, () => Users.SelectBranch(1, 21));
        Do("tap:LobbyPanel.OnPictureClick");
        Assert.True(Shows("진행률 50% (1/2)"));
        var slots = Shown<PictureSlot>();
        Assert.Equal(new[] { true, false }, slots.Select(s => Private<GameObject>(s, "lockObj").activeSelf));

        // A tap on the locked first slot opens nothing, so the full view shows the second picture.
        slots[0].OnSlotClick();
        Do("tap:PictureSlot[1].OnSlotClick");
        var full = Private<PictureFullPanel>(Shown<GalleryPanel>().Single(), "pictureFullPanel");
        Assert.True(Host.Until(() => full.gameObject.activeSelf));
        Assert.True(full.IsShow);
        Assert.Equal("gallery_1_2", Private<GameObject>(full, "galleryObj").name);
        Do("tap:PictureFullPanel.OnCloseClick", "wait:1");
        // Closing hides the panel and also turns its object off.
        Assert.False(full.IsShow || full.gameObject.activeSelf);

        // Opened again, the gallery shows its pictures again.
        Do("tap:TopPanel.OnCloseClick", "tap:LobbyPanel.OnPictureClick");
        // Opening again rebuilds the same two slots instead of adding to them.
        Assert.Equal(2, Shown<PictureSlot>().Length);
    }

    /// <summary>A picture whose art fails to load leaves the full view closed, and another picture still
    /// opens in it; slots keep the table's shape when it is wider than tall.</summary>
    [Fact]
    public void APictureThatFailsToLoadLeavesTheFullViewUsable_SlotsKeepTheTablesShape()
    {
        var gallery = Path.Combine(ServerOnCopy(), "Gallery_1.json");
        // Blanking the first picture's art name makes loading it fail.
        File.WriteAllText(gallery, File.ReadAllText(gallery).Replace("\"gallery_1_1\"", "\"\""));
        var lobby = Lobby();
        Private<UITable>(Private<GalleryPanel>(lobby, "galleryPanel"), "table").GetComponent<UIWidget>().width = 300;
        TestVars.openGallery.BoolValue = true;
        // The table is set 300 wide, and the gallery switch is on only for these taps; finally
        // turns it off even if a step throws.
        try { Do("tap:LobbyPanel.OnPictureClick", "wait:1", "tap:PictureSlot.OnSlotClick", "wait:1", "tap:PictureSlot[1].OnSlotClick"); }
        finally { TestVars.openGallery.BoolValue = false; }
        // Each slot comes out 100 wide and 33 high.
        Assert.All(Shown<PictureSlot>(), s => Assert.Equal((100, 33), (s.GetComponent<UIWidget>().width, s.GetComponent<UIWidget>().height)));
        var full = Private<PictureFullPanel>(Shown<GalleryPanel>().Single(), "pictureFullPanel");
        Assert.True(Host.Until(() => full.gameObject.activeSelf));
        // After the first picture fails, the second still opens in the full view.
        Assert.Equal("gallery_1_2", Private<GameObject>(full, "galleryObj").name);
    }

    [Fact]
    public void SecretStoriesListWithTheirStates_BuyOpensOne_StartOpensTheViewer()
    {
        Lobby(true, Coupon);
        Do("tap:LobbyPanel.OnSecretClick");
        Assert.True(Shows("시크릿 서점 주인의 편지"));
        var slot = Shown<SecretSlot>().Single();
        Assert.True(Private<GameObject>(slot, "buyObj").activeSelf);

        Do("tap:SecretSlot.OnEpispodeBuy");
        // The buy costs 5 of the 12 diamonds; once the server answers, the slot swaps its buy
        // button for its start button.
        Assert.True(Host.Until(() => Private<GameObject>(slot, "startObj").activeSelf));
        Assert.True(Users.IsEpisodeOpen(1, 3));
        Assert.Equal(12 - 5, Users.User.Diamond);

        Do("tap:SecretSlot.OnEpispodeStart");
        Assert.True(Host.Until(() => Scene() == "ViewerScene"));
        // Starting records episode 3 as the last secret episode read.
        Assert.Equal(3, Users.GetNovel(1).LastReadSecretEpisode);
    }

    [Fact]
    public void VoicePanelOpensAndCloses_BackReturnsToTheNovelList()
    {
        Lobby();
        Do("tap:LobbyPanel.OnVoiceClick");
        // The voice panel takes the lobby panel's place until it is closed.
        Assert.True(Shown<VoicePanel>().Length == 1 && Shown<LobbyPanel>().Length == 0 && Shows("음성"));
        Do("tap:VoicePanel.OnCloseClick");
        Assert.True(Shown<VoicePanel>().Length == 0 && Shown<LobbyPanel>().Length == 1);

        Do("tap:TopPanel.OnCloseClick");
        Assert.True(Host.Until(() => Scene() == "NovelListScene"));
        Host.Find("NovelCoverSlot");
    }

    [Fact]
    public void BackKeyClosesThePopupThenThePanelThenLeavesForTheNovelList()
    {
        Lobby();
        // The menu popup opens above the secret panel, so each Escape closes one layer: the popup,
        // then the panel, then the lobby itself.
        Do("tap:LobbyPanel.OnSecretClick", "tap:TopPanel.OnMenuClick", "wait:1");
        var config = Shown<ConfigPopup>().Single();
        Do("key:Escape");
        Assert.False(config.IsShow);
        Assert.Single(Shown<SecretPanel>());
        Do("key:Escape");
        Assert.True(Shown<SecretPanel>().Length == 0 && Shown<LobbyPanel>().Length == 1);
        Do("key:Escape");
        Assert.True(Host.Until(() => Scene() == "NovelListScene"));
    }
}
