using System;
using System.IO;
using System.Linq;
using NovelServer;
using UnityEngine;
using Xunit;
using static Harness;

/// <summary>
/// The choices and events that novel 1's episode 5 rows start (stubs/Server/data/Novel_1.json rows
/// 101 to 136, Branch_1.json groups 11 to 22) and secret episode 3's choice (row 40, group 3),
/// reached through the viewer's debug jump and played through the player's steps.
/// </summary>
public class ViewerBranchTests : IDisposable
{
    static UserManager Users { get { return UserManager.Instance; } }

    public ViewerBranchTests()
    {
        Fresh();
        GameServer.Start();
    }

    public void Dispose() { GameServer.Stop(); }

    /// <summary>Each choice row before the rows of a test, with its group and the free choice that a reader took there (0: the
    /// server draws); the branch rows of group G are numbered G*10+n.</summary>
    static readonly (int row, int group, int choice)[] Earlier =
    {
        (104, 11, 111), (107, 12, 121), (108, 13, 131), (110, 14, 142), (113, 15, 152), (118, 16, 161),
        (120, 17, 171), (121, 18, 181), (122, 19, 0), (125, 20, 203), (126, 21, 0), (129, 22, 221),
    };

    /// <summary>What the title and the novel list do before the viewer (ViewerTests.Login), the choices before the row
    /// taken, then the viewer's debug jump to the row.</summary>
    static void Open(int row, bool diamonds = false, int bought = 0)
    {
        ViewerTests.Login(true);
        // The coupon gives 10 diamonds and the long hair (item 4).
        if (diamonds) Assert.Equal(ErrorCode.Success, Run(Users.UseCoupon("MOONLIGHT")));
        if (bought > 0) Assert.Equal(ErrorCode.Success, Run(Users.SelectBranch(1, bought / 10, bought)));
        foreach (var c in Earlier.Where(c => c.row < row && c.group != bought / 10))
            Assert.Equal(ErrorCode.Success, Run(Users.SelectBranch(1, c.group, c.choice)));
        var viewer = ViewerTests.Load();
        Play("tap:ViewerScene.DebugBtn|type:ViewerScene._jumpNumLabel=" + row + "|tap:ViewerScene.JumpBtn");
        Assert.True(Host.Until(() => Private<bool>(viewer, "_play")));
    }

    /// <summary>Taps on as the reader does until the component is on screen, then lets its choices arm.</summary>
    static void Reach(string component, string tap = "tap:ViewerScene.NextTouch")
    {
        var type = Host.ComponentType(component);
        Assert.True(Host.Until(() => { if (UnityEngine.Object.FindObjectOfType(type) != null) return true; Host.Do(tap); Host.Frames(15); return false; }, 400), component + " never came");
        Host.Do("wait:1.5");
    }

    static bool Shows(string text) { return Host.Screen().Split(Environment.NewLine).Contains("Label: " + text); }

    /// <summary>Plays frames until the text is on screen.</summary>
    static void Sees(string text) { Assert.True(Host.Until(() => Shows(text)), text + " never shown; " + Host.Screen()); }

    static UserNovel Novel { get { return Users.GetNovel(1); } }

