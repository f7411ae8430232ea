/*
 * Runs camera adjustment end to end from text scripts: Run.Script builds a scene from
 * Run.Adjusting plus lines that hold, release, touch, pose, lock and step frames. scene.Then runs
 * more lines on that same scene, so a test can assert a state and carry on from it. Several tests
 * end with one large step and expect the camera back at its earlier value and a message starting
 * "Possible tracking issue".
 */
using UnityEngine;
using Xunit;

public class AdjustmentTests
{
    static string ConfigText() { return GameObject.Find("ConfigDisplay").transform.Find("InputField").GetComponent<UnityEngine.UI.InputField>().text; }

    [Theory]
    [InlineData("2.12")]
    [InlineData("1.92")]
    public void DraggingMovesTheCameraAgainstTheHandAndAJumpEitherWayIsReverted(string jumpTo) {
        Scene scene = Run.Script(Run.Adjusting + @"
            hold 1 grip
            frames 1
            pose 1 2.01 1.5 2
            frames 1
            pose 1 2.02 1.5 2
            frames 1");
        // Two steps of +0.01 in hand x move the camera the opposite way, from 1 to 0.98.
        Assert.Equal(0.98f, scene.monitorCamera.transform.position.x, 3);

        // Each case jumps 0.10 from 2.02, one up and one down; the camera returns to 1, its x
        // before the drag, not to the 0.98 of the last small step.
        scene.Then("pose 1 " + jumpTo + " 1.5 2\nframes 1");
        Assert.Equal(1f, scene.monitorCamera.transform.position.x, 3);
        Assert.StartsWith("Possible tracking issue", scene.processManager.errorText.text);
    }

    [Fact]
    public void TurningTurnsTheCameraAgainstTheHandAndASuddenTurnIsReverted() {
        Scene scene = Run.Script(Run.Adjusting + @"
            hold 1 trigger
            frames 1
            pose 1 2 1.5 2 0 4 0
            frames 1
            pose 1 2 1.5 2 0 8 0
            frames 1");
        float yaw = scene.monitorCamera.transform.localEulerAngles.y;
        // Two yaw steps of 4 degrees turn the camera slightly negative, which eulerAngles reads
        // back just below 360.
        Assert.InRange(yaw, 359.7f, 359.9f);

        scene.Then("pose 1 2 1.5 2 0 30 0\nframes 1");
        // A 22-degree step in one frame counts as sudden and restores the starting rotation.
        Assert.Equal(0f, Quaternion.Angle(Quaternion.identity, scene.monitorCamera.transform.localRotation), 2);
        Assert.StartsWith("Possible tracking issue", scene.processManager.errorText.text);
    }

    [Theory]
    [InlineData(1, 179f)]
    [InlineData(-1, 10f)]
    public void TheMenuButtonSlidesTheFieldOfViewWithinItsLimitsAndRevertsAJump(int direction, float limit) {
        Scene scene = Run.Script(Run.Adjusting + "\nhold 1 menu\nframes 1");
        // Five steps of 0.05 move the hand 0.25 in z, enough to pin the field of view at 179 or
        // 10.
        for (int step = 1; step <= 5; step++) scene.Then("pose 1 2 1.5 " + (2 + direction * step * 0.05f) + "\nframes 1");
        Assert.Equal(limit, scene.monitorCamera.fieldOfView);
        Assert.False(scene.processManager.errorText.gameObject.activeSelf);

        // 0.55 is 0.30 past the last step, so it is a jump, and the field of view returns to 60,
        // its value before the menu hold.
        scene.Then("pose 1 2 1.5 " + (2 + direction * 0.55f) + "\nframes 1");
        Assert.Equal(60f, scene.monitorCamera.fieldOfView);
        Assert.StartsWith("Possible tracking issue", scene.processManager.errorText.text);
    }

    [Fact]
    public void TheTouchpadUndoesAndRedoesAndANewChangeEmptiesRedo() {
        Scene scene = Run.Script(Run.Adjusting + @"
            hold Equals
            frames 10 0.1
            release Equals
            frames 1
            touch 1 -0.9 0
            hold 1 touchpad
            frames 1
            release 1 touchpad
            frames 1");
        // Ten frames of Equals raise the field of view to 61, the value redo gives back below, and
        // the touch at -0.9 undoes it to 60.
        Assert.Equal(60f, scene.monitorCamera.fieldOfView, 3);

        scene.Then("touch 1 0.9 0\nhold 1 touchpad\nframes 1\nrelease 1 touchpad\nframes 1");
        Assert.Equal(61f, scene.monitorCamera.fieldOfView, 3);

        scene.Then("touch 1 -0.9 0\nhold 1 touchpad\nframes 1\nrelease 1 touchpad\nhold Minus\nframes 5 0.1\nrelease Minus");
        scene.Then("touch 1 0.9 0\nhold 1 touchpad\nframes 1\nrelease 1 touchpad\nframes 1");
        // After an undo to 60 and five Minus frames down to 59.5, the touch at 0.9 changes
        // nothing, because the new change emptied redo.
        Assert.Equal(59.5f, scene.monitorCamera.fieldOfView, 3);
    }

    [Fact]
    public void KeysMoveFasterWithShiftAndSlowerWithAltAndAPressIsOneUndoStep() {
        Scene scene = Run.Script(Run.Adjusting + @"
            hold LeftShift
            hold R
            hold W
            frames 10 0.1
            release R
            release W
            release LeftShift
            hold LeftAlt
            hold Equals
            frames 10 0.1
            release Equals
            release LeftAlt
            frames 1");
        // Shift with R and W gives x 0.1 and a pitch of -10, read back as 350; Alt with Equals
        // adds only 0.1 where Equals alone added 1 over the same frames.
        Assert.Equal(0.1f, scene.monitorCamera.transform.localPosition.x, 3);
        Assert.Equal(350f, scene.monitorCamera.transform.localEulerAngles.x, 1);
        Assert.Equal(60.1f, scene.monitorCamera.fieldOfView, 3);

        // The first undo reverts only the Alt press, the second the whole Shift press with both R
        // and W.
        scene.configAdjustControl.undoCameraChange();
        Assert.Equal(60f, scene.monitorCamera.fieldOfView, 3);
        scene.configAdjustControl.undoCameraChange();
        Assert.Equal(0f, scene.monitorCamera.transform.localPosition.x, 3);
    }

    [Fact]
    public void ALockedAttributeStaysAndItsErrorNamesIt() {
        Scene scene = Run.Script(Run.Adjusting + "\nlock X\nhold R\nframes 5");
        // With X locked, five frames of R leave x at 0, and the error names the locked attribute.
        Assert.Equal(0f, scene.monitorCamera.transform.localPosition.x, 4);
        Assert.Equal("Locked: X. Unlock to change.", scene.processManager.errorText.text);

        scene.Then("release R\nlock FOV\nhold 1 menu\nframes 1\npose 1 2 1.5 2.1\nframes 1");
        Assert.Equal(60f, scene.monitorCamera.fieldOfView);
        Assert.Equal("Locked: FOV. Unlock to change.", scene.processManager.errorText.text);
    }

    [Fact]
    public void TheConfigTextShowsTheCameraAndCopiesToTheClipboard() {
        Scene scene = Run.Script(Run.Adjusting + "\ncopy");
        // Carriage returns are stripped so this check holds with either line ending.
        Assert.StartsWith("x=0\ny=0\nz=0.1", ConfigText().Replace("\r", ""));
        Assert.Contains("fov=60", ConfigText());
        Assert.Equal(ConfigText(), GUIUtility.systemCopyBuffer);
    }
}
