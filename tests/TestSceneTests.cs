/*
 * Opens each of the makers' test scenes with Harness.Fresh and checks them through the screen text
 * and private fields. BgTest steps through two background lists, wrapping at both ends.
 * LoadingTest places a character prefab under its root. RewardTest plays the diamond reward
 * effect, and the last theory calls ShowDiamond directly to check how a value is split into
 * shares.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The makers' test scenes: background viewer, loading, reward effect.</summary>
public class TestSceneTests
{
    /// <summary>
    /// The first screen line is skipped; the remaining lines are the "Label: ..." entries.
    /// </summary>
    static string[] Labels() { return Host.Screen().Split(Environment.NewLine).Skip(1).ToArray(); }

    [Fact]
    public void BgTestStepsBothListsBothWaysAndWraps()
    {
        Harness.Fresh("BgTest");
        var scene = Host.Find("BgTest");
        var wide = Harness.Private<GameObject[]>(scene, "_bg_2048_list");
        Host.Frame();
        Assert.Equal(new[] { "Label: _bg_2048_list0", "Label: 16:9" }, Labels());
        // Left from index 0 wraps to the last entry, index 3, so the 2048 list holds four
        // backgrounds.
        Host.Do("tap:BgTest.LeftBtn");
        Assert.Equal(new[] { "Label: _bg_2048_list3", "Label: 16:9" }, Labels());
        // Stepping away from a background deactivates it.
        Assert.False(wide[0].activeSelf);
        Host.Do("tap:BgTest.RightBtn");
        Assert.Equal("Label: _bg_2048_list0", Labels()[0]);
        Host.Do("tap:BgTest.B1024Btn");
        // Switching lists shows entry 0 first, so one step right gives entry 1 of the 1024 list.
        Host.Do("tap:BgTest.RightBtn");
        Assert.Equal(new[] { "Label: _bg_1024_list1", "Label: 4:3" }, Labels());
        Host.Do("tap:BgTest.RightBtn");
        Host.Do("tap:BgTest.RightBtn");
        Host.Do("tap:BgTest.RightBtn");
        // Three more steps go 1 → 2 → 3 → 0, so the 1024 list also wraps after four entries.
        Assert.Equal("Label: _bg_1024_list0", Labels()[0]);
        Host.Do("tap:BgTest.B2048Btn");
        Assert.Equal(new[] { "Label: _bg_2048_list0", "Label: 16:9" }, Labels());
        // Switching back reactivates the first wide background.
        Assert.True(wide[0].activeSelf);
    }

    [Fact]
    public void LoadingTestLoadsCharacter111OfNovel1UnderItsRoot()
    {
        Harness.Fresh("LoadingTest");
        var root = Harness.Private<GameObject>(Host.Find("LoadingTest"), "charRoot").transform;
        Assert.True(Host.Until(() => root.childCount == 1, 30));
        Assert.Equal("character_111(Clone)", root.GetChild(0).name);
        Assert.Equal(1, NovelLoader.Instance.GetNovelIndex());
        Assert.True(NovelLoader.Instance.IsLoaded("spine/character_111"));
    }

    [Fact]
    public void RewardTestClickFliesDiamondsToItsLabel()
    {
        Harness.Fresh("RewardTest");
        var label = Harness.Private<GameObject>(Host.Find("RewardTest"), "_testLabel");
        label.transform.position = new Vector3(200, 400, 0);
        Host.Do("key:Mouse0");
        var effect = UnityEngine.Object.FindObjectOfType<GetRewardEffect>();
        // The label reads "+N"; N is the reward value, expected between 50 and 999.
        var value = int.Parse(Labels().Single().Substring("Label: +".Length));
        Assert.InRange(value, 50, 999);
        var prefab = Harness.Private<GameObject>(effect, "_diamondEffectPrefab");
        // Clones carry the prefab's name, so the prefab object itself is excluded from the count.
        Func<Transform[]> diamonds = () => effect.GetComponentsInChildren<Transform>().Where(t => t.name == prefab.name && t.gameObject != prefab).ToArray();
        Assert.True(Host.Until(() => diamonds().Length >= 5 && diamonds().All(d => d.position == label.transform.position), 90));
        Assert.InRange(diamonds().Length, 5, 21);
        Host.Do("wait:2");
        // A destroyed Unity object compares as false, so this checks that the effect has removed
        // itself.
        Assert.False(effect);
    }

    [Theory]
    [InlineData(57, 6)]
    [InlineData(250, 10)]
    public void RewardEffectSplitsTheValueIntoSharesThatAddUp(int value, int icons)
    {
        Harness.Fresh();
        var effect = new GameObject("effect").AddComponent<GetRewardEffect>();
        var shares = new System.Collections.Generic.List<int>();
        // For example, a value of 57 must come back as 6 shares whose sum is 57, and 250 as 10
        // shares summing to 250.
        effect.ShowDiamond(Vector3.zero, Vector3.one, value, shares.Add);
        Host.Frames(90);
        Assert.Equal(icons, shares.Count);
        Assert.Equal(value, shares.Sum());
    }
}
