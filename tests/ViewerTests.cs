/*
 * Plays novel 1's first episode in the viewer scene against a game server started in-process, and
 * checks what the scene and its managers hold as the script index advances. xUnit builds a new
 * class instance for each test, so the constructor and Dispose wrap every test with a reset, a
 * server start and a server stop. A test logs in, loads ViewerScene and waits for its `_play`
 * flag. It then advances by tapping NextTouch until the private `_index` passes a row, and reads
 * state through `Private`. Server-side progress is read back from server-users.json. Some tests
 * send hand-built rows straight to a manager and judge, by how far `_index` moves, how many turns
 * that command ended.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NovelServer;
using UniRx.Async;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Harness;

/// <summary>
/// The viewer reading novel 1's script (stubs/Server/data/Novel_1.json) row by row, tapped through
/// as the player taps, after a guest login that opened episode 1 as the novel list does.
/// </summary>
public class ViewerTests : IDisposable
{
    static UserManager Users { get { return UserManager.Instance; } }

    public ViewerTests()
    {
        // Reset comes before the server starts, so the server comes up on the state Fresh leaves.
        Fresh();
        GameServer.Start();
    }

    /// <summary>
    /// Runs after every test, so each test's server is stopped before the next constructor starts
    /// another.
    /// </summary>
    public void Dispose() { GameServer.Stop(); }

    /// <summary>What LoadingScene and the novel list do before the viewer: tables, guest login, novel 1 and its first episode open.</summary>
    internal static void Login(bool openEpisode)
    {
        BeforeLogin();
        // Each server call is asserted separately, so a failing step stops the test at that step
        // rather than later in the viewer.
        Assert.Equal(ErrorCode.Success, Run(Users.Login(LoginMethod.Guest)));
        Assert.Equal(ErrorCode.Success, Run(Users.OpenNovel(1)));
        // The resume test passes false after an episode end, so the viewer opens whatever episode
        // the server already holds as read.
        if (openEpisode)
            Assert.Equal(ErrorCode.Success, Run(Users.OpenEpisode(1, 1)));
        // The loader is pointed at novel 1 whether or not an episode was opened.
        NovelLoader.Instance.SetNovel(1);
    }

    static ViewerScene Open(bool openEpisode = true)
    {
        Login(openEpisode);
        return Load();
    }

    internal static ViewerScene Load()
    {
        SceneManager.LoadScene("ViewerScene");
        ViewerScene viewer = null;
        // The lambda stores the found scene as a side effect, so the same instance is returned.
        // Waiting on `_play` as well keeps tests from tapping before the scene has finished
        // loading.
        Assert.True(Host.Until(() => (viewer = UnityEngine.Object.FindObjectOfType<ViewerScene>()) != null && Private<bool>(viewer, "_play")));
        return viewer;
    }

    /// <summary>The read line of novel 1 as the server keeps it.</summary>
    static int ServerReadLine()
    {
        // Retries without limit while the file is mid-write or locked. Any other exception
        // escapes, including Json.NET's error when the `Accounts.*` wildcard matches more than one
        // account, so the file is expected to hold a single account.
        for (;;)
            try { return (int)JObject.Parse(File.ReadAllText(Path.Combine(DataDir, "server-users.json"))).SelectToken("Accounts.*.Novels.1.readLine"); }
            catch (Exception e) when (e is JsonReaderException || e is IOException) { }
    }

    /// <summary>
    /// Once row r has been shown, this stands at r + 1, as the dialog test asserts after each
    /// ReadPast.
    /// </summary>
    static int Index(ViewerScene viewer) { return Private<int>(viewer, "_index"); }

    /// <summary>Taps on, half a second apart, until the script stands past the row.</summary>
    static void ReadPast(ViewerScene viewer, int row)
    {
        // The check runs before each tap, so no tap is sent once the index is past the row. A row
        // that advances by itself can still carry it further. For example, ReadPast(viewer, 16)
        // returns at `_index` 17 or more, and the failure message names the row it stuck on.
        Assert.True(Host.Until(() => { if (Index(viewer) > row) return true; Host.Do("tap:ViewerScene.NextTouch"); Host.Frames(15); return false; }, 400), "stuck at row " + Index(viewer));
    }

    [Fact]
    public void LoadingShowsTipsAndProgressThenASecondVisitResumesWithItsScene()
    {
        var viewer = Open();
        var loading = Private<NovelLoadingPanel>(viewer, "_novelLoadingPanel");
        Assert.Equal("EPISODE 1. 1화 첫 손님", Private<UILabel>(loading, "titleLabel").text);
        // The character description may be any one of these lines, or empty.
        Assert.Contains(Private<UILabel>(loading, "charDescLabel").text, new[] { "책 냄새를 좋아한다.", "밤에 더 잘 웃는다.", "커피는 늘 식어 있다.", "" });
        Assert.Equal("100%", Private<UILabel>(loading, "progressPercLabel").text);
        // The loading panel is hidden once loading reaches 100%.
        Assert.False(loading.gameObject.activeSelf);
        // The first background is already in the manager's list when the scene starts.
        Assert.Contains("bg_bookstore_night", Private<System.Collections.IDictionary>(Private<BackgroundManager>(viewer, "_backgroundManager"), "_backgroundList").Keys.Cast<string>());

        ReadPast(viewer, 16);
        viewer.BackTouch();
        // Back sends the read line, and the saved value is the last row shown (16), not the index
        // past it.
        Assert.True(Host.Until(() => ServerReadLine() == 16, 30));

        Application.Quit();
        Restart();
        viewer = Open();
        // After a restart, the viewer resumes at the saved read line rather than at the start.
        Assert.Equal(16, Index(viewer));
        // The resumed scene is rebuilt as the earlier rows left it: background, two seated
        // characters, music, filter and one back effect.
        Assert.NotNull(Private<GameObject>(Private<BackgroundManager>(viewer, "_backgroundManager"), "_bg"));
        var characters = Private<CharacterManager>(viewer, "_characterManager");
        Assert.Equal(2, characters.GetSeatCount());
        Assert.Equal(SeatPosition.Right, characters.GetSeatPosition(characters.GetIndex(2)));
        Assert.Equal("bgm_bookstore", Private<AudioClip>(SoundManager.Instance, "currentMusicClip").name);
        Assert.True(CameraPlay.BlackWhite_Switch);
        Assert.Equal(1, Private<GameObject>(Private<BackgroundManager>(viewer, "_backgroundManager"), "_effectNode").transform.childCount);
    }
    [Fact]
    public void LoadingPanelWithoutACharacterCompletes()
    {
        var panel = new GameObject("loading").AddComponent<NovelLoadingPanel>();
        // With no character data, the coroutine still reports completion.
        Assert.True(Run(panel.SetCharacterData(null, null)));
    }

    [Fact]
    public void EachTapShowsTheNextRowInTheBoxItNamesWithThePlayersNamesPutIn()
    {
        Login(true);
        // The rename comes before Load, so the viewer's name substitution sees the new name.
        Assert.Equal(ErrorCode.Success, Run(Users.ChangeCharacterName(1, 1, "하나", false)));
        var viewer = Load();
        var dialogs = Private<DialogManager>(viewer, "_dialogManager");
        // Each tuple is the row, the box type it names, the speaker label and the fully typed
        // text.
        foreach (var (row, type, name, text) in new[] {
            (2, DialogType.Notice, "", "자정, 서점의 종이 울렸다."),
            (6, DialogType.Normal, "도한결", "어서 오세요. 찾는 책이 있나요?"),
            (9, DialogType.NormalSmallHeart, "윤하나", "제 이름은 윤하나. 책 냄새가 좋아서 왔어요."),
            (16, DialogType.Monologue, "", "(이 사람, 어디서 본 것 같은데…)"),
            (17, DialogType.NormalSmall, "도한결", "오래된 책일수록 주인을 기억하죠."),
            (26, DialogType.Cover, "달빛 서점", "그날 밤, 서점은 조용했다.") })
        {
            ReadPast(viewer, row);
            // A few frames let the row's box appear before it is read.
            Host.Frames(3);
            // The index stands exactly one past the row, so this row did not advance by itself.
            Assert.Equal(row + 1, Index(viewer));
            var box = Private<DialogWindow>(dialogs, "_lastDialog");
            Assert.Equal(type, box.GetDialogType());
            Assert.Equal(name, Private<UILabel>(box, "_nameLabel").text);
            if (type != DialogType.Cover)
            {
                // A tap while the text types only finishes it.
                Assert.False(dialogs.GetDialogFinish());
                // This tap lands while the text is still typing, so the index must not move.
                Host.Do("tap:ViewerScene.NextTouch");
                Assert.Equal(row + 1, Index(viewer));
            }
            // Only after typing finishes does the label hold the whole line.
            Assert.True(Host.Until(() => dialogs.GetDialogFinish(), 120));
            Assert.Equal(text, Private<UILabel>(box, "_textLabel").text);
        }
        // The cover line goes on by itself once typed: music, the fade out, and the episode's end.
        Assert.True(Host.Until(() => Index(viewer) == 29 && UnityEngine.Object.FindObjectOfType<EpisodeEndPopup>() != null, 300));
    }

    [Fact]
    public void CharactersEnterChangeSeatActAndLeaveAsTheRowsSay()
    {
        var viewer = Open();
        var characters = Private<CharacterManager>(viewer, "_characterManager");
        var seats = Private<CharacterSeat[]>(characters, "_seat");
        // GetIndex maps a character number to its slot in the seat array, and returns -1 once that
        // character has left.
        Func<int, CharacterSeat> seat = idx => seats[characters.GetIndex(idx)];
        // Reads the animation currently playing on track 0 of that character's skeleton.
        Func<int, string> animation = idx => seat(idx)._skeletonAnimation.AnimationState.GetCurrent(0).Animation.Name;

        ReadPast(viewer, 6);
        // By row 6, character 2 sits alone in the center at x 0.
        Assert.Equal(SeatPosition.Center, seat(2)._position);
        Assert.Equal(new Vector3(0, 0, 1), seat(2).transform.localPosition);
        ReadPast(viewer, 8);
        // By row 8, character 1 has entered on the left at x -180 and pushed character 2 to the
        // right.
        Assert.Equal((SeatPosition.Right, SeatPosition.Left), (seat(2)._position, seat(1)._position));
        Assert.Equal(new Vector3(-180, 0, 1), seat(1).transform.localPosition);
        Assert.Equal((CharacterAction.Armrest, "armrest_idle_smile"), (seat(1)._action, animation(1)));
        ReadPast(viewer, 10);
        Assert.Equal((CharacterAction.Think, "think_idle_shy"), (seat(2)._action, animation(2)));
        ReadPast(viewer, 23);
        // Character 1 has left by row 23, while another is still seated until row 24.
        Assert.Equal(-1, characters.GetIndex(1));
        ReadPast(viewer, 24);
        Assert.Equal(0, characters.GetSeatCount());
    }

    [Fact]
    public void BackgroundsBackEffectsAndCameraFiltersAndMovesApply()
    {
        var viewer = Open();
        var backgrounds = Private<BackgroundManager>(viewer, "_backgroundManager");
        var effects = Private<GameObject>(backgrounds, "_effectNode").transform;
        var camera = Private<Camera>(Private<CameraManager>(viewer, "_cameraManager"), "_mainCamera");

        ReadPast(viewer, 1);
        // The row 1 background is parented to the manager, and its episode and title labels are
        // set.
        Assert.Equal(backgrounds.transform, Private<GameObject>(backgrounds, "_bg").transform.parent);
        Assert.Equal(("EPISODE 1", "자정의 서점"), (Private<UILabel>(backgrounds, "_bgEpisode").text, Private<UILabel>(backgrounds, "_bgTitle").text));
        ReadPast(viewer, 14);
        Assert.True(CameraPlay.BlackWhite_Switch);
        // By row 14, the black-and-white filter is on and one back effect sits under the effect
        // node.
        Assert.Equal(1, effects.childCount);
        ReadPast(viewer, 16);
        // The zoom is animated, so the test waits for the orthographic size to reach 600.
        Assert.True(Host.Until(() => camera.orthographicSize == 600f, 30));
        ReadPast(viewer, 20);
        Assert.True(Host.Until(() => !CameraPlay.BlackWhite_Switch, 60));
        // Switching the filter off also clears the effects and returns the camera to 740.
        Assert.Equal((0, 740f), (effects.childCount, camera.orthographicSize));
    }

    /// <summary>A script row of novel 1's first episode, as the table gives it to the managers.</summary>
    static NovelData Row(int type, string cmd, string param1, string asset = "")
    {
        // Every field not passed in is an empty string, so a command reads only Cmd, Param1 and
        // Asset.
        return new NovelData { Type = type, Cmd = cmd, Param1 = param1, Param2 = "", Asset = asset, Name = "", MsgBox = "", Text = "", EpisodeIndex = 1 };
    }

    [Fact]
    public void ABackEffectRowNeitherOnNorOffEndsItsTurnAndTheNextOneStillRuns()
    {
        var viewer = Open();
        ReadPast(viewer, 6);
        var backgrounds = Private<BackgroundManager>(viewer, "_backgroundManager");
        // ReadPast left the index at 7. An EFFECT row with an empty Param1 still ends its turn,
        // moving it to 8.
        backgrounds.BackgroundCmd(Row(907, "EFFECT", ""));
        Assert.Equal(8, Index(viewer));
        backgrounds.BackgroundCmd(Row(907, "EFFECT", "ON", "eff_dust"));
        // A later ON row with an asset still adds its effect.
        Assert.True(Host.Until(() => Private<GameObject>(backgrounds, "_effectNode").transform.childCount == 1, 60));
    }

    /// <summary>Switching a fade or a filter on, over another, ends the row's turn once, and none while a scene is rebuilt.</summary>
    [Fact]
    public void AFilterOverAnotherEndsOneTurnAndNoneWhenRebuilt()
    {
        var viewer = Open();
        var camera = Private<CameraManager>(viewer, "_cameraManager");
        ReadPast(viewer, 6);
        // A simulated command ends no turn, so the index stays at 7 after it.
        camera.CameraCmd(Row(905, "FADEON", "0.1"), simulation: true);
        Host.Frames(10);
        Assert.Equal(7, Index(viewer));
        camera.CameraCmd(Row(905, "BLACKWHITE", "ON"));
        camera.CameraCmd(Row(905, "DRUNK", "ON"));
        // Each filter switched on ends exactly one turn, the second one included: 7 to 9.
        Assert.Equal(9, Index(viewer));
        camera.CameraCmd(Row(905, "INFRARED", "ON"), simulation: true);
        // Another filter simulated over one already on leaves the index alone but still switches
        // on.
        Assert.Equal(9, Index(viewer));
        Assert.True(CameraPlay.Infrared_Switch);
    }

    /// <summary>A fade to black over a filter ends one turn, at its end; over a fade, and under a filter switched on after it, the screen keeps what the rows say.</summary>
    [Fact]
    public void AFadeOverAFilterOrAFadeEndsOneTurnAndKeepsTheScreenAsTheRowsSay()
    {
        var viewer = Open();
        var camera = Private<CameraManager>(viewer, "_cameraManager");
        var characterCamera = Private<GameObject>(camera, "_characterCamera");
        ReadPast(viewer, 2);
        // The filter is simulated, so the index stays at 3 until the fade that follows finishes.
        camera.CameraCmd(Row(905, "BLACKWHITE", "ON"), simulation: true);
        camera.CameraCmd(Row(905, "FADEON", "0.1"));
        // The fade ends its turn only when it finishes, so the index has not moved yet.
        Assert.Equal(3, Index(viewer));
        // The row sent again by a tap while it fades is dropped: its turn ends once, and the bell row after it rings.
        camera.CameraCmd(Row(905, "FADEON", "0.1"));
        Assert.True(Host.Until(() => Index(viewer) == 7, 120));
        var sounds = Private<AudioSource>(SoundManager.Instance, "fxSource").oneShots;
        Assert.True(Host.Until(() => sounds.Any(c => c.name == "sfx_bell"), 30));

        camera.CameraCmd(Row(905, "FADEON", "0.1"));
        // A fade over a fade still ends a turn, and the fade stays on.
        Assert.True(Host.Until(() => Index(viewer) == 10, 120));
        Assert.True(CameraPlay.Fade_Switch);

        camera.CameraCmd(Row(905, "BLACKWHITE", "ON"));
        Host.Frames(3);
        Assert.True(CameraPlay.BlackWhite_Switch);
        // A filter switched on over a fade shows, and the character camera is hidden.
        Assert.False(characterCamera.activeSelf);
    }

    /// <summary>A filter's OFF row ends its turn when no filter is on, or only a fade, which it removes.</summary>
    [Fact]
    public void AFilterOffRowWithNoFilterOnEndsItsTurn()
    {
        var viewer = Open();
        var camera = Private<CameraManager>(viewer, "_cameraManager");
        ReadPast(viewer, 2);
        camera.CameraCmd(Row(905, "FADEON", "0.1"));
        Assert.True(Host.Until(() => Index(viewer) == 7 && CameraPlay.Fade_Switch, 120));
        camera.CameraCmd(Row(905, "DRUNK", "OFF"));
        // An OFF row while only a fade is on removes the fade and ends a turn.
        Assert.True(Host.Until(() => Index(viewer) == 10 && !CameraPlay.Fade_Switch, 120));
        camera.CameraCmd(Row(905, "DRUNK", "OFF"));
        // With nothing on, the OFF row advances at once: 10 to 11.
        Assert.Equal(11, Index(viewer));
    }

    /// <summary>A monologue row whose Param1 names no place shows no box, and the next row's box still comes.</summary>
    [Fact]
    public void AMonologueWithNoPlaceShowsNoBoxAndTheNextRowStillShows()
    {
        var viewer = Open();
        var dialogs = Private<DialogManager>(viewer, "_dialogManager");
        ReadPast(viewer, 6);
        Assert.True(Host.Until(() => dialogs.GetDialogFinish(), 120));
        var monologue = Row(2, "", "");
        monologue.MsgBox = "MONOLOGUE";
        monologue.CharacterIndex = 1;
        // AddDialog accepts the row even though it shows no box.
        Assert.True(dialogs.AddDialog(monologue));
        Host.Frames(30);
        Assert.True(dialogs.AddDialog(NovelTable.Instance.Get(9)));
        Assert.True(Host.Until(() => dialogs.GetDialogFinish(), 120));
        // Without a rename, row 9's speaker keeps the name the table gives.
        Assert.Equal("윤서아", Private<UILabel>(Private<DialogWindow>(dialogs, "_lastDialog"), "_nameLabel").text);
    }

    [Theory, InlineData(true), InlineData(false)]
    public void MusicAndSoundsStartAndStopAsTheRowsSayAndStaySilentWhenSwitchedOff(bool on)
    {
        // The settings are applied before the viewer opens, so the script's first music and sound
        // rows see them.
        SoundManager.Instance.SetMusicOn(on);
        SoundManager.Instance.SetSoundOn(on);
        var viewer = Open();
        var music = Private<AudioSource>(SoundManager.Instance, "bgmSource");
        var sounds = Private<AudioSource>(SoundManager.Instance, "fxSource").oneShots;

        ReadPast(viewer, 4);
        Assert.Equal(on, music.isPlaying);
        // Switched off, not even the bell's one-shot is recorded.
        Assert.Equal(on ? new[] { "sfx_bell" } : new string[0], sounds.Select(c => c.name));
        if (!on) return;
        Assert.Equal("bgm_bookstore", music.clip.name);
        ReadPast(viewer, 25);
        // Row 25 stops the music within a short wait.
        Assert.True(Host.Until(() => !music.isPlaying, 3));
        ReadPast(viewer, 27);
        // By row 27 music is playing again.
        Assert.True(music.isPlaying);
    }

    /// <summary>Switched off, a track that the viewer's jump selected stays silent when resumed, and so does an effect clip.</summary>
    [Fact]
    public void SwitchedOffMusicStaysOffWhenResumedAndSoundThroughPlaySound()
    {
        var sounds = SoundManager.Instance;
        sounds.SetMusicOn(false);
        sounds.SetSoundOn(false);
        var load = sounds.GameMusicAsync("bgm_bookstore").GetAwaiter();
        // The test body is synchronous, so it polls the awaiter instead of awaiting the load.
        Assert.True(Host.Until(() => load.IsCompleted));
        sounds.GameResumeMusic();
        Assert.False(Private<AudioSource>(sounds, "bgmSource").isPlaying);

        sounds.PlaySound(new AudioClip());
        // A clip played while sound is off records no one-shot.
        Assert.Empty(Private<AudioSource>(sounds, "fxSource").oneShots);
    }

    /// <summary>A track or effect asked for again, or preloaded, while its first load is still running still plays.</summary>
    [Fact]
    public void ATrackOrEffectAskedForTwiceWhileLoadingPlaysEachTime()
    {
        var sounds = SoundManager.Instance;
        // All four loads start before any finishes, so the repeated requests overlap the first
        // loads.
        var loads = UniTask.WhenAll(sounds.PreloadGameBgm("bgm_bookstore"), sounds.GamePlayMusicAsync("bgm_bookstore"),
            sounds.GamePlaySoundAsync("sfx_bell"), sounds.GamePlaySoundAsync("sfx_bell")).GetAwaiter();
        Assert.True(Host.Until(() => loads.IsCompleted));
        // GetResult rethrows if any of the loads failed.
        loads.GetResult();
        Assert.True(Private<AudioSource>(sounds, "bgmSource").isPlaying);
        // Both effect requests play, so two one-shots are recorded.
        Assert.Equal(2, Private<AudioSource>(sounds, "fxSource").oneShots.Count);
    }

    [Fact]
    public void TheReadLineReachesTheServerEveryFifteenRowsAndOnBackAndTheMenuBarHidesAndShows()
    {
        var viewer = Open();
        Assert.Equal(1, ServerReadLine());
        ReadPast(viewer, 10);
        // At row 10 the server still holds 1: rows are sent in batches of fifteen.
        Assert.Equal(1, ServerReadLine());
        ReadPast(viewer, 15);
        Assert.True(Host.Until(() => ServerReadLine() == 15, 30));

        var menu = GameObject.Find("Panel_Menu").GetComponent<GameMenu>();
        var bar = Private<GameObject>(menu, "_menuNode").transform;
        // The menu bar slides away to y 300 by itself, and a tap brings it back to 0.
        Assert.True(Host.Until(() => bar.localPosition.y == 300f, 150));
        Host.Do("tap:GameMenu.MenuTouch");
        Assert.True(Host.Until(() => bar.localPosition.y == 0f, 30));

        Host.Do("key:Escape");
        // The first Escape only shows the exit warning, and the second leaves to the lobby.
        Assert.Equal("한 번 더 누르면 종료됩니다.", Private<UILabel>(menu, "_textLabel").text);
        Host.Do("key:Escape");
        Assert.True(Host.Until(() => SceneManager.GetActiveScene().name == "LobbyScene", 150));
        // Leaving this way saves the read line, 16 here.
        Assert.Equal(16, ServerReadLine());
    }

    [Fact]
    public void TheEpisodeEndReachesTheServerItsPopupGivesTheRewardAndTheNextEpisodeFollows()
    {
        // Starting the review counter at 2 makes this episode end raise it to 3, which brings the
        // review alert.
        PlayerPrefs.SetInt("REVIEW_COUNT", 2);
        var viewer = Open();
        int diamonds = Users.User.Diamond;
        ReadPast(viewer, 28);
        EpisodeEndPopup popup = null;
        Assert.True(Host.Until(() => (popup = UnityEngine.Object.FindObjectOfType<EpisodeEndPopup>()) != null && PlayerPrefs.GetInt("REVIEW_COUNT") == 3, 150));
        // The episode end gives two diamonds, and the popup shows the same number.
        Assert.Equal(diamonds + 2, Users.User.Diamond);
        Assert.Equal("2", Private<UILabel>(popup, "_rewardNumberLabel").text);
        Host.Do("alert:" + LocaleTable.GetString("review_popup_ok"));
        // Confirming the review alert opens the rate URL exactly once.
        Assert.Equal(PaperPlaneTools.RateBox.Instance.RateUrl, Application.openedUrls.Single());

        Host.Do("tap:EpisodeEndPopup.ConfirmBtn");
        var menu = GameObject.Find("Panel_Menu").GetComponent<GameMenu>();
        Assert.True(Host.Until(() => Private<UILabel>(menu, "_diamondLabel").text == (diamonds + 2).ToString(), 60));
        Assert.True(Host.Until(() => SceneManager.GetActiveScene().name == "LobbyScene", 300));
        // The server now holds episode 2, with the read line at 30.
        Assert.Equal((2, 30), (Users.GetNovel(1).ReadEpisode, Users.GetNovel(1).ReadLine));

        Application.Quit();
        Restart();
        // No episode is opened here, so the viewer goes on from the server's saved episode 2.
        viewer = Open(false);
        ReadPast(viewer, 30);
        Assert.Equal("EPISODE 2", Private<UILabel>(Private<BackgroundManager>(viewer, "_backgroundManager"), "_bgEpisode").text);
    }

    [Fact]
    public void TheDebugPanelJumpsToARowAndMovesToTheNextEpisode()
    {
        var viewer = Open();
        ReadPast(viewer, 2);
        // The panel's placeholder starts shown, where the scene holds it hidden: the first tap hides it.
        Host.Do("tap:ViewerScene.DebugBtn");
        Host.Do("tap:ViewerScene.DebugBtn");
        Assert.True(Private<GameObject>(viewer, "_debugPanel").activeSelf);
        // The debug panel's episode label reads 2 at this point.
        Assert.Equal("2", Private<UILabel>(viewer, "_debugEpisodeLabel").text);

        Host.Do("type:ViewerScene._jumpNumLabel=17");
        Host.Do("tap:ViewerScene.JumpCheck");
        Host.Do("tap:ViewerScene.JumpBtn");
        // After a jump to 17, the scene reloads and waits for `_play`, with the index at 18.
        Assert.True(Host.Until(() => Private<bool>(viewer, "_play") && Index(viewer) == 18, 150));
        Assert.True(CameraPlay.BlackWhite_Switch);
        var characters = Private<CharacterManager>(viewer, "_characterManager");
        // The jump rebuilds the state of the rows before it: filter on, two seats, and character 1
        // on the left.
        Assert.Equal((2, SeatPosition.Left), (characters.GetSeatCount(), characters.GetSeatPosition(characters.GetIndex(1))));

        Host.Do("tap:ViewerScene.DebugNextEpisode");
        Assert.True(Host.Until(() => UnityEngine.Object.FindObjectOfType<EpisodeEndPopup>() != null, 150));
        // Moving on from the debug panel records the same progress as a normal episode end.
        Assert.Equal((2, 30), (Users.GetNovel(1).ReadEpisode, Users.GetNovel(1).ReadLine));
    }

    [Theory, InlineData(1), InlineData(3), InlineData(9)]
    public void AnEpisodeEndToTheSameASecretOrAMissingEpisodeGoesBackWithoutEnding(int episode)
    {
        var viewer = Open();
        ReadPast(viewer, 2);
        // Ending toward episode 1, 3 or 9 returns to the lobby without sending an episode end.
        viewer.EndEpisode(episode, 1);
        Assert.True(Host.Until(() => SceneManager.GetActiveScene().name == "LobbyScene", 150));
        Assert.DoesNotContain(Host.Log, l => l.Contains("endEpisode"));
        // The return still saves the read line of the last row shown.
        Assert.Equal(2, ServerReadLine());
    }
}
