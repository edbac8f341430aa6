using System;
using System.Collections.Generic;
using NovelServer;
using UnityEngine;
using Xunit;
using static Harness;

/// <summary>
/// NovelLoader and ResourceLoader: the novel's tables for the lobby wait for OK while the server
/// stand-in is down; asset bundles kept until unloaded.
/// </summary>
public class LoaderTests : IDisposable
{
    public LoaderTests()
    {
        Harness.Fresh();
        GameServer.Start();
    }

    public void Dispose() { GameServer.Stop(); }

    [Fact]
    public void LobbyTablesWaitForOkWhenTheServerIsDown()
    {
        MetaLoader.Instance.Init();
        Run(MetaLoader.Instance.Load(false));
        // Meta loads while the server is up; stopping the server afterwards makes every lobby
        // table request fail.
        GameServer.Stop();
        NovelLoader.Instance.SetNovel(1);
        var oks = new List<Action>();
        var load = NovelLoader.Instance.LoadTablesForLobby(oks.Add);
        // Each failure hands its retry action to oks; four arrive within 60 frames, and the load
        // stays unfinished while it waits on them.
        Assert.True(Host.Until(() => oks.Count == 4, 60));
        Assert.False(load.GetAwaiter().IsCompleted);

        GameServer.Start();
        // With the server back, calling every OK retries its table, and the load ends true with
        // the novel's two episodes.
        oks.ForEach(ok => ok());
        Assert.True(Run(load));
        Assert.Equal(2, EpisodeTable.Instance.GetEpisodeCount());
    }

    [Fact]
    public void BundleIsKeptUntilUnloaded()
    {
        var init = ResourceLoader.InitAssetBundleAsync().GetAwaiter();
        Assert.True(Host.Until(() => init.IsCompleted, 10));
        var sound = SoundManager.Instance;
        var clip = Run(sound.LoadClip("lobby/sound/bgm/title", "Title"));
        Assert.Same(clip, Run(sound.LoadClip("lobby/sound/bgm/title", "Title")));
        // Unloading the music also drops its bundle, so the next load returns a new clip.
        sound.UnloadMusic("Title");
        Assert.False(ResourceLoader.IsLoaded("lobby/sound/bgm/title"));
        Assert.NotSame(clip, Run(sound.LoadClip("lobby/sound/bgm/title", "Title")));

        var novel = NovelLoader.Instance;
        novel.SetNovel(1);
        var deco = Run(novel.LoadDecoImgAsync("deco_1"));
        var effect = Run(novel.LoadGameEffectObject("Rain"));
        Assert.True(novel.IsLoaded("deco"));
        Assert.Same(deco, Run(novel.LoadDecoImgAsync("deco_1")));
        // Unloading novel 1's bundles drops the deco bundle only, so the effect comes back as the
        // very same object.
        novel.UnloadNovelBundles(1);
        Assert.False(novel.IsLoaded("deco"));
        Assert.NotSame(deco, Run(novel.LoadDecoImgAsync("deco_1")));
        Assert.Same(effect, Run(novel.LoadGameEffectObject("Rain")));
    }

    [Fact]
    public void CharacterCoroutineHandsOnANewInstanceAndBackgroundThePrefab()
    {
        NovelLoader.Instance.SetNovel(1);
        var runner = new GameObject("runner").AddComponent<Runner>();
        GameObject character = null, background = null;
        runner.StartCoroutine(NovelLoader.Instance.LoadCharacterAnim(2, obj => character = obj));
        runner.StartCoroutine(NovelLoader.Instance.LoadBackgroundObject("bg_bookstore_night", obj => background = obj));
        Assert.True(Host.Until(() => character != null && background != null, 10));
        var prefab = Run(NovelLoader.Instance.LoadCharacterAnimAsync(2));
        // The callback got its own active copy, while the prefab behind it stays inactive; the
        // background callback gets the prefab object itself.
        Assert.NotSame(prefab, character);
        Assert.True(character.activeInHierarchy);
        Assert.False(prefab.activeInHierarchy);
        Assert.Same(background, Run(NovelLoader.Instance.LoadBackgroundObjectAsync("bg_bookstore_night")));
    }
}

/// <summary>
/// Bare component that only hosts the loaders' coroutines.
/// </summary>
public class Runner : MonoBehaviour { }
