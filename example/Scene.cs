// Does the engine's part: creates the calibration scene's objects and wires their fields, as the
// engine would from the scene file, runs frames, and takes the user's input (device poses,
// buttons, keys, clicks) as typed commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The constructor builds every object once and keeps the ones that commands and show queries need.
/// Run parses each line, Execute changes device, input or component state, and Show reads state
/// back as one line of text.
/// </summary>
public class Scene
{
    /// <summary>
    /// These are set once in the constructor, so Execute and Show reach the same components the
    /// scripts hold.
    /// </summary>
    public readonly ProcessManager processManager;
    public readonly ConfigAdjustControl configAdjustControl;
    public readonly ModificationMonitor modificationMonitor;
    public readonly DeviceSelector deviceSelector;
    public readonly ControllerSelector controllerSelector;
    public readonly VersionHelper versionHelper;
    public readonly Toggle autoSelectToggle;
    public readonly Camera monitorCamera;
    public readonly GameObject head, viewBox, instructionPanel, connectionWarning, indexDisplay, canvas;
    public readonly WebcamDisplay webcamDisplay;
    public readonly ResizeWithParentCamera capturePreview;
    public readonly Renderer captureCopy, screen;
    public readonly WebcamPreview webcamPreview;
    /// <summary>
    /// Receives show answers and the messages for lines that cannot be read.
    /// </summary>
    readonly TextWriter output;

    /// <summary>
    /// Given to both the webcam display and the capture preview as their targetSize.
    /// </summary>
    static readonly Vector2 CaptureSize = new Vector2(1920, 1080);

    /// <summary>
    /// Maps the button words of hold and release to the stub's masks. A word not listed throws
    /// KeyNotFoundException, which Run reports as an unreadable line.
    /// </summary>
    static readonly Dictionary<string, ulong> Buttons = new Dictionary<string, ulong> {
        { "trigger", SteamVR_Controller.ButtonMask.Trigger }, { "grip", SteamVR_Controller.ButtonMask.Grip },
        { "touchpad", SteamVR_Controller.ButtonMask.Touchpad }, { "menu", SteamVR_Controller.ButtonMask.ApplicationMenu }
    };

    /// <summary>
    /// A null parent leaves the object at the root. Setting parent keeps the world pose, and new
    /// objects sit at the origin, so each child starts at local zero under its parent.
    /// </summary>
    static GameObject Make(string name, Transform parent, params Type[] components) {
        var go = new GameObject(name, components);
        if (parent != null) go.transform.parent = parent;
        return go;
    }

    /// <summary>
    /// ApplyPose moves a tracked object only while its index names a connected slot, so one left on
    /// EIndex.None stays where it is.
    /// </summary>
    static SteamVR_TrackedObject Tracked(string name, SteamVR_TrackedObject.EIndex index) {
        var tracked = Make(name, null, typeof(SteamVR_TrackedObject)).GetComponent<SteamVR_TrackedObject>();
        tracked.index = index;
        return tracked;
    }

