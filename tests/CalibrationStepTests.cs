/*
 * Runs the calibration flow end to end through scripted scenes and checks the process manager's
 * state after each step. The steps covered are the start screen and webcam, the version check,
 * automatic or manual controller selection, choosing the hand, marking the camera point, marking
 * view points, and finding a controller again after a stall. Every test starts from Run.Script,
 * and several carry on in the same scene with Then, so later assertions see the state the earlier
 * lines left. The shared scripts in Run build on one another, so a change to an early step moves
 * every later test.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class CalibrationStepTests
{
    [Fact]
    public void TheStartScreenPlaysTheChosenWebcamAndWaitsForControllers() {
        Scene scene = Run.Script(Run.NoServer + @"
            webcam Capture Card
            frames 1
            choose Capture Card
            next
            frames 1");
        Assert.Equal(ConfigState.WAIT_FOR_CONTROLLERS, scene.processManager.currentState);
        Assert.True(scene.webcamDisplay.webcamTexture.isPlaying);
        Assert.Equal("Capture Card", scene.webcamDisplay.webcamTexture.deviceName);
        Assert.True(scene.instructionPanel.activeSelf);
    }

    /// <summary>
    /// The label shows this build as 12, so only a served 13 should show the button and a served 12
    /// should hide it; the null case runs against the NoServer address instead of the local server
    /// and must also leave the button hidden.
    /// </summary>
    [Theory]
    [InlineData("13", true)]
    [InlineData("12", false)]
    [InlineData(null, false)]
    public void TheUpdateButtonShowsOnlyForANewerBuild(string newestBuild, bool shown) {
        using (var server = new VersionServer(newestBuild ?? "")) {
            // The server is created in every case, even the null one, but its url is only used
            // when a build text was given.
            Scene scene = Run.Script((newestBuild == null ? Run.NoServer : "server " + server.url) + "\nframes 2");
            Assert.Equal(shown, scene.versionHelper.versionUpdateButton.gameObject.activeSelf);
            Assert.Equal("(Beta) Build 12", scene.versionHelper.transform.Find("VersionLabel").GetComponent<UnityEngine.UI.Text>().text);
        }
    }

    [Fact]
    public void TheUpdateButtonOpensTheUpdatePageAndReportsIt() {
        using (var server = new VersionServer("13")) {
            Run.Script("server " + server.url + "\nframes 2\nupdate");
            Assert.StartsWith("http://mrconfig-vendor.example/", Application.openedURL);
            // Both the LAUNCH report sent at start-up and the UPDATE report sent by the click must
            // reach the local server; only the prefix up to data= is matched, so the data value
            // itself is not checked.
            Assert.Contains("/metrics.php?operation=UPDATE&build=12&data=", server.requests);
            Assert.Contains("/metrics.php?operation=LAUNCH&build=12&data=", server.requests);
        }
    }

    [Fact]
    public void AutoSelectionTakesTheTwoControllersAndKeepsTheirMetadata() {
        Scene scene = Run.Script(Run.TwoControllers);
        Assert.Equal(ConfigState.IDENTIFY_CONTROLLERS, scene.processManager.currentState);
        Assert.Equal("Controller-LHR-A", scene.processManager.trackedDeviceOneMetadata);
        Assert.Equal("Controller-LHR-B", scene.processManager.trackedDeviceTwoMetadata);
    }

    [Fact]
    public void ManualSelectionOffersTheDevicesAndRefusesOneDeviceTwice() {
        Scene scene = Run.Script(Run.NoServer + @"
            device 0 Headset HMD-1
            device 2 Controller LHR-A
            pose 2 0.5 1 0
            device 3 Tracker LHR-C
            pose 3 0.5 1 1
            auto off
            frames 1
            next
            frames 3");
        Assert.False(Settings.getAutoSelectDevicePref());
        Assert.True(scene.controllerSelector.gameObject.activeInHierarchy);
        Assert.Equal(new[] { "Device2 - Controller", "Device3 - Tracker" }, scene.controllerSelector.leftController.options.Select(o => o.text));
        Assert.True(scene.indexDisplay.activeInHierarchy);

        // Picking option 1 for both sides names the same device twice, so the error text must
        // appear and the state must stay at WAIT_FOR_CONTROLLERS.
        scene.Then("pick 1 1\nframes 1");
        Assert.True(scene.controllerSelector.errorText.enabled);
        Assert.Equal(ConfigState.WAIT_FOR_CONTROLLERS, scene.processManager.currentState);

        // The left side takes option 1 and the right side option 0, which the options order
        // checked above maps to Device3 and Device2.
        scene.Then("pick 1 0\nframes 1");
        Assert.Equal(ConfigState.IDENTIFY_CONTROLLERS, scene.processManager.currentState);
        Assert.Equal(SteamVR_TrackedObject.EIndex.Device3, scene.processManager.leftController.index);
        Assert.Equal(SteamVR_TrackedObject.EIndex.Device2, scene.processManager.rightController.index);
        Assert.False(scene.controllerSelector.gameObject.activeInHierarchy);
    }

    [Fact]
    public void TheControllerWhoseTriggerIsPulledBecomesTheHand() {
        Scene scene = Run.Script(Run.TwoControllers + "\nhold 2 trigger\nframes 1");
        Assert.Equal(ConfigState.MARK_CAMERA_POINT, scene.processManager.currentState);
        // Device 2's trigger makes the right controller the hand, and the camera is then parented
        // to the other controller, the left one.
        Assert.Equal(scene.processManager.rightController, scene.processManager.HandController);
        Assert.Equal(scene.processManager.leftController.transform, scene.monitorCamera.transform.parent);
    }

    [Fact]
    public void TheCameraPointIsKeptInTheCameraControllersFrame() {
        Scene scene = Run.Script(Run.LeftIsHand + @"
            pose 2 1 1.5 -1 0 90 0
            frames 1
            pose 1 1 1.5 -0.9
            hold 1 grip
            frames 1");
        // Expected numbers, assuming the pose line gives device 2 a 90 degree turn about y: the
        // grip point at z -0.9 lies 0.1 along world z from device 2 at z -1, and that offset maps
        // onto the controller's local x as -0.1 with local z 0, while the world z stays at -0.9.
        Assert.Equal(ConfigState.MARK_VIEW_POINTS, scene.processManager.currentState);
        Vector3 local = scene.monitorCamera.transform.localPosition;
        Assert.Equal(-0.1f, local.x, 3);
        Assert.Equal(0f, local.z, 3);
        Assert.Equal(-0.9f, scene.monitorCamera.transform.position.z, 3);
        Assert.True(SteamVR_Controller.Input(1).hapticPulses > 0);
    }

    [Fact]
    public void ViewPointsMustBeFarAndAtLeastTwoThenTheCameraLooksAtTheirCentre() {
        Scene scene = Run.Script(Run.CameraPointMarked + @"
            frames 1
            pose 1 1.2 1.5 -0.5
            hold 1 grip
            frames 1
            release 1 grip");
        // The first point, (1.2, 1.5, -0.5), is about 0.45 m from the camera at (1, 1.5, -0.9), so
        // it is refused and the list stays empty.
        Assert.Empty(scene.processManager.viewPoints);
        Assert.Equal("Points need to be farther away from the camera!", scene.processManager.errorText.text);

        scene.Then("pose 1 0 1.5 2\nhold 1 grip\nframes 1\nrelease 1 grip\nhold 1 trigger\nframes 1\nrelease 1 trigger");
        Assert.Single(scene.processManager.viewPoints);
        Assert.StartsWith("You need more points!", scene.processManager.errorText.text);
        Assert.Equal(ConfigState.MARK_VIEW_POINTS, scene.processManager.currentState);

        scene.Then("pose 1 2 1.5 2\nframes 1\nhold 1 grip\nframes 1\nrelease 1 grip\nframes 1\nhold 1 trigger\nframes 1");
        // The accepted points (0, 1.5, 2) and (2, 1.5, 2) have their centre at (1, 1.5, 2), which
        // lies straight along +z from the camera at (1, 1.5, -0.9), so the expected forward is (0,
        // 0, 1).
        Assert.Equal(ConfigState.ADJUST_CONFIG, scene.processManager.currentState);
        Vector3 forward = scene.monitorCamera.transform.forward;
        Assert.Equal(0f, forward.x, 3);
        Assert.Equal(0f, forward.y, 3);
        Assert.Equal(1f, forward.z, 3);
        Assert.True(scene.viewBox.activeInHierarchy);
        Assert.True(scene.configAdjustControl.enabled);
    }

    [Fact]
    public void AfterAStallAControllerIsFoundInItsNewSlotOrReportedMissing() {
        Scene scene = Run.Script(Run.TwoControllers + "\nframes 2 0");
        // With both controllers connected, the connection warning must be visible after these
        // frames; no device has been removed yet.
        Assert.True(scene.connectionWarning.activeSelf);

        scene.Then("unplug 1\ndevice 4 Controller LHR-A\nframes 1");
        Assert.False(scene.connectionWarning.activeSelf);
        // Device 4 carries the same model and serial that device 1 had, so the left controller is
        // matched to slot 4 and the warning clears.
        Assert.Equal(SteamVR_TrackedObject.EIndex.Device4, scene.processManager.leftController.index);

        scene.Then("frames 1 0\nunplug 2\nframes 1\nframes 60");
        // Device 2 does not come back after it is unplugged, so after the further frames the right
        // index must be None and the error must name its stored metadata.
        Assert.Equal(SteamVR_TrackedObject.EIndex.None, scene.processManager.rightController.index);
        Assert.True(scene.processManager.errorText.gameObject.activeSelf);
        Assert.Contains("Controller-LHR-B", scene.processManager.errorText.text);
    }
}