    [Theory]
    [InlineData(104, "Branch101", "시집을 고른다|희귀본을 산다|3", "tap:Branch101Slot.OnClick", 111, "시집이라니, 좋네요.")]
    [InlineData(107, "Branch102", "이 대답이 마음을 바꾼다|좋아한다고 말한다|책 이야기로 돌린다|2", "tap:Branch101Slot.OnClick", 121, "지금 옷 그대로")]
    [InlineData(108, "Branch103", "지금 옷 그대로|그만 고른다", "tap:Branch101Slot.OnClick", 131, "한결에게서 전화가 왔다")]
    [InlineData(109, "Branch104", "한결|한결에게서 전화가 왔다|받기|2|닫기", "tap:Branch104.OnCloseBtn", 142, "한결의 메시지가 도착했다")]
    [InlineData(113, "Branch105", "한결의 메시지가 도착했다", "tap:Branch105.OnCloseBtn", 152, "오후 11:58")]
    [InlineData(118, "Branch106Slot", "같이 읽을래요?|보고 싶어요|2", "tap:Branch106Slot.OnClick", 161, "좋아요. 내일 봐요.")]
    [InlineData(120, "Branch107Slot", "어떤 표지가 마음에 들어?|3", "tap:Branch107Slot.OnClick|wait:1|tap:Branch101Slot.OnClick", 171, "어디로 걸어갈까?")]
    [InlineData(121, "Branch108", "어디로 걸어갈까?|강가로 간다|골목으로 간다|옥상으로 간다|5", "tap:Branch101Slot.OnClick", 181, "누구의 호감도를 올릴까요?")]
    [InlineData(125, "Branch110", "미소 짓는다|서아", "tap:Branch101Slot.OnClick", 203, "보상을 확인하세요.")]
    public void EachKindShowsItsChoicesAndAFreeOneGoesOnAtItsGotoRowForNothing(int row, string kind, string shown, string taps, int choice, string next)
    {
        Open(row, diamonds: true);
        Reach(kind, row == 118 ? "key:Mouse0" : "tap:ViewerScene.NextTouch");
        foreach (var text in shown.Split('|')) Assert.True(Shows(text), text + " not shown; " + Host.Screen());
        Play(taps);
        Sees(next);
        Assert.Equal(choice, Novel.GetSelectedBranch(choice / 10));
        Assert.Equal(10, Users.User.Diamond);
    }

    /// <summary>A choice in a secret episode (bought and started as the lobby's secret list does) goes to the server as a secret branch.</summary>
    [Fact]
    public void ASecretEpisodesChoiceIsSentAsASecretBranch()
    {
        ViewerTests.Login(true);
        Assert.Equal(ErrorCode.Success, Run(Users.UseCoupon("MOONLIGHT")));
        Assert.Equal(ErrorCode.Success, Run(Users.EndEpisode(1, 1, 2, 30)));
        Assert.Equal(ErrorCode.Success, Run(Users.OpenEpisode(1, 3)));
        Novel.SetReadSecretEpisode(3);
        ViewerTests.Load();
        Reach("Branch101");
        Play("tap:Branch101Slot.OnClick|see:편지는 내일 밤 다시 오라는 말로 끝났다.");
        Assert.Equal(31, Novel.GetSelectedBranch(3));
        Assert.Contains(Host.Log, l => l.Contains("api/selectSecretBranch"));
    }

    /// <summary>A paid choice spends its price at the server once; one bought before, or an outfit owned, shows no price and is free.</summary>
    [Theory]
    [InlineData(104, "Branch101", "tap:Branch101Slot[1].OnClick", 0, 112, 3, "그 희귀본은 주인을 오래 기다렸죠.")]
    [InlineData(104, "Branch101", "see:희귀본을 산다|hide:3|tap:Branch101Slot[1].OnClick", 112, 112, 0, "그 희귀본은 주인을 오래 기다렸죠.")]
    [InlineData(108, "Branch103", "tap:Branch103.RightBtn|wait:1.5|tap:Branch103.RightBtn|wait:1.5|tap:Branch101Slot.OnClick", 0, 133, 5, "한결에게서 전화가 왔다")]
    [InlineData(108, "Branch103", "tap:Branch103.RightBtn|wait:1.5|see:긴 머리로 바꾼다|hide:3|tap:Branch101Slot.OnClick", 0, 132, 0, "한결에게서 전화가 왔다")]
    [InlineData(109, "Branch104", "tap:Branch104.OnCallBtn", 0, 141, 2, "지금 서점 앞이에요.")]
    [InlineData(120, "Branch107Slot", "tap:Branch107Slot[1].OnClick|wait:1|tap:Branch101Slot.OnClick", 0, 172, 3, "어디로 걸어갈까?")]
    public void AChoiceCostsItsPriceOnceAtTheServerAndGoesOn(int row, string kind, string taps, int bought, int choice, int price, string next)
    {
        Open(row, diamonds: true, bought: bought);
        int before = Users.User.Diamond;
        Reach(kind);
        Play(taps);
        Sees(next);
        Assert.Equal(choice, Novel.GetSelectedBranch(choice / 10));
        Assert.Equal(before - price, Users.User.Diamond);
    }