    /// <summary>
    /// Engine.Reset runs first, so objects of an earlier Scene are dropped and every static
    /// (devices, prefs, clipboard, screen) is back at its default. Engine.Frame later visits
    /// objects in the order they are made here.
    /// </summary>
    public Scene(TextWriter output) {
        this.output = output;
        Engine.Reset();
        // Set after Reset, which clears it.
        Application.productName = "Camera Calibration 12";

        // Slot 0 is the headset, so the head follows the pose given to device 0.
        head = Tracked("Head", SteamVR_TrackedObject.EIndex.Hmd).gameObject;
        viewBox = Make("HMD View Box", head.transform, typeof(AlphaFade));
        Make("body", viewBox.transform, typeof(Renderer));
        // Starts hidden, and its body child is hidden with it because activeInHierarchy follows
        // the parent.
        viewBox.SetActive(false);

        var controllers = new List<SteamVR_TrackedObject>();
        foreach (string name in new[] { "Controller (left)", "Controller (right)" }) {
            SteamVR_TrackedObject controller = Tracked(name, SteamVR_TrackedObject.EIndex.None);
            // Gives each controller the child chain Model/base/attach, reachable with
            // Transform.Find of that path.
            Make("attach", Make("base", Make("Model", controller.transform).transform).transform);
            controllers.Add(controller);
        }
        // These two also start on no slot and stay put until something sets their index.
        SteamVR_TrackedObject deviceOne = Tracked("Device One", SteamVR_TrackedObject.EIndex.None);
        SteamVR_TrackedObject deviceTwo = Tracked("Device Two", SteamVR_TrackedObject.EIndex.None);

        screen = Make("Screen", null, typeof(Renderer)).GetComponent<Renderer>();
        GameObject cameraObject = Make("Monitor Camera", null, typeof(Camera), typeof(AspectRatioLock), typeof(ClearFlags), typeof(RenderScreenshot));
        monitorCamera = cameraObject.GetComponent<Camera>();
        // The screenshot script gets the Screen renderer as its target; show screen reads that
        // renderer's material texture back.
        cameraObject.GetComponent<RenderScreenshot>().target = screen;

        // Made before the manager, so the build is read before the launch metric is sent.
        versionHelper = Make("Version", null, typeof(VersionHelper)).GetComponent<VersionHelper>();
        // A child named VersionLabel, which show version finds by that name.
        Make("VersionLabel", versionHelper.transform, typeof(Text));
        versionHelper.versionUpdateButton = Make("Update Button", null, typeof(Button)).GetComponent<Button>();

        // One object carries the five manager scripts, and the frame loop calls them in this
        // component order.
        GameObject manager = Make("Manager", null, typeof(ProcessManager), typeof(ConfigAdjustControl), typeof(ModificationMonitor), typeof(ControllerDeviceMonitor), typeof(DeviceSelector));
        processManager = manager.GetComponent<ProcessManager>();
        configAdjustControl = manager.GetComponent<ConfigAdjustControl>();
        modificationMonitor = manager.GetComponent<ModificationMonitor>();
        deviceSelector = manager.GetComponent<DeviceSelector>();
        var deviceMonitor = manager.GetComponent<ControllerDeviceMonitor>();
        // The chained assignment hands the same ProcessManager to all five scripts that need it.
        configAdjustControl.processManager = modificationMonitor.processManager = versionHelper.processManager = deviceMonitor.processManager = deviceSelector.processManager = processManager;
        configAdjustControl.modificationMonitor = modificationMonitor;

        // ConfigDisplay has no script. Show config finds it by name and reports hidden while it is
        // inactive or gone, since GameObject.Find skips those.
        Make("InputField", Make("ConfigDisplay", null).transform, typeof(InputField));

        instructionPanel = Make("Instruction Panel", null, typeof(InstructionPanel), typeof(SnapToView));
        instructionPanel.GetComponent<SnapToView>().headGO = head;

        // Listing RectTransform makes the object's transform a RectTransform, which Size needs for
        // sizeDelta.
        webcamDisplay = Make("Webcam Display", null, typeof(RectTransform), typeof(RawImage), typeof(WebcamDisplay)).GetComponent<WebcamDisplay>();
        webcamDisplay.monitorCamera = monitorCamera;
        webcamDisplay.targetSize = CaptureSize;

        GameObject controllerSelect = Make("Controller Select", null, typeof(ControllerSelector));
        controllerSelector = controllerSelect.GetComponent<ControllerSelector>();
        controllerSelector.processManager = processManager;
        controllerSelector.errorText = Make("Selector Error", controllerSelect.transform, typeof(Text)).GetComponent<Text>();
        // Only the Text component is disabled, not its object; show selector reads this enabled
        // flag.
        controllerSelector.errorText.enabled = false;
        controllerSelector.leftController = Make("Left Dropdown", controllerSelect.transform, typeof(Dropdown)).GetComponent<Dropdown>();
        controllerSelector.rightController = Make("Right Dropdown", controllerSelect.transform, typeof(Dropdown)).GetComponent<Dropdown>();
        controllerSelector.trackedDeviceOne = deviceOne;
        controllerSelector.trackedDeviceTwo = deviceTwo;

        indexDisplay = Make("Index Display", null, typeof(TrackedObjectIndexDisplaySpinner));
        // The index display starts inactive; show labels lists whatever children it has.
        indexDisplay.SetActive(false);
        controllerSelector.trackedObjectIndexDisplay = indexDisplay;
        // The label is a template: inactive, on no slot, facing the head, with a Background child
        // whose script holds the label's TextMesh.
        GameObject label = Make("Index Label", null, typeof(SteamVR_TrackedObject), typeof(TextMesh), typeof(FacePlayer));
        label.GetComponent<SteamVR_TrackedObject>().index = SteamVR_TrackedObject.EIndex.None;
        label.GetComponent<FacePlayer>().target = head;
        label.GetComponent<FacePlayer>().trackedObject = label.GetComponent<SteamVR_TrackedObject>();
        Make("Background", label.transform, typeof(TextMeshBackground)).GetComponent<TextMeshBackground>().textMesh = label.GetComponent<TextMesh>();
        label.SetActive(false);
        indexDisplay.GetComponent<TrackedObjectIndexDisplaySpinner>().template = label;

        autoSelectToggle = Make("Auto Select Toggle", null, typeof(Toggle), typeof(AutoDeviceSelectToggle)).GetComponent<Toggle>();
        // Each change of isOn calls the manager's autoSelectToggle. The Toggle stub starts on and
        // ignores a set to the value it already holds, so 'auto on' while already on calls
        // nothing.
        autoSelectToggle.onValueChanged = processManager.autoSelectToggle;

        connectionWarning = Make("Connection Warning", null, typeof(Image));
        connectionWarning.SetActive(false);
        // The device monitor holds the warning's Image; show warning reports whether its object is
        // active.
        deviceMonitor.connectionWarningImage = connectionWarning.GetComponent<Image>();

        GameObject errorText = Make("Error Text", null, typeof(Text));
        // Starts inactive; show error reports none while it stays so.
        errorText.SetActive(false);

        // A RectTransform, so show screen can read the canvas size.
        canvas = Make("Canvas", null, typeof(RectTransform), typeof(RectReset));
        capturePreview = Make("Capture Preview", null, typeof(RectTransform), typeof(RawImage), typeof(ResizeWithParentCamera)).GetComponent<ResizeWithParentCamera>();
        capturePreview.monitorCamera = monitorCamera;
        capturePreview.targetSize = CaptureSize;
        captureCopy = Make("Capture Copy", null, typeof(Renderer), typeof(CopyTexture)).GetComponent<Renderer>();
        // CopyTexture reads the preview's RawImage; show capture tells whether the copy's texture
        // is the preview's own webcam texture.
        captureCopy.GetComponent<CopyTexture>().source = capturePreview.GetComponent<RawImage>();
        webcamPreview = Make("Webcam Preview", null, typeof(Renderer), typeof(WebcamPreview)).GetComponent<WebcamPreview>();

        // The manager's references are all set within the constructor, so they are in place before
        // the first frame runs any Awake or Start.
        processManager.instructionPanel = instructionPanel.GetComponent<InstructionPanel>();
        processManager.webcamDisplay = webcamDisplay;
        processManager.controllerSelect = controllerSelect;
        processManager.monitorCamera = monitorCamera;
        processManager.hmdViewBox = viewBox;
        processManager.configAdjustControl = configAdjustControl;
        processManager.trackedDeviceOne = deviceOne;
        processManager.trackedDeviceTwo = deviceTwo;
        processManager.leftController = controllers[0];
        processManager.rightController = controllers[1];
        processManager.errorText = errorText.GetComponent<Text>();
        processManager.errorTextHMD = Make("Error Text HMD", null, typeof(TextMesh)).GetComponent<TextMesh>();
    }

