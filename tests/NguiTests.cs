/*
 * These tests exercise small NGUI-style widgets and the game's own popup and safe-area components
 * in isolation. Make builds each one on a fresh GameObject, and Frames advances the engine a set
 * number of steps. Most tests begin with Engine.Reset. Several put static state such as
 * UIColorPicker.current, UICamera.lastEventPosition, NGUITools.soundVolume and the Screen values
 * back before they return. The touch-effect test instead loads the loading scene through Harness
 * and drives it with Host. Checks are made on visible results: alpha and colour, transform
 * positions, label texts and object activation.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class NguiTests
{
    /// <summary>
    /// Passing false to SetParent keeps the new object's local position, rotation and scale as they
    /// are, so layouts are computed purely in the parent's space. With a null parent the object
    /// stays at the scene root.
    /// </summary>
    static T Make<T>(string name, Transform parent = null) where T : Component
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// With n of zero or less, no step runs.
    /// </summary>
    static void Frames(int n) { for (int i = 0; i < n; i++) Engine.Step(); }

    [Fact]
    public void WidgetHelpersSetAlphaColourVolumeAndTweenDurations()
    {
        Engine.Reset();
        var label = Make<UILabel>("label");
        // The AnimatedAlpha sits on the label's own object, and the check waits one frame for it
        // to push its value into the label.
        var fader = label.gameObject.AddComponent<AnimatedAlpha>();
        Assert.Equal(1f, label.alpha);
        fader.alpha = 0.25f;
        Frames(1);
        Assert.Equal(0.25f, label.alpha);

        var swatch = Make<SetColorPickerColor>("swatch");
        // With no current picker, SetToCurrent is expected to leave the widget at its default
        // white.
        UIColorPicker.current = null;
        swatch.SetToCurrent();
        Assert.Equal(Color.white, swatch.GetComponent<UIWidget>().color);
        UIColorPicker.current = Make<UIColorPicker>("picker");
        UIColorPicker.current.value = Color.red;
        swatch.SetToCurrent();
        Assert.Equal(Color.red, swatch.GetComponent<UIWidget>().color);
        // The picker is cleared so that later code does not pick it up as current.
        UIColorPicker.current = null;

        // The volume is set before the UISoundVolume exists, so the slider's starting value of 0.5
        // shows that it reads the volume. Setting the slider to 0.2 then checks that it writes the
        // volume back.
        NGUITools.soundVolume = 0.5f;
        var volume = Make<UISoundVolume>("volume");
        // Only UISoundVolume was added, so the UISlider read here is expected to come with it on
        // the same object.
        var slider = volume.GetComponent<UISlider>();
        Assert.Equal(0.5f, slider.value);
        slider.value = 0.2f;
        Assert.Equal(0.2f, NGUITools.soundVolume);

        var tutorial = Make<Tutorial5>("tutorial");
        var tweens = new[] { Make<TweenAlpha>("a", tutorial.transform), Make<TweenAlpha>("b", tutorial.transform) };
        var speed = Make<UISlider>("speed");
        // Setting the speed slider to 0.5 fires onChange, and the test expects both child tweens
        // to get a duration of 1.25.
        EventDelegate.Add(speed.onChange, tutorial.SetDurationToCurrentProgress);
        speed.value = 0.5f;
        Assert.All(tweens, t => Assert.Equal(1.25f, t.duration));
        // Restores full volume for code that runs after this test.
        NGUITools.soundVolume = 1f;
    }

    [Fact]
    public void TouchEffectShowsOneOfItsPoolAtEachTap()
    {
        // Runs one frame after the load so that TouchEffect has built its private anims pool
        // before the pool is read as a non-generic IList.
        Harness.Fresh("LoadingScene");
        Host.Frame();
        var pool = Harness.Private<System.Collections.IList>(Host.Find("TouchEffect"), "anims").Cast<Component>().ToList();
        Assert.All(pool, a => Assert.Equal("UI Root", a.transform.parent.name));
        Assert.Equal(0, pool.Count(a => a.gameObject.activeSelf));

        // A single Mouse0 press is expected to activate exactly one pooled effect.
        Host.Do("key:Mouse0");
        Assert.Equal(1, pool.Count(a => a.gameObject.activeSelf));
    }

    [Fact]
    public void PanWithMouseTiltsTowardTheLastPointer()
    {
        Engine.Reset();
        var pan = Make<PanWithMouse>("panel");
        // The pointer sits at the right edge and at half the height, so only the y tilt should
        // grow. The 90 frames let it settle to about 5 degrees, and the range allows the easing to
        // stop just short of that.
        UICamera.lastEventPosition = new Vector2(Screen.width, Screen.height / 2f);
        Frames(90);
        var tilt = pan.transform.localEulerAngles;
        Assert.InRange(tilt.y, 4.9f, 5.01f);
        UICamera.lastEventPosition = Vector2.zero;
    }

    [Fact]
    public void ControlSchemeAndDragDropRootsFollowWhatIsEnabled()
    {
        Engine.Reset();
        UICamera.currentScheme = UICamera.ControlScheme.Touch;
        var shown = new GameObject("hint").AddComponent<UIShowControlScheme>();
        shown.target = new GameObject("gamepad icons");
        shown.mouse = true;
        shown.touch = false;
        // Disabling and then enabling makes the component evaluate the Touch scheme already set,
        // which hides the target because touch is false.
        shown.enabled = false;
        shown.enabled = true;
        Assert.False(shown.target.activeSelf);
        // Scheme changes while the component is enabled update the target at once, with no frame
        // in between. Controller also shows it, with that flag left at its default.
        UICamera.currentScheme = UICamera.ControlScheme.Mouse;
        Assert.True(shown.target.activeSelf);
        UICamera.currentScheme = UICamera.ControlScheme.Controller;
        Assert.True(shown.target.activeSelf);
        // Once the component is disabled, a later switch to Touch no longer hides the target.
        shown.enabled = false;
        UICamera.currentScheme = UICamera.ControlScheme.Touch;
        Assert.True(shown.target.activeSelf);

        var older = Make<UIDragDropRoot>("older");
        var newer = Make<UIDragDropRoot>("newer");
        // The newest enabled drag-drop root becomes the static root. Disabling the older one
        // leaves it in place, and deactivating the newer one, with the older already disabled,
        // leaves no root.
        Assert.Same(newer.transform, UIDragDropRoot.root);
        older.enabled = false;
        Assert.Same(newer.transform, UIDragDropRoot.root);
        newer.gameObject.SetActive(false);
        Assert.Null(UIDragDropRoot.root);

        var container = Make<UIDragDropContainer>("backpack");
        // A container whose reparentTarget is null is expected to point it at its own transform
        // after one frame.
        container.reparentTarget = null;
        Frames(1);
        Assert.Same(container.transform, container.reparentTarget);
    }

    [Fact]
    public void ClickedItemIsCentredInItsScrollView()
    {
        Engine.Reset();
        var view = Make<UIScrollView>("scroll");
        var panel = view.GetComponent<UIPanel>();
        // Soft clipping is switched on so that the centring shows in clipOffset as well as in the
        // view's position.
        panel.clipping = UIDrawCall.Clipping.SoftClip;
        var grid = Make<UIGrid>("grid", view.transform);
        grid.cellWidth = 300f;
        // With cellWidth 300, Reposition places the four items at x 0, 300, 600 and 900, so the
        // third is at 600.
        for (int i = 0; i < 4; i++) Make<UICenterOnClick>("item" + i, grid.transform);
        grid.Reposition();
        var third = grid.transform.GetChild(2);
        Assert.Equal(600f, third.localPosition.x);

        // Centring the item at 600 moves the view to -600 and the clip offset to +600. The two
        // cancel, which keeps the clipped content in place on screen.
        third.gameObject.SendMessage("OnClick");
        Frames(60);
        Assert.Equal(-600f, view.transform.localPosition.x);
        Assert.Equal(0f, view.transform.localPosition.y);
        Assert.Equal(600f, panel.clipOffset.x);

        // A UICenterOnChild above takes over; while it is disabled nothing moves.
        var center = grid.gameObject.AddComponent<UICenterOnChild>();
        center.enabled = false;
        // Clicking the first item would move the view to 0, but the disabled UICenterOnChild is
        // expected to block it, so the view stays at -600.
        grid.transform.GetChild(0).gameObject.SendMessage("OnClick");
        Frames(60);
        Assert.Equal(-600f, view.transform.localPosition.x);
    }

    [Fact]
    public void SafeAreaShrinksTheWidgetsByTheNotchInsets()
    {
        Engine.Reset();
        // The Screen values saved here are restored in finally, because the test overwrites them
        // with a 1125 by 2436 screen.
        int width = Screen.width, height = Screen.height;
        var safe = Screen.safeArea;
        try
        {
            Screen.width = 1125; Screen.height = 2436;
            // The safe area starts at y 102 and is 2202 high, so the bottom inset is 102 px and
            // the top inset is 2436 - 102 - 2202 = 132 px.
            Screen.safeArea = new Rect(0, 102, 1125, 2202);
            var root = new GameObject("UI Root").AddComponent<UIRoot>();
            // A manual height of 1218 is half of 2436, so the insets scale to 51 and 66 UI units.
            root.manualHeight = 1218;

            var panel = Make<SafeAreaPanel>("safe panel", root.transform);
            var widget = Harness.Private<UIWidget>(panel, "_widget");
            Frames(1);
            // The height is 1218 - 51 - 66 = 1101. Its centre lies at -609 + 51 + 1101 / 2 = -7.5,
            // and the 0.51 tolerance allows for rounding to a whole unit.
            Assert.Equal(1218 - 51 - 66, widget.height);
            Assert.Equal(-609 + 51 + (1218 - 117) / 2f, widget.transform.localPosition.y, 0.51f);

            var node = Make<SafeAreaNode>("safe node", root.transform);
            // SafeAreaNode reads through its own UIRoot reference, which also needs the manual
            // height of 1218.
            Harness.Private<UIRoot>(node, "_uiRoot").manualHeight = 1218;
            var bg = Harness.Private<UIWidget>(node, "_bg");
            bg.width = 562; bg.height = 1218;
            // GetNotch is expected to report a notch, set the 66 and 51 insets and shrink bg to
            // 1101 at once. The frame that follows must not shrink it a second time.
            Assert.True(node.GetNotch());
            Assert.Equal(66f, node._topsize, 3);
            Assert.Equal(51f, node._bottomsize, 3);
            Assert.Equal(1218 - 117, bg.height);
            Frames(1);
            Assert.Equal(1218 - 117, bg.height);
        }
        finally
        {
            Screen.width = width; Screen.height = height; Screen.safeArea = safe;
        }
    }

    [Fact]
    public void NoticePopupShowsItsTextAndAnswersThroughItsHandlers()
    {
        Engine.Reset();
        var notice = Make<NoticePopup>("Popup_Notice");
        bool ok = false;
        notice.ShowNoti("Saved.", () => ok = true);
        Assert.True(notice.IsShow);
        Assert.Contains("Saved.", UILabel.VisibleTexts());
        notice.OnOk();
        Assert.True(ok);
        Frames(1);
        // The test uses Unity's overloaded equality, which reports true once the object has been
        // destroyed.
        Assert.True(notice == null);
        Assert.DoesNotContain("Saved.", UILabel.VisibleTexts());

        bool? answer = null;
        var confirm = Make<NoticePopup>("Popup_Confirm");
        confirm.ShowConfirm("Reset the novel?", yes => answer = yes, "Reset", "Keep");
        // Exactly three labels are expected: the message and the two custom button texts.
        Assert.Equal(3, UILabel.VisibleTexts().Count);
        Assert.Contains("Reset the novel?", UILabel.VisibleTexts());
        Assert.Contains("Reset", UILabel.VisibleTexts());
        Assert.Contains("Keep", UILabel.VisibleTexts());
        confirm.OnNo();
        Assert.False(answer);

        var forced = Make<NoticePopup>("Popup_Forced");
        answer = null;
        forced.ShowConfirm("Leave?", yes => answer = yes);
        // A forced hide is expected to answer the pending confirm with false.
        forced.HideForce();
        Assert.False(answer);
    }

    [Fact]
    public void ConfirmPopupAnswersYesAndNoAndIgnoresShowWhileHiding()
    {
        Engine.Reset();
        var popup = Make<ConfirmPopup>("Popup_Confirm");
        bool? answer = null;
        popup.Show("Buy this?", yes => answer = yes, "Buy");
        Assert.Contains("Buy this?", UILabel.VisibleTexts());
        Assert.Contains("Buy", UILabel.VisibleTexts());

        popup.Hide();
        // A Show call made while the popup is hiding is expected to be ignored, so the popup
        // finishes hiding on the next frame.
        popup.Show();
        Assert.False(popup.IsShow);
        Frames(1);
        Assert.False(popup.gameObject.activeSelf);
        Assert.Empty(UILabel.VisibleTexts());

        // Once hiding has finished, a new Show works again.
        popup.Show("Buy that?", yes => answer = yes);
        Assert.True(popup.IsShow);
        Assert.Contains("Buy that?", UILabel.VisibleTexts());
        popup.OnYes();
        Assert.True(answer);
        Frames(1);
        Assert.True(popup == null);
    }
}