    /// <summary>Short of diamonds, the first diamond pack that covers the lack is offered, nothing is sent and the choice stays
    /// open: a free one (the outfit shop's exit, with the dear outfit still in view) goes on.</summary>
    [Theory]
    [InlineData(104, "Branch101", "tap:Branch101Slot[1].OnClick", 3, "tap:Branch101Slot.OnClick|see:시집이라니, 좋네요.")]
    [InlineData(108, "Branch103", "tap:Branch103.RightBtn|wait:1.5|tap:Branch101Slot.OnClick", 3, "tap:Branch101Slot[1].OnClick|see:한결에게서 전화가 왔다")]
    [InlineData(109, "Branch104", "tap:Branch104.OnCallBtn", 2, "tap:Branch104.OnCloseBtn|see:한결의 메시지가 도착했다")]
    public void ShortOfDiamondsTheRecommendedPackIsOfferedAndNothingIsSpent(int row, string kind, string taps, int lack, string free)
    {
        Open(row);
        int sent = Host.Log.Count(l => l.Contains("api/selectBranch"));
        Reach(kind);
        Play(taps + "|wait:2");
        Sees("다이아가 " + lack + "개 부족합니다.");
        Assert.True(Shows("다이아 10개"));
        Assert.Equal(sent, Host.Log.Count(l => l.Contains("api/selectBranch")));
        Assert.NotNull(UnityEngine.Object.FindObjectOfType(Host.ComponentType(kind)));
        Assert.Equal(0, Users.User.Diamond);
        Play(free);
    }

    [Fact]
    public void AChoiceThatChangesLoveShowsTheLoveEffect()
    {
        Open(104);
        Reach("Branch101");
        Host.Do("tap:Branch101Slot.OnClick");
        LoveEffect effect = null;
        Assert.True(Host.Until(() => (effect = UnityEngine.Object.FindObjectOfType<LoveEffect>()) != null));
        Assert.Equal("한결의 호감도가 5 올랐습니다.", Private<UILabel>(effect, "_textLabel").text);
        Assert.Equal(15, Novel.GetLove(2));
    }

    /// <summary>A 110 whose character has five choices shows the first three in its three slots, and the one tapped is taken.</summary>
    [Fact]
    public void A110WithFiveChoicesForACharacterShowsThreeAndTakesTheOneTapped()
    {
        var branches = Path.Combine(ServerOnCopy(), "Branch_1.json");
        var rows = File.ReadAllLines(branches).ToList();
        int at = rows.FindIndex(l => l.Contains("\"Index\":203,"));
        foreach (var (index, text) in new[] { (207, "돌아선다"), (206, "눈을 감는다"), (205, "고개를 든다"), (204, "웃어 준다") })
            rows.Insert(at + 1, rows[at].Replace("\"Index\":203,", "\"Index\":" + index + ",").Replace("미소 짓는다", text));
        File.WriteAllLines(branches, rows);
        Open(125);
        Reach("Branch110");
        foreach (var text in new[] { "미소 짓는다", "웃어 준다", "고개를 든다" }) Assert.True(Shows(text), text + " not shown; " + Host.Screen());
        Assert.False(Shows("눈을 감는다") || Shows("돌아선다"));
        Play("tap:Branch101Slot.OnClick");
        Sees("보상을 확인하세요.");
        Assert.Equal(205, Novel.GetSelectedBranch(20));
    }

    /// <summary>A 110's second character tap while the first one's slots still come in is ignored.</summary>
    [Fact]
    public void A110IgnoresACharacterTapWhileTheSlotsComeIn()
    {
        Open(125);
        Reach("Branch110");
        Play("tap:Branch110CharacterSlot.OnClickBtn|tap:Branch110CharacterSlot[1].OnClickBtn|wait:2");
        Assert.True(Shows("한결") && Shows("손을 잡는다") && Shows("안아 준다"), Host.Screen());
        Assert.False(Shows("미소 짓는다"));
    }

