/*
 * Checks the parts of the scene that follow its state: how the camera viewport and views keep a
 * 16:9 rect, how webcam previews and the screen's copied frame update, how the view box pulses,
 * how device index labels are placed, how the instruction panel snaps in front of the head, and
 * how the auto-select toggle is tied to the stored setting. Most tests start a scene with
 * Run.Script, change its input with Then and read components back.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class SceneHelperTests
{
    static Vector2 Size(Component c) { return c.GetComponent<RectTransform>().sizeDelta; }

    [Fact]
    public void TheCameraRectKeepsSixteenByNineAndTheViewsFollowIt() {
        Scene scene = Run.Script(Run.NoServer + "screen 1920 1200\nframes 1");
        // At 1920×1200, a 16:9 rect of full width is 1080 high, so its height is 1080/1200 = 0.9
        // and it is centred at y = (1 − 0.9)/2 = 0.05.
        Assert.Equal(0.05f, scene.monitorCamera.rect.y, 4);
        Assert.Equal(0.9f, scene.monitorCamera.rect.height, 4);
        Assert.Equal(1920f, Size(scene.canvas.transform).x);
        Assert.Equal(1200f, Size(scene.canvas.transform).y);
        Assert.Equal(CameraClearFlags.Nothing, scene.monitorCamera.clearFlags);

        scene.Then("screen 2560 1080\nframes 1");
        // At 2560×1080 the full height allows a width of 1920, so the width is 1920/2560 = 0.75
        // and it is centred at x = 0.125.
        Assert.Equal(0.125f, scene.monitorCamera.rect.x, 4);
        Assert.Equal(0.75f, scene.monitorCamera.rect.width, 4);
        // The views scale with the rect: 1920×1080 times 0.75 gives 1440 wide and 810 high.
        Assert.Equal(1440f, Size(scene.webcamDisplay).x, 2);
        Assert.Equal(810f, Size(scene.capturePreview).y, 2);
    }

    [Fact]
    public void TheCapturePreviewPlaysItsDeviceAndTheScreenGetsAFrameAtMostEveryTenthOfASecond() {
        Scene scene = Run.Script(Run.NoServer + "webcam XSplitBroadcaster\nwebcam Elgato Game Caputure HD\nframes 2");
        Assert.True(scene.capturePreview.webcamTexture.isPlaying);
        Assert.Same(scene.capturePreview.webcamTexture, scene.captureCopy.material.mainTexture);
        Assert.True(scene.webcamPreview.webCamTexture.isPlaying);

        Texture first = scene.screen.material.mainTexture;
        Assert.Equal(1920, first.width);
        Assert.Equal(1080, first.height);
        scene.Then("frames 5");
        Assert.Same(first, scene.screen.material.mainTexture);
        scene.Then("frames 1");
        // After five more frames the screen still has the same texture, and on the next frame it
        // is replaced.
        Assert.NotSame(first, scene.screen.material.mainTexture);
        // Unity's overloaded == reports a destroyed object as null, so the old frame texture must
        // be destroyed once it is replaced.
        Assert.True(first == null);
    }

    [Fact]
    public void TheViewBoxPulsesAndHoldsAtItsTop() {
        Scene scene = Run.Script(Run.Adjusting);
        Material body = scene.viewBox.transform.Find("body").GetComponent<Renderer>().material;
        var alphas = new List<float>();
        for (int i = 0; i < 200; i++) {
            scene.Then("frames 1");
            alphas.Add(body.color.a);
        }
        // Across 200 frames the body alpha must range from 0.35 to 0.7 and stay at exactly 0.7 for
        // more than 20 of them, which is the hold at the top.
        Assert.Equal(0.35f, alphas.Min(), 2);
        Assert.Equal(0.7f, alphas.Max());
        Assert.True(alphas.Count(a => a == 0.7f) > 20);
    }

    [Fact]
    public void EachTrackedDeviceHasAnIndexLabelFacingAwayFromTheHead() {
        Scene scene = Run.Script(Run.NoServer + @"
            device 0 Headset HMD-1
            pose 0 0 1.7 0
            device 2 Controller LHR-A
            pose 2 0.5 1.7 0
            device 3 Tracker LHR-C
            auto off
            frames 1
            next
            frames 3");
        Transform[] labels = Enumerable.Range(0, scene.indexDisplay.transform.childCount).Select(scene.indexDisplay.transform.GetChild).ToArray();
        Assert.Equal(15, labels.Length);
        // These asserts show child i labelling device i + 1: child 1 is Device2, and child 2, for
        // the unposed tracker, has empty text and a background of zero width.
        Assert.Equal("Device2", labels[1].GetComponent<TextMesh>().text);
        Assert.Equal(42f, labels[1].Find("Background").localScale.x);
        // The label for device 2 at (0.5, 1.7, 0) must face +x, away from the head at (0, 1.7, 0).
        Assert.Equal(1f, labels[1].forward.x, 3);
        Assert.Equal("", labels[2].GetComponent<TextMesh>().text);
        Assert.Equal(0f, labels[2].Find("Background").localScale.x);
    }

    [Fact]
    public void ATouchpadPressOnItsUpperEdgeSnapsTheInstructionsInFrontOfTheHead() {
        Scene scene = Run.Script(Run.LeftIsHand + @"
            pose 0 0 1.7 0 0 90 0
            touch 1 0 0.5
            hold 1 touchpad
            frames 1
            release 1 touchpad
            frames 1");
        // A touch at y 0.5 is below the upper edge, so the press leaves the panel at the origin.
        Assert.Equal(Vector3.zero, scene.instructionPanel.transform.position);

        scene.Then("touch 1 0 0.9\nhold 1 touchpad\nframes 1");
        Transform panel = scene.instructionPanel.transform;
        // A touch at y 0.9 counts as the upper edge: the panel is placed one unit along +x from
        // the head at (1, 1.7, 0) and faces back along −x.
        Assert.Equal(1f, panel.position.x, 3);
        Assert.Equal(1.7f, panel.position.y, 3);
        Assert.Equal(-1f, panel.forward.x, 3);
    }

    [Fact]
    public void TheAutoSelectToggleShowsTheStoredChoiceAndStoresAClick() {
        Scene scene = new Scene(new System.IO.StringWriter());
        // The preference is stored before any script runs, so the toggle has to pick up the stored
        // false when the scene starts up.
        Settings.setAutoSelectDevicePref(false);
        scene.Then(Run.NoServer + "frames 1");
        Assert.False(scene.autoSelectToggle.isOn);

        scene.Then("auto on\nframes 1");
        Assert.True(Settings.getAutoSelectDevicePref());
    }
}
