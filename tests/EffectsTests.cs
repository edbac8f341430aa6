using UnityEngine;
using Xunit;

public class EffectsTests
{
    /// <summary>The camera-effect test scene.</summary>
    static CameraTest CameraScene()
    {
        Harness.Fresh("CameraTest");
        return (CameraTest)Host.Find("CameraTest");
    }

    [Fact]
    public void TestButtonBlursTheMainCameraForFiveSeconds()
    {
        CameraScene().TestBtn();
        var blur = Camera.main.GetComponent<CameraPlay_Blur>();
        Assert.NotNull(blur);
        Assert.Equal(5f, blur.Duration);
    }

    /// <summary>CameraPlay keeps one of a toggled filter (src's own pixel filter, as the viewer's PIXELON/PIXELOFF rows use it) and starts it again once it is off.</summary>
    [Fact]
    public void ToggledFilterGoesOnOnceThenOffAndCanComeBack()
    {
        CameraScene();
        var camera = Camera.main.gameObject;

        CameraPlay.Pixel_ON();
        CameraPlay.Pixel_ON();
        Host.Frames(40);
        Assert.True(CameraPlay.Pixel_Switch);
        Assert.Single(camera.GetComponents<CameraPlay_Pixel>());

        CameraPlay.Pixel_OFF(0.5f);
        Host.Frames(10);
        Assert.True(CameraPlay.Pixel_Switch);
        Host.Frames(10);
        Assert.False(CameraPlay.Pixel_Switch);
        Assert.Empty(camera.GetComponents<CameraPlay_Pixel>());

        CameraPlay.Pixel_ON();
        Assert.True(CameraPlay.Pixel_Switch);
        Assert.Single(camera.GetComponents<CameraPlay_Pixel>());
    }
}