    /// <summary>The server draws the choice of a 109 (whose love rises) and of a 111 (an item or a picture); the viewer shows it and goes on there.</summary>
    [Theory]
    [InlineData(122, "Branch109")]
    [InlineData(126, "Branch111")]
    public void TheServerDecidesA109AndA111AndTheViewerShowsItsChoice(int row, string kind)
    {
        Open(row);
        Reach(kind);
        var group = row == 122 ? 19 : 21;
        Assert.True(Host.Until(() => Novel.SelectedBranches.ContainsKey(group)));
        var chosen = BranchTable.Instance.Get(Novel.GetSelectedBranch(group));
        switch (chosen.Index)
        {
            case 191: Sees("한결의 호감도를 올리시겠습니까?"); Sees("한결의 마음이 가까워졌다."); break;
            case 192: Sees("서아의 호감도를 올리시겠습니까?"); Sees("서아의 마음이 따뜻해졌다."); break;
            case 211: Sees("아이템을 얻었습니다."); Assert.Contains(3, Novel.Items); Sees("이 순간을 기억할게요."); break;
            case 212: Sees("갤러리 그림을 얻었습니다."); Assert.Contains(2, Novel.GalleryList); Sees("이 순간을 기억할게요."); break;
            default: throw new Exception("drew " + chosen.Index);
        }
    }

    /// <summary>Plays the steps split by '|'; "see:TEXT" waits until the text is on screen ("hide:TEXT": it is not), "on:COMPONENT" until the
    /// component is, "feedback:N" until a feedback toast shows its icon N (0 GOOD, 1 BAD).</summary>
    static void Play(string script)
    {
        foreach (var step in script.Split('|'))
            if (step.StartsWith("see:")) Sees(step.Substring(4));
            else if (step.StartsWith("hide:")) Assert.False(Shows(step.Substring(5)), step);
            else if (step.StartsWith("on:")) Assert.True(Host.Until(() => UnityEngine.Object.FindObjectOfType(Host.ComponentType(step.Substring(3))) != null), step);
            else if (step.StartsWith("feedback:"))
                Assert.True(Host.Until(() => UnityEngine.Object.FindObjectsOfType<Feedback>().Any(f => Private<GameObject[]>(f, "_iconObjs")[int.Parse(step.Substring(9))].activeSelf)), step);
            else Host.Do(step);
    }

    [Theory]
    [InlineData(109, "GamePhoneEvent", "see:한결|see:한결에게서 전화가 왔다|see:받기|tap:Branch104.OnCallBtn|see:지금 서점 앞이에요.|wait:1|tap:GamePhoneEvent.NextTouch|see:금방 내려갈게요.|wait:1|tap:GamePhoneEvent.NextTouch|see:한결의 메시지가 도착했다")]
    [InlineData(114, "GameMsgEvent", "see:오후 11:58|key:Mouse0|wait:2|key:Mouse0|wait:0.5|key:Mouse0|see:같이 읽을래요?|wait:1|tap:Branch106Slot.OnClick|see:좋아요. 내일 봐요.|wait:1|key:Mouse0|see:어떤 표지가 마음에 들어?")]
    [InlineData(127, "GameEvent", "see:이 순간을 기억할게요.|tap:GameEvent.NextTouch|see:고개를 끄덕인다|wait:1.5|tap:Branch101Slot.OnClick|see:한결의 마음이 열렸다.|feedback:0|tap:GameEvent.NextTouch|see:(오늘 밤은 잊지 못할 거야.)")]
    [InlineData(131, "GameMonologueEvent", "see:(오늘 밤은 잊지 못할 거야.)|tap:GameMonologueEvent.NextTouch|see:서아은 잠들지 못했다.|feedback:1|tap:GameMonologueEvent.NextTouch|on:GamePopupEvent")]
    [InlineData(134, "GamePopupEvent", "wait:1|tap:GamePopupEvent.EndPopup|see:그녀의 이름을 지어 주세요")]
    public void EachEventPlaysItsRowsAndHandsBackToTheScript(int row, string kind, string script)
    {
        Open(row, diamonds: true);
        Reach(kind);
        Play(script);
        Assert.Null(UnityEngine.Object.FindObjectOfType(Host.ComponentType(kind)));
    }

