/*
 * These tests cover the first scene and the singleton lookup. The intro test expects the video to
 * end within two frames, after which the loading scene loads with its panel under UI Root. The
 * singleton test expects Instance to return a placed component, or to make a named one that
 * survives a scene change, and to return null for good once that one is destroyed.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using Xunit;

public class StartTests
{
    [Fact]
    public void IntroVideoEndLetsTheLoadingSceneThrough()
    {
        Harness.Fresh("IntroScene");
        var intro = (IntroScene)Host.Find("IntroScene");
        var video = Harness.Private<VideoPlayer>(intro, "_vid");
        Assert.True(video.isPlaying);
        Assert.Equal("IntroScene", SceneManager.GetActiveScene().name);
        // Two frames are enough for the intro video to end and hand over to the loading scene.
        Host.Frames(2);
        Assert.False(video.gameObject.activeSelf);
        Assert.Equal("LoadingScene", SceneManager.GetActiveScene().name);
        Assert.Equal("UI Root", Host.Find("IntroPanel").transform.parent.name);
    }

    [Fact]
    public void SingletonIsFoundOrMadeKeptAcrossLoadsAndGoneForGoodOnceDestroyed()
    {
        Harness.Fresh();
        var placed = new GameObject("placed").AddComponent<BuildVersionManager>();
        Assert.Same(placed, BuildVersionManager.Instance);
        UnityEngine.Object.DestroyImmediate(placed.gameObject);

        Harness.Fresh();
        var made = BuildVersionManager.Instance;
        Assert.Equal("(singleton) BuildVersionManager", made.name);
        SceneManager.Open("IntroScene");
        Assert.True(made);
        Assert.Same(made, BuildVersionManager.Instance);

        UnityEngine.Object.DestroyImmediate(made.gameObject);
        Assert.Null(BuildVersionManager.Instance);
        new GameObject("again").AddComponent<BuildVersionManager>();
        // After the made instance is destroyed, a newly added component is still not returned.
        Assert.Null(BuildVersionManager.Instance);
    }
}