    /// <summary>Runs one command line; a line that can't be read is reported and skipped.</summary>
    public void Run(string line) {
        // Everything after # is dropped; for example, 'pose 1 0 1 2 # hand' becomes 'pose 1 0 1
        // 2'.
        int comment = line.IndexOf('#');
        string text = (comment < 0 ? line : line.Substring(0, comment)).Trim();
        // Null separators split on any whitespace, and empty entries are removed, so runs of
        // spaces count as one.
        string[] w = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return;
        try {
            // rest is the text after the command word with inner spaces kept; for 'webcam HD Cam'
            // it is 'HD Cam'.
            Execute(w, text.Substring(w[0].Length).Trim());
        } catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is KeyNotFoundException) {
            output.WriteLine("cannot read '" + text + "': " + e.Message);
        } catch (Exception e) {
            // A script that throws on a click is logged, as the engine does.
            Debug.Log(e);
        }
    }

    /// <summary>
    /// Invariant culture, so '0.5' parses the same under every locale.
    /// </summary>
    static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    /// <summary>
    /// A slot outside 0 to 15 throws IndexOutOfRangeException from the device table, which Run
    /// reports.
    /// </summary>
    static SteamVR_Controller.Device Device(string slot) { return SteamVR_Controller.Input(int.Parse(slot)); }

    void Execute(string[] w, string rest) {
        switch (w[0]) {
            // The whole rest of the line becomes the metrics address; any '#' in it would already
            // have been cut off by Run.
            case "server": VersionHelper.metricsURL = rest; break;
            case "screen": Screen.width = int.Parse(w[1]); Screen.height = int.Parse(w[2]); break;
            // Appends a name, which may contain spaces; the WebCamTexture stub plays only names
            // listed here.
            case "webcam": WebCamTexture.devices = WebCamTexture.devices.Append(new WebCamDevice { name = rest }).ToArray(); break;
            // Form: device slot model serial, optionally followed by left or right to point that
            // controller at the slot.
            case "device":
                SteamVR_Controller.Device device = Device(w[1]);
                device.model = w[2];
                device.serial = w[3];
                device.connected = true;
                if (w.Length > 4) {
                    SteamVR_TrackedObject hand = w[4] == "left" ? processManager.leftController
                        : w[4] == "right" ? processManager.rightController : throw new ArgumentException("left or right, not " + w[4]);
                    // Every slot from 0 to 15 is a defined EIndex, so the index always takes.
                    hand.SetDeviceIndex(int.Parse(w[1]));
                }
                break;
            // Pose and buttons stay as they were; ApplyPose simply stops moving objects on this
            // slot.
            case "unplug": Device(w[1]).connected = false; break;
            // Position x y z, optionally Euler angles in degrees. Tracked objects take it at the
            // start of the next frame. Without angles the last rotation is kept.
            case "pose":
                Device(w[1]).transform.pos = new Vector3(F(w[2]), F(w[3]), F(w[4]));
                if (w.Length > 5) Device(w[1]).transform.rot = Quaternion.Euler(new Vector3(F(w[5]), F(w[6]), F(w[7])));
                break;
            case "hold":
            case "release":
                // With a button word it is a controller button on that slot, as in 'hold 1
                // trigger'; with one word it is a key name, as in 'hold Space'. A button's press
                // edge is seen by the next frame and cleared at its end.
                if (w.Length > 2) Device(w[1]).SetButton(Buttons[w[2]], w[0] == "hold");
                else Input.SetKey(Enum.Parse<KeyCode>(w[1]), w[0] == "hold");
                break;
            case "touch": Device(w[1]).touchpad = new Vector2(F(w[2]), F(w[3])); break;
            // List.Add does not check for duplicates, so locking twice needs two unlocks, since
            // Remove takes out one occurrence.
            case "lock": modificationMonitor.lockedAttributes.Add(Enum.Parse<ConfigAttribute>(w[1])); break;
            case "unlock": modificationMonitor.lockedAttributes.Remove(Enum.Parse<ConfigAttribute>(w[1])); break;
            // Calls the manager's webcam choice directly, with the whole rest of the line as the
            // name.
            case "choose": processManager.webcamSelected(rest); break;
            case "next": deviceSelector.next(); break;
            // Anything but on or off throws ArgumentException.
            case "auto": autoSelectToggle.isOn = w[1] == "on" ? true : w[1] == "off" ? false : throw new ArgumentException("on or off, not " + w[1]); break;
            case "pick":
                // Sets both dropdown indexes and then calls done as the button would. There is no
                // range check here, since the Dropdown stub's value is a plain field.
                controllerSelector.leftController.value = int.Parse(w[1]);
                controllerSelector.rightController.value = int.Parse(w[2]);
                controllerSelector.done();
                break;
            case "copy": processManager.copyConfigToClipboard(); break;
            case "update": versionHelper.openUpdatePage(); break;
            // frames n [dt] runs n frames of dt seconds, 0.02 by default, so 'frames 50' advances
            // Time.time by about 1 second. An n of zero or less runs none.
            case "frames":
                float dt = w.Length > 2 ? F(w[2]) : 0.02f;
                for (int i = int.Parse(w[1]); i > 0; i--) Engine.Frame(dt);
                break;
            case "show":
                // Each name after show gives its own output line: the name, then its value.
                foreach (string what in w.Skip(1)) output.WriteLine(what + " " + Show(what));
                break;
            default: throw new ArgumentException("no such command");
        }
    }

    /// <summary>
    /// Three decimals in invariant culture, so output is the same on every machine.
    /// </summary>
    static string V(Vector3 v) { return string.Format(CultureInfo.InvariantCulture, "({0:F3}, {1:F3}, {2:F3})", v.x, v.y, v.z); }

    static string N(float f) { return f.ToString("F3", CultureInfo.InvariantCulture); }

    /// <summary>
    /// Callers pass components on objects made with a RectTransform.
    /// </summary>
    static string Size(Component c) {
        Vector2 size = c.GetComponent<RectTransform>().sizeDelta;
        return N(size.x) + "x" + N(size.y);
    }

    /// <summary>
    /// Uses activeInHierarchy, so a hidden parent makes the object count as hidden.
    /// </summary>
    static string Shown(GameObject go) { return go.activeInHierarchy ? "shown" : "hidden"; }

    /// <summary>
    /// Object's overloaded == makes a destroyed component print none as well.
    /// </summary>
    static string Name(Component c) { return c == null ? "none" : c.name; }

    /// <summary>
    /// Names the device only while the texture is playing.
    /// </summary>
    static string Playing(WebCamTexture t) { return t != null && t.isPlaying ? t.deviceName : "none"; }

    string Show(string what) {
        Transform cam = monitorCamera.transform;
        switch (what) {
            case "state": return processManager.currentState.ToString();
            // Line breaks are joined with ' | ' so the message stays on one output line.
            case "error": return processManager.errorText.gameObject.activeSelf ? processManager.errorText.text.Replace("\n", " | ") : "none";
            case "instructions": return Shown(instructionPanel) + " " + V(instructionPanel.transform.position);
            case "webcam":
                return Playing(webcamDisplay.webcamTexture) + " " + Size(webcamDisplay);
            case "selector":
                return Shown(controllerSelector.gameObject) + " options [" + string.Join("; ", controllerSelector.leftController.options.Select(o => o.text))
                    + "] error " + (controllerSelector.errorText.enabled ? "shown" : "hidden");
            case "controllers":
                // Indexes print as EIndex names such as None, Hmd or Device1.
                return "left " + processManager.leftController.index + " right " + processManager.rightController.index
                    + " hand " + Name(processManager.HandController) + " camera " + Name(processManager.CameraController);
            case "camera":
                // position is in world space; local and euler are relative to the parent, whose
                // name ends the line.
                return "position " + V(cam.position) + " local " + V(cam.localPosition) + " euler " + V(cam.localEulerAngles)
                    + " fov " + N(monitorCamera.fieldOfView) + " rect (" + N(monitorCamera.rect.x) + ", " + N(monitorCamera.rect.y) + ", "
                    + N(monitorCamera.rect.width) + ", " + N(monitorCamera.rect.height) + ") clear " + monitorCamera.clearFlags + " parent " + Name(cam.parent);
            case "points": return string.Join(" ", processManager.viewPoints.Select(V));
            case "config":
                GameObject config = GameObject.Find("ConfigDisplay");
                return config == null ? "hidden" : config.transform.Find("InputField").GetComponent<InputField>().text.Replace("\n", " ").Trim();
            case "clipboard": return GUIUtility.systemCopyBuffer.Replace("\n", " ").Trim();
            case "warning": return Shown(connectionWarning);
            case "viewbox":
                // Reads the body child's own material, which is created on first access if nothing
                // set one.
                return Shown(viewBox) + " " + V(viewBox.transform.position) + " alpha " + N(viewBox.transform.Find("body").GetComponent<Renderer>().material.color.a);
            case "labels":
                // Each label under the index display, as its quoted text and its Background's x
                // scale.
                return string.Join(", ", Enumerable.Range(0, indexDisplay.transform.childCount).Select(indexDisplay.transform.GetChild).Select(l => "'" + l.GetComponent<TextMesh>().text + "' " + N(l.Find("Background").localScale.x)));
            case "version":
                return versionHelper.transform.Find("VersionLabel").GetComponent<Text>().text + ", update " + Shown(versionHelper.versionUpdateButton.gameObject);
            // Reset sets openedURL to null, so none means nothing has been opened since.
            case "url": return Application.openedURL ?? "none";
            case "haptics":
                // Lists only connected slots, as slot:pulse count, for example '1:3 2:0'.
                return string.Join(" ", Enumerable.Range(0, SteamVR_Controller.SlotCount).Where(i => SteamVR.connected[i]).Select(i => i + ":" + SteamVR_Controller.Input(i).hapticPulses));
            case "capture":
                Texture copied = captureCopy.material.mainTexture;
                return "preview " + Playing(capturePreview.webcamTexture) + " " + Size(capturePreview)
                    + ", copy " + (copied == null ? "none" : copied == capturePreview.webcamTexture ? "the preview's texture" : "another texture")
                    + ", webcam preview " + webcamPreview.webCamTexture.deviceName + (webcamPreview.webCamTexture.isPlaying ? " playing" : " stopped");
            case "screen":
                Texture shot = screen.material.mainTexture;
                // The captured texture's size next to the canvas's sizeDelta.
                return "texture " + (shot == null ? "none" : shot.width + "x" + shot.height) + ", canvas " + Size(canvas.transform);
            default: throw new ArgumentException("nothing to show named " + what);
        }
    }
}