    /// <summary>A phone or chat event whose script has an odd row (a 104 key or a later branch key not a number, a caller
    /// without a profile picture) still plays or resumes, closes and hands back to the script; the row is changed in the
    /// server's data (Novel_1.json or Character_1.json) before the login.</summary>
    [Theory]
    [InlineData("Novel_1.json", "\"Param1\":\"14\"", "\"Param1\":\"\"", 109, 0, "see:한결의 메시지가 도착했다")]
    [InlineData("Character_1.json", "\"Profile\":\"profile_2\"", "\"Profile\":\"\"", 109, 0, "tap:Branch104.OnCallBtn|see:지금 서점 앞이에요.")]
    [InlineData("Novel_1.json", "{\"Index\":111,\"Type\":2,", "{\"Index\":111,\"Type\":101,", 112, 141, "see:금방 내려갈게요.|wait:1|tap:GamePhoneEvent.NextTouch|see:한결의 메시지가 도착했다")]
    [InlineData("Novel_1.json", "\"Param1\":\"16\"", "\"Param1\":\"\"", 119, 0, "see:좋아요. 내일 봐요.|wait:1|key:Mouse0|see:어떤 표지가 마음에 들어?")]
    public void AnEventWithAnOddRowStillPlaysClosesAndHandsBack(string file, string row, string odd, int jump, int bought, string script)
    {
        var path = Path.Combine(ServerOnCopy(), file);
        File.WriteAllText(path, File.ReadAllText(path).Replace(row, odd));
        Open(jump, diamonds: true, bought: bought);
        Play("wait:1.5|" + script);
    }

    /// <summary>A chat event started on a row that is not its group's start closes and hands back at once.</summary>
    [Fact]
    public void AChatEventStartedOffItsGroupStartClosesAndHandsBack()
    {
        ViewerTests.Login(true);
        var viewer = ViewerTests.Load();
        var prefab = Private<GameObject[]>(viewer, "_eventPrefabList")[1];
        var chat = NGUITools.AddChild(Private<GameObject>(viewer, "_eventRoot"), prefab).GetComponent<GameMsgEvent>();
        int? handed = null;
        chat.Show(115, 0, line => { }, index => handed = index, (episode, turn) => { }, "");
        Assert.True(Host.Until(() => handed != null && UnityEngine.Object.FindObjectOfType<GameMsgEvent>() == null));
    }

    [Fact]
    public void TheNameInputSendsTheTypedNameAndLaterRowsUseIt()
    {
        Open(135);
        Reach("GameNameInput");
        Assert.True(Shows("그녀의 이름을 지어 주세요") && Shows("서아"));
        Play("type:GameNameInput._inputLabel=하늘|tap:GameNameInput.SendBtn|see:하늘… 예쁜 이름이네요.");
        Assert.Equal("하늘", Novel.GetCharacterFirstName(1));
        Assert.Contains(Host.Log, l => l.Contains("api/changeCharacterName"));
    }

    [Fact]
    public void ANameOfSpacesIsClearedAndRefusedAndTheInputStays()
    {
        Open(135);
        Reach("GameNameInput");
        Play("type:GameNameInput._uiInput=   |tap:GameNameInput.SendBtn|wait:2");
        Assert.DoesNotContain(Host.Log, l => l.Contains("api/changeCharacterName"));
        Assert.Equal("서아", Novel.GetCharacterFirstName(1));
        Play("type:GameNameInput._inputLabel=하늘|tap:GameNameInput.SendBtn|see:하늘… 예쁜 이름이네요.");
    }

    /// <summary>A novel's snapshot without characters still brings its items, pictures and choices; a group whose
    /// choice list is empty, or a novel whose list of choices was never set, reads as no choice.</summary>
    [Fact]
    public void ChoicesItemsAndPicturesSyncWithoutCharactersAndAnEmptyOrUnsetListReadsAsNone()
    {
        var novel = new UserNovel(1);
        novel.SyncWithJson(SimpleJSON.JSON.Parse("{\"items\":[3],\"gallery\":[2],\"selectedBranches\":{\"11\":[111],\"12\":[]}}"));
        Assert.True(novel.HasItem(3) && novel.HaveGallery(2));
        Assert.Equal(111, novel.GetSelectedBranch(11));
        Assert.Equal(0, novel.GetSelectedBranch(12));

        Func<UserNovel> loaded = () => (UserNovel)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(UserNovel));
        Assert.Equal(0, loaded().GetSelectedBranch(11));
        Assert.False(loaded().GetSelectedBranch(11, 111));
    }
}
