/*
 * Walks the user through a step-by-step calibration that mounts a virtual monitor camera on one
 * tracked VR controller, using the other as a pointer. Update sends each frame to the wait method
 * for currentState, which polls controller buttons and calls stateComplete once its condition
 * holds, moving from GET_WEBCAM through WAIT_FOR_CONTROLLERS, IDENTIFY_CONTROLLERS,
 * MARK_CAMERA_POINT, MARK_VIEW_POINTS and ADJUST_CONFIG to SAVE_CONFIG. Identifying the
 * controllers sets _hand, _camera and attachPoint, which every later step reads, so that step must
 * come first. The marked points aim the camera, and its final pose, field of view and clip planes
 * are shown as text that can be copied.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
public class ProcessManager : Singleton<ProcessManager> {
    /// <summary>
    /// Base size of each view point sphere; addPointMarker multiplies it by sizeScale, so the
    /// default of 1 gives 0.02 on each axis.
    /// </summary>
    private static readonly Vector3 MARKER_SCALE = new Vector3(0.02f, 0.02f, 0.02f);

    /// <summary>
    /// Step that Update dispatches on; within this class only stateComplete moves it forward.
    /// </summary>
    public ConfigState currentState;
    public InstructionPanel instructionPanel;
    public WebcamDisplay webcamDisplay;
    public string webcamName;

    public GameObject controllerSelect;
    public Camera monitorCamera;
    public GameObject hmdViewBox;
    public ConfigAdjustControl configAdjustControl;
    public SteamVR_TrackedObject trackedDeviceOne;
    public SteamVR_TrackedObject trackedDeviceTwo;
    public SteamVR_TrackedObject leftController;
    public SteamVR_TrackedObject rightController;

    /// <summary>
    /// Unique strings for the two chosen controllers, saved once both have indices so
    /// tryDeviceIndexFromMetadata can map them back to device indices later.
    /// </summary>
    public string trackedDeviceOneMetadata;
    public string trackedDeviceTwoMetadata;

    /// <summary>
    /// _hand is the controller the user holds and _camera the one carrying monitorCamera; both stay
    /// null until a trigger press in IDENTIFY_CONTROLLERS.
    /// </summary>
    public SteamVR_TrackedObject _hand;
    public SteamVR_TrackedObject _camera;
    public Transform attachPoint;

    private GameObject viewPointObjects;
    private GameObject configDisplayContainer;
    private InputField configDisplay;
    public Text errorText;
    public TextMesh errorTextHMD;

    private Vector3 lastLookPosition;
    /// <summary>
    /// When true, waitForTwoControllers waits for the left and right objects to get indices by
    /// themselves; when false it shows controllerSelect and copies the user's two picks.
    /// </summary>
    private bool autoControllerSelect = true;

    public List<Vector3> viewPoints = new List<Vector3>();

    /// <summary>
    /// Fills controller from the named scene object's SteamVR_TrackedObject, leaving it unchanged
    /// if it is already set or no object has that name.
    /// </summary>
    private void setIfExists(string objectName, ref SteamVR_TrackedObject controller) {
        if (controller != null) {
            return;
        }
        GameObject go = GameObject.Find(objectName);
        if (go == null) {
            return;
        }
        controller = go.GetComponent<SteamVR_TrackedObject>();
    }

    private enum Hand {
        LEFT,
        RIGHT
    }

    public SteamVR_TrackedObject HandController {
        get {
            return _hand;
        }
    }

    public SteamVR_TrackedObject CameraController {
        get {
            return _camera;
        }
    }

    /// <summary>
    /// GameObject.Find does not return inactive objects, so ConfigDisplay must be active in the
    /// scene at this point; it is hidden only after its InputField is cached.
    /// </summary>
    private void Start() {
        Metrics.post(Metric.LAUNCH, string.Empty);

        instructionPanel.disablePanel();

        configAdjustControl.enabled = false;
        controllerSelect.SetActive(false);

        configDisplayContainer = GameObject.Find("ConfigDisplay");
        configDisplay = configDisplayContainer.transform.Find("InputField").GetComponent<InputField>();
        configDisplayContainer.SetActive(false);

        // Empty parent that collects the view point marker spheres.
        viewPointObjects = new GameObject("viewPointObjects");
    }

    /// <summary>
    /// SAVE_CONFIG has no case, so once it is reached this class stops polling input.
    /// </summary>
    private void Update() {
        switch (currentState) {
            case ConfigState.GET_WEBCAM:
                waitForWebcam();
                break;
            case ConfigState.WAIT_FOR_CONTROLLERS:
                waitForTwoControllers();
                break;
            case ConfigState.IDENTIFY_CONTROLLERS:
                waitForCameraButtonClick();
                break;
            case ConfigState.MARK_CAMERA_POINT:
                waitForCameraPoint();
                break;
            case ConfigState.MARK_VIEW_POINTS:
                waitForViewPoints();
                break;
            case ConfigState.ADJUST_CONFIG:
                waitForAdjustment();
                break;
        }
    }

    /// <summary>
    /// Checks nothing, so GET_WEBCAM moves on only through a call to stateComplete.
    /// </summary>
    private void waitForWebcam() {
    }

    private void waitForTwoControllers() {
        bool done = false;
        if (autoControllerSelect) {
            if (controllerSelect.activeSelf) {
                controllerSelect.SetActive(false);
            }

            // if device indecies are set to something, go forward.
            if (leftController.index != SteamVR_TrackedObject.EIndex.None && rightController.index != SteamVR_TrackedObject.EIndex.None) {
                done = true;
            }
        } else {// manual select
            if (!controllerSelect.activeSelf) {
                controllerSelect.SetActive(true);
            }

            // Both picks must be set before anything is copied, so choosing one device alone keeps
            // the picker open.
            if (trackedDeviceOne.index != SteamVR_TrackedObject.EIndex.None
                && trackedDeviceTwo.index != SteamVR_TrackedObject.EIndex.None) /* if something is chosen */ {

                leftController.index = trackedDeviceOne.index;
                leftController.gameObject.SetActive(true);

                rightController.index = trackedDeviceTwo.index;
                rightController.gameObject.SetActive(true);

                controllerSelect.SetActive(false);

                done = true;
            }
        }

        // Metadata is saved before advancing, so it records the final indices of leftController
        // and rightController whichever path set them.
        if (done) {
            saveDeviceMetadata();
            stateComplete();

        }
    }

    private void saveDeviceMetadata() {
        trackedDeviceOneMetadata = DeviceUtil.getUniqueString(leftController.index);
        trackedDeviceTwoMetadata = DeviceUtil.getUniqueString(rightController.index);
    }

    /// <summary>
    /// The left trigger is checked first, so if both go down in the same frame the left controller
    /// becomes the held hand.
    /// </summary>
    private void waitForCameraButtonClick() {
        bool done = false;

        if (SteamVR_Controller.Input((int)leftController.index).GetPressDown(SteamVR_Controller.ButtonMask.Trigger)) {
            setHeldAndCameraValues(Hand.LEFT);
            done = true;
        } else if (SteamVR_Controller.Input((int)rightController.index).GetPressDown(SteamVR_Controller.ButtonMask.Trigger)) {
            setHeldAndCameraValues(Hand.RIGHT);
            done = true;
        }

        if (done) {
            pulseHandHappy();
            stateComplete();
        }
    }

    /// <summary>
    /// The pressed controller becomes _hand and the other _camera; monitorCamera is parented to
    /// _camera so it follows that controller, and its local offset is set in the next step.
    /// </summary>
    private void setHeldAndCameraValues(Hand heldController) {
        switch (heldController) {
            case Hand.LEFT:
                _hand = leftController;
                _camera = rightController;
                break;
            case Hand.RIGHT:
                _hand = rightController;
                _camera = leftController;
                break;
            default:
                throw new System.Exception("somthin's broke");
        }

        attachPoint = _hand.transform.Find("Model/base/attach");

        monitorCamera.transform.parent = _camera.transform;
    }

    /// <summary>
    /// On a grip press, places the camera where the hand's attach point is, expressed in the camera
    /// controller's axes.
    /// </summary>
    private void waitForCameraPoint() {
        if (SteamVR_Controller.Input((int)_hand.index).GetPressDown(SteamVR_Controller.ButtonMask.Grip)) {
            monitorCamera.transform.localPosition = getRelativePosition(monitorCamera.transform.parent, attachPoint.position);
            pulseHandHappy();
            stateComplete();
        }
    }

    /// <summary>
    /// Projects the offset onto the origin's normalized right, up and forward axes, giving local
    /// coordinates in world units that ignore the origin's scale. Example: origin at (1,0,0) turned
    /// 90° about Y has right (0,0,-1), up (0,1,0), forward (1,0,0); position (1,2,3) gives diff
    /// (0,2,3) and result (-3,2,0).
    /// </summary>
    public static Vector3 getRelativePosition(Transform origin, Vector3 position) {
        Vector3 diff = position - origin.position;

        Vector3 outputCoord = Vector3.zero;
        outputCoord.x = Vector3.Dot(diff, origin.right.normalized);
        outputCoord.y = Vector3.Dot(diff, origin.up.normalized);
        outputCoord.z = Vector3.Dot(diff, origin.forward.normalized);

        return outputCoord;
    }

    /// <summary>
    /// Grip adds a marker at the attach point and re-aims the camera; trigger finishes the step,
    /// but only once at least two points exist.
    /// </summary>
    private void waitForViewPoints() {
        if (SteamVR_Controller.Input(getIndex(_hand)).GetPressDown(SteamVR_Controller.ButtonMask.Grip)) {
            // A point nearer than 1 world unit to the camera is rejected with an error and is not
            // recorded.
            if (Vector3.Distance(monitorCamera.transform.position, attachPoint.position) < 1.0f) {
                showError("Points need to be farther away from the camera!", 3f);
                pulseHandMad();
                return;
            }

            addPointMarker(attachPoint.position, 1f);
            lookAtCenter();
            pulseHandHappy();
        } else if (SteamVR_Controller.Input(getIndex(_hand)).GetPressDown(SteamVR_Controller.ButtonMask.Trigger)) {
            if (viewPoints.Count < 2) {
                showError("You need more points! At least 2. The more the better!", 3f);
                pulseHandMad();
                return;
            }
            pulseHandHappy();
            stateComplete();
        }
    }
    /// <summary>
    /// Creates a red sphere by default under viewPointObjects and adds the same position to
    /// viewPoints, which lookAtCenter reads.
    /// </summary>
    private void addPointMarker(Vector3 vector, float sizeScale = 1, float R = 1f, float G = 0, float B = 0) {
        GameObject point = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        point.layer = 9;
        point.transform.parent = viewPointObjects.transform;

        Renderer rend = point.GetComponent<Renderer>();
        rend.material.color = new Color(R, G, B);

        point.transform.position = vector;
        point.transform.localScale = MARKER_SCALE * sizeScale;
        viewPoints.Add(vector);
    }

    /// <summary>
    /// Aims the camera at the centre of the box bounding all view points. Example: (0,0,2) and
    /// (2,1,4) give min (0,0,2), max (2,1,4) and centre (1,0.5,3). It needs at least one point and
    /// runs only right after one is added.
    /// </summary>
    private void lookAtCenter() {
        Vector3 min = viewPoints[0];
        Vector3 max = viewPoints[0];

        foreach (Vector3 vec in viewPoints) {
            min = Vector3.Min(min, vec);
            max = Vector3.Max(max, vec);
        }


        lastLookPosition = Vector3.Lerp(min, max, 0.5f);
        monitorCamera.transform.LookAt(lastLookPosition);
    }

    /// <summary>
    /// One 0.1 s pulse at half strength.
    /// </summary>
    private void pulseHandHappy() {
        StartCoroutine(LongVibration(0.1f, 0.5f));
    }

    /// <summary>
    /// Two 0.1 s pulses at full strength, 0.02 s apart.
    /// </summary>
    private void pulseHandMad() {
        StartCoroutine(LongVibration(2, 0.1f, 0.02f, 1.0f));
    }

    /// <summary>
    /// The gap comes only between pulses, and each pulse is awaited as a nested coroutine; a count
    /// of 2 gives pulse, gap, pulse.
    /// </summary>
    private IEnumerator LongVibration(int vibrationCount, float vibrationLength, float gapLength, float strength) {
        strength = Mathf.Clamp01(strength);

        for (int i = 0; i < vibrationCount; ++i) {
            if (i != 0) {
                yield return new WaitForSeconds(gapLength);
            }

            yield return StartCoroutine(LongVibration(vibrationLength, strength));
        }
    }

    /// <summary>
    /// Sends a pulse to _hand every frame until the summed frame times reach length; strength maps
    /// onto 0 to 3999, so 0.5 gives 1999.5, cast to 1999.
    /// </summary>
    private IEnumerator LongVibration(float length, float strength) {
        for (float i = 0; i < length; i += Time.deltaTime) {
            SteamVR_Controller.Input(getIndex(_hand)).TriggerHapticPulse((ushort)Mathf.Lerp(0, 3999, strength), Valve.VR.EVRButtonId.k_EButton_Axis0);
            yield return null;
        }
    }

    /// <summary>
    /// Rewrites the text every frame from the live camera, so adjustments show at once and anything
    /// typed into the field is replaced on the next frame.
    /// </summary>
    private void waitForAdjustment() {
        configDisplayContainer.SetActive(true);
        configDisplay.text = createConfigString();
    }

    private void addLine(GameObject go, Color color) {
        LineRenderer lr = go.GetComponent<LineRenderer>();
        if (lr == null) {
            lr = go.AddComponent<LineRenderer>();
            lr.SetVertexCount(2);
        }
        lr.SetPosition(0, this.transform.position);
        lr.SetPosition(1, this.transform.forward * 20.0f + this.transform.position);
        lr.SetColors(color, color);
        lr.SetWidth(0.01f, 0.01f);
        lr.materials[0] = (Material)Resources.Load("Sprits-Default");
        lr.useWorldSpace = false;
    }

    /// <summary>
    /// One key=value line per setting; position and rotation are local to the camera controller,
    /// and the numbers use the current culture's format.
    /// </summary>
    private string createConfigString() {
        var builder = new StringBuilder();

        builder.AppendLine("x=" + monitorCamera.transform.localPosition.x);
        builder.AppendLine("y=" + monitorCamera.transform.localPosition.y);
        builder.AppendLine("z=" + monitorCamera.transform.localPosition.z);

        builder.AppendLine("rx=" + monitorCamera.transform.localEulerAngles.x);
        builder.AppendLine("ry=" + monitorCamera.transform.localEulerAngles.y);
        builder.AppendLine("rz=" + monitorCamera.transform.localEulerAngles.z);

        builder.AppendLine("fov=" + monitorCamera.fieldOfView);
        builder.AppendLine("near=" + monitorCamera.nearClipPlane);
        builder.AppendLine("far=" + monitorCamera.farClipPlane);

        return builder.ToString();
    }

    /// <summary>
    /// Ignores the call if the state has already moved on, so a late or repeated callback cannot
    /// skip a step.
    /// </summary>
    public void stateComplete(ConfigState presumedState) {
        if (currentState != presumedState) {
            return;
        }
        stateComplete();
    }

    /// <summary>
    /// Moves exactly one step; SAVE_CONFIG has no case, so further calls do nothing.
    /// </summary>
    private void stateComplete() {
        switch (currentState) {
            case ConfigState.GET_WEBCAM:
                // Starts the webcam named by whatever webcamSelected last stored.
                webcamDisplay.startWebcam(webcamName);
                instructionPanel.enablePanel();
                currentState = ConfigState.WAIT_FOR_CONTROLLERS;
                break;
            case ConfigState.WAIT_FOR_CONTROLLERS:
                currentState = ConfigState.IDENTIFY_CONTROLLERS;
                break;
            case ConfigState.IDENTIFY_CONTROLLERS:
                currentState = ConfigState.MARK_CAMERA_POINT;
                break;
            case ConfigState.MARK_CAMERA_POINT:
                currentState = ConfigState.MARK_VIEW_POINTS;
                break;
            case ConfigState.MARK_VIEW_POINTS:
                configAdjustControl.enabled = true;

                hmdViewBox.SetActive(true);
                // Unparenting leaves the view box fixed in the world while the camera is adjusted.
                hmdViewBox.transform.parent = null;
                currentState = ConfigState.ADJUST_CONFIG;
                break;
            case ConfigState.ADJUST_CONFIG:
                currentState = ConfigState.SAVE_CONFIG;
                break;
        }
    }


    public void copyConfigToClipboard() {
        GUIUtility.systemCopyBuffer = configDisplay.text;
    }

    /// <summary>
    /// Each call starts its own timer, so an earlier message's timer can hide a later message
    /// before its delay ends.
    /// </summary>
    public void showError(string message, float delay) {
        StartCoroutine(showErrorCoroutine(message, delay));
    }

    private IEnumerator showErrorCoroutine(string message, float delay) {
        errorText.text = message;

        errorText.gameObject.SetActive(true);
        yield return new WaitForSeconds(delay);
        errorText.gameObject.SetActive(false);
    }

    /// <summary>
    /// Gives -1 when no controller is assigned yet.
    /// </summary>
    private int getIndex(SteamVR_TrackedObject obj) {
        return (obj == null) ? -1 : (int)obj.index;
    }

    public void webcamSelected(string selectedWebcamName) {
        webcamName = selectedWebcamName;
    }

    /// <summary>
    /// Saves the preference and applies it on the next WAIT_FOR_CONTROLLERS frame.
    /// </summary>
    public void autoSelectToggle(bool selected) {
        Settings.setAutoSelectDevicePref(selected);
        autoControllerSelect = selected;
    }

    public void resetDeviceIndexFromMetadata() {
        StartCoroutine(tryDeviceIndexFromMetadata());
    }

    /// <summary>
    /// Re-resolves both indices from the saved strings. If either is still missing, it waits 1 s,
    /// starts another attempt and shows the missing strings, so retries repeat about every second
    /// until both are found.
    /// </summary>
    private IEnumerator tryDeviceIndexFromMetadata() {
        leftController.SetDeviceIndex(DeviceUtil.getDeviceIdFromUniqueString(trackedDeviceOneMetadata));
        rightController.SetDeviceIndex(DeviceUtil.getDeviceIdFromUniqueString(trackedDeviceTwoMetadata));

        // Stays null when the device is found, which adds nothing when the strings are joined in
        // the message.
        string missingDeviceOne = null;
        if (leftController.index == SteamVR_TrackedObject.EIndex.None) {
            missingDeviceOne = trackedDeviceOneMetadata + "\n";
        }

        string missingDeviceTwo = null;
        if (rightController.index == SteamVR_TrackedObject.EIndex.None) {
            missingDeviceTwo = trackedDeviceTwoMetadata + "\n";
        }

        if (leftController.index == SteamVR_TrackedObject.EIndex.None || rightController.index == SteamVR_TrackedObject.EIndex.None) {
            yield return new WaitForSeconds(1);
            resetDeviceIndexFromMetadata();
            showError("A Device has gone missing! Please reconnect it to continue!\n" + missingDeviceOne + missingDeviceTwo, 1f);
        }
    }
}
