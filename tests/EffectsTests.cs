using System;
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

        Host.Frames(30 * 5 - 2);
        Assert.True(blur);
        Host.Frames(3);
        Assert.False(blur);
    }

    public static TheoryData<string> ToggledFilters => new TheoryData<string>
    {
        "Inverse", "Drunk", "BlackWhite", "RainDrop", "Colored", "NightVision", "WidescreenH", "Fade",
        "Thermavision", "SniperScope", "FlyVision", "Infrared", "Pixel",
    };

    [Theory]
    [MemberData(nameof(ToggledFilters))]
    public void ToggledFilterGoesOnOnceThenOffAndCanComeBack(string filter)
    {
        CameraScene();
        var camera = Camera.main.gameObject;
        var effect = Type.GetType("CameraPlay_" + filter + ", Game") ?? Type.GetType("CameraPlay_" + filter + ", Stubs");
        var on = typeof(CameraPlay).GetMethod(filter + "_ON", Type.EmptyTypes);
        var off = typeof(CameraPlay).GetMethod(filter + "_OFF", new[] { typeof(float) });
        var isOn = typeof(CameraPlay).GetField(filter + "_Switch");

        on.Invoke(null, null);
        on.Invoke(null, null);
        Host.Frames(40);
        Assert.True((bool)isOn.GetValue(null));
        Assert.Single(camera.GetComponents(effect));

        off.Invoke(null, new object[] { 0.5f });
        Host.Frames(10);
        Assert.True((bool)isOn.GetValue(null));
        Host.Frames(10);
        Assert.False((bool)isOn.GetValue(null));
        Assert.Empty(camera.GetComponents(effect));

        on.Invoke(null, null);
        Assert.True((bool)isOn.GetValue(null));
        Assert.Single(camera.GetComponents(effect));
    }
}
