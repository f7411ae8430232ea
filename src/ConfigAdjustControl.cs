/*
 * Lets the user adjust a monitor camera's position, rotation and field of view, using either a
 * tracked hand controller or the keyboard. Each frame Update runs the rotation, field-of-view,
 * position and keyboard handlers in turn. Each handler reports whether it changed the camera. Undo
 * and redo on the touchpad are checked only when none did. Every edit first pushes a CameraState
 * snapshot onto cameraStateStack, and a new edit empties the redo stack. When a controller gesture
 * jumps further in one frame than its threshold, the gesture stops, the camera is restored from
 * the last snapshot, and an error is shown with an angry vibration.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Valve.VR;

public class ConfigAdjustControl : MonoBehaviour {
    public ProcessManager processManager;
    public ModificationMonitor modificationMonitor;
    /// <summary>
    /// Largest per-axis hand movement, in world units, accepted between two frames while dragging
    /// the position; anything larger is treated as a tracking glitch.
    /// </summary>
    private readonly float MAX_POSITION_DELTA = 0.015f;

    // Rotation
    private Vector3 rotationStartingControllerEuler;
    private Vector3 rotationStartingCameraEuler;
    private bool isRotating;

    // Field of View
    private Vector3 fovStartingVector;
    private Quaternion fovStartingQuaternion;
    private float startingFOV;
    private bool isSlidingFOV;


    // Position
    private Vector3 positionLastVector;
    private bool isMovingPosition;


    /// <summary>
    /// Undo history of camera snapshots; cameraStateUndoStack holds states that were undone and can
    /// be redone.
    /// </summary>
    Stack<CameraState> cameraStateStack = new Stack<CameraState>();
    Stack<CameraState> cameraStateUndoStack = new Stack<CameraState>();


    // List of controllable attributes on the keyboard
    List<ConfigAttributeKeyControl> configAttributeKeyList;
    /// <summary>
    /// Each entry binds a positive and a negative key to one attribute: 0.01 per second for X/Y/Z
    /// and 1 per second for rotations and FOV, before the Shift/Alt scaling.
    /// </summary>
    void Start ()
    {
        configAttributeKeyList = new List<ConfigAttributeKeyControl> ();
        configAttributeKeyList.Add(new ConfigAttributeKeyControl(this, ConfigAttribute.X, KeyCode.R, KeyCode.F, 0.01f));
        configAttributeKeyList.Add(new ConfigAttributeKeyControl(this, ConfigAttribute.Y, KeyCode.T, KeyCode.G, 0.01f));
        configAttributeKeyList.Add(new ConfigAttributeKeyControl(this, ConfigAttribute.Z, KeyCode.Y, KeyCode.H, 0.01f));
        configAttributeKeyList.Add(new ConfigAttributeKeyControl(this, ConfigAttribute.RX, KeyCode.U, KeyCode.J, 1f));
        configAttributeKeyList.Add(new ConfigAttributeKeyControl(this, ConfigAttribute.RY, KeyCode.I, KeyCode.K, 1f));
        configAttributeKeyList.Add(new ConfigAttributeKeyControl(this, ConfigAttribute.RZ, KeyCode.O, KeyCode.L, 1f));
        configAttributeKeyList.Add(new ConfigAttributeKeyControl(this, ConfigAttribute.FOV, KeyCode.Equals, KeyCode.Minus, 1f));
    }

    // Update is called once per frame
    void Update () {
        if (processManager.HandController == null)
        {
            return;
        }
        SteamVR_Controller.Device device = getDevice();
        bool changed = false;
        // Each handler is called before the || so that every handler runs every frame; writing
        // changed first would short-circuit the rest once one reports a change.
        changed = handleRotation(device) || changed;
        changed = handleFieldOfView(device) || changed;
        changed = handlePosition(device) || changed;
        changed = keyCheck() || changed;

        if (!changed)
        {
            handleUndoRedo(device);
        }
    }

    void handleUndoRedo(SteamVR_Controller.Device device)
    {
        if (device.GetPressDown(SteamVR_Controller.ButtonMask.Touchpad))
        {
            var touchpadCoords = GetTouchpadAxis(device);
            // Presses in the top or bottom quarter of the touchpad are ignored; only the far left
            // edge (undo) or far right edge (redo) acts, and a centre press only logs.
            if (touchpadCoords.y > .75 || touchpadCoords.y < -.75)
            {
                return;
            }
            if (touchpadCoords.x < -.75)
            {
                undoCameraChange();
            }
            else if (touchpadCoords.x > .75)
            {
                redoCameraChange();
            }

            Debug.logger.Log("TouchpadPress: " + touchpadCoords);
        }
    }

    bool handlePosition(SteamVR_Controller.Device device)
    {
        // Grip press starts a drag and snapshots the camera first, so a glitch revert or an undo
        // returns to the pre-drag state.
        if (device.GetPressDown(SteamVR_Controller.ButtonMask.Grip))
        {
            if (modificationMonitor.anyLocked(ConfigAttribute.X, ConfigAttribute.Y, ConfigAttribute.Z))
            {
                lockError(ConfigAttribute.X, ConfigAttribute.Y, ConfigAttribute.Z);
                return false;
            }
            saveCameraPosition();
            isMovingPosition = true;
            positionLastVector = processManager.HandController.transform.position;
        } else if (device.GetPressUp(SteamVR_Controller.ButtonMask.Grip))
        {
            isMovingPosition = false;
        }


        if (isMovingPosition)
        {
            // The camera is moved by last-minus-current, so it moves opposite to the hand by the
            // same amount each frame.
            Vector3 deltaVector = positionLastVector - processManager.HandController.transform.position;
            // The size of each component is checked, so a jump in either direction is caught.
            if (Mathf.Abs(deltaVector.x) > MAX_POSITION_DELTA ||
                Mathf.Abs(deltaVector.y) > MAX_POSITION_DELTA || 
                Mathf.Abs(deltaVector.z) > MAX_POSITION_DELTA)
            {
                isMovingPosition = false;
                revertToLastPosition();
                processManager.showError("Possible tracking issue detected! Change reverted.", 3f);
                ControllerUtils.pulseHandMad();
                return false;
            }
            processManager.monitorCamera.transform.position += deltaVector;

            positionLastVector = processManager.HandController.transform.position;
        }
        // Reports true for every frame the grip drag is active, which suppresses undo/redo while
        // dragging.
        return isMovingPosition;
    }

    bool handleFieldOfView(SteamVR_Controller.Device device)
    {
        if (device.GetPressDown(SteamVR_Controller.ButtonMask.ApplicationMenu))
        {
            if (modificationMonitor.anyLocked(ConfigAttribute.FOV))
            {
                lockError(ConfigAttribute.FOV);
                return false;
            }
            saveCameraPosition();
            // The controller's pose at the press becomes the reference frame that later distances
            // are measured in.
            fovStartingVector = device.transform.pos;
            fovStartingQuaternion = device.transform.rot;
            startingFOV = processManager.monitorCamera.fieldOfView;
            lastFOVDistance = 0;
            isSlidingFOV = true;
        }
        else if (device.GetPressUp(SteamVR_Controller.ButtonMask.ApplicationMenu))
        {
            isSlidingFOV = false;
        }

        if (isSlidingFOV)
        {
            float distance = getRelativeDistance(fovStartingVector, fovStartingQuaternion, device.transform.pos);
            // Absolute difference from the previous frame's distance, so only a sudden jump
            // counts as a tracking issue.
            float deltaChange = distance > lastFOVDistance ? distance - lastFOVDistance : lastFOVDistance - distance;
            // Jumps in measured distance of more than 0.2 in one frame cancel the slide.
            if (deltaChange > 0.2f)
            {
                isSlidingFOV = false;
                revertToLastPosition();
                processManager.showError("Possible tracking issue detected! Change reverted.", 3f);
                ControllerUtils.pulseHandMad();
                return false;
            }
            lastFOVDistance = distance;
            // Cubing amplifies larger movements and keeps the sign. For example, a distance of
            // 0.05 adds 1 degree, 0.1 adds 8 and 0.25 adds 125; pulling back gives negative values
            // that narrow the FOV. The result is then held within 10..179.
            distance = Mathf.Pow(distance * 20, 3);
            float newFOV = startingFOV + distance;
            if (newFOV > 179)
            {
                newFOV = 179;
            } else if (newFOV < 10)
            {
                newFOV = 10;
            }
            processManager.monitorCamera.fieldOfView = newFOV;
        }
        return isSlidingFOV;
    }

    float lastFOVDistance;

    private float maxXAngle;
    private float maxYAngle;
    private float maxZAngle;

    private Quaternion startingController;
    private Quaternion startingCamera;

    /// <summary>
    /// Expresses the displacement in the controller's starting local frame. cos(atan2(y,z)) equals
    /// z/sqrt(y²+z²), so with no sideways x offset the result is simply the local forward (z)
    /// offset, with its sign. An x offset scales it up, and a pure x offset (y and z both 0)
    /// returns the full magnitude.
    /// </summary>
    float getRelativeDistance(Vector3 startingPosition, Quaternion startingRotation, Vector3 newVector)
    {
        Vector3 modifiedVector = Quaternion.Inverse(startingRotation) * (newVector - startingPosition);
        return (Mathf.Cos(Mathf.Atan2(modifiedVector.y, modifiedVector.z)) * modifiedVector.magnitude);
    }

    bool handleRotation(SteamVR_Controller.Device device)
    {
        if (device.GetPressDown(SteamVR_Controller.ButtonMask.Trigger))
        {
            if (modificationMonitor.anyLocked(ConfigAttribute.RX, ConfigAttribute.RY, ConfigAttribute.RZ))
            {
                lockError(ConfigAttribute.RX, ConfigAttribute.RY, ConfigAttribute.RZ);
                return false;
            }
            saveCameraPosition();
            startingController = processManager.HandController.transform.rotation;
            startingCamera = processManager.monitorCamera.transform.rotation;
            lastAngleChange = 0;
            isRotating = true;
        }
        else if (device.GetPressUp(SteamVR_Controller.ButtonMask.Trigger))
        {
            isRotating = false;
        }

		if (isRotating) {
			// The camera's new target rotation is its starting rotation combined with the inverse
			// of the hand's rotation change since the press.
			var modified = Quaternion.Inverse (processManager.HandController.transform.rotation) * startingController;
			var newCamRotation = startingCamera * modified;
			float delta = Quaternion.Angle (startingCamera, newCamRotation);
			float deltaChange = delta - lastAngleChange;
			// Only an increase of more than 5 degrees in the total angle since the previous frame
			// counts as a glitch; decreases are accepted.
			if (deltaChange > 5.0f) {
				isRotating = false;
				revertToLastPosition ();
				processManager.showError ("Possible tracking issue detected! Change reverted.", 3f);
				ControllerUtils.pulseHandMad ();
				return false;
			}
			lastAngleChange = delta;
			// The camera turns only a fraction of the measured rotation, delta/360. For example, a
			// 90 degree hand turn gives t = 0.25, so the camera moves about 22.5 degrees toward
			// the target.
			processManager.monitorCamera.transform.rotation = Quaternion.Slerp (startingCamera, newCamRotation, delta / 360f);
		}
        return isRotating;
    }

    SteamVR_Controller.Device getDevice()
    {
        return SteamVR_Controller.Input((int)processManager.HandController.index);
    }

    public float GetTriggerPullRatio(SteamVR_Controller.Device device)
    {
        return device.GetAxis( Valve.VR.EVRButtonId.k_EButton_Axis1).x;
    }

    public Vector2 GetTouchpadAxis(SteamVR_Controller.Device device)
    {
        return device.GetAxis(Valve.VR.EVRButtonId.k_EButton_Axis0);
    }

    public void lockError(params ConfigAttribute[] attributes)
    {
        processManager.showError("Locked: " + string.Join(", ", attributes) + ". Unlock to change.", 3f);
    }

    /// <summary>
    /// Shift multiplies speed by 10 and Alt by 0.1, so holding both leaves it at 1. W/S, A/D and
    /// Q/E rotate about the camera's local x, y and z axes at 1 degree per second times that
    /// modifier. In each pair the first key wins if both are held. A snapshot is saved only on the
    /// frame a key goes down, so one hold becomes one undo step. While rotation is locked, holding
    /// a key shows the lock error every frame.
    /// </summary>
    public bool keyCheck()
    {
        bool changed = false;
        float speedModifier = 1f;
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
        {
            speedModifier *= 10;
        }
        if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
        {
            speedModifier *= .1f;
        }
        bool rotationLocked = modificationMonitor.anyLocked(ConfigAttribute.RX, ConfigAttribute.RY, ConfigAttribute.RZ);
        if (Input.GetKey(KeyCode.S))
        {
            if (!rotationLocked)
            {
                if (Input.GetKeyDown(KeyCode.S))
                {
                    saveCameraPosition();
                }
                changed = true;
                processManager.monitorCamera.transform.Rotate(-Vector3.left * speedModifier * Time.deltaTime);
            }
            else
            {
                lockError(ConfigAttribute.RX, ConfigAttribute.RY, ConfigAttribute.RZ);
            }
        }
        else if (Input.GetKey(KeyCode.W))
        {
            if (!rotationLocked)
            {
                if (Input.GetKeyDown(KeyCode.W))
                {
                    saveCameraPosition();
                }
                changed = true;
                processManager.monitorCamera.transform.Rotate(Vector3.left * speedModifier * Time.deltaTime);
            }
            else
            {
                lockError(ConfigAttribute.RX, ConfigAttribute.RY, ConfigAttribute.RZ);
            }
        }

        if (Input.GetKey(KeyCode.A))
        {
            if (!rotationLocked)
            {
                if (Input.GetKeyDown(KeyCode.A))
                {
                    saveCameraPosition();
                }
                changed = true;
                processManager.monitorCamera.transform.Rotate(-Vector3.up * speedModifier * Time.deltaTime);
            }
            else
            {
                lockError(ConfigAttribute.RX, ConfigAttribute.RY, ConfigAttribute.RZ);
            }
        }
        else if (Input.GetKey(KeyCode.D))
        {
            if (!rotationLocked)
            {
                if (Input.GetKeyDown(KeyCode.D))
                {
                    saveCameraPosition();
                }
                changed = true;
                processManager.monitorCamera.transform.Rotate(Vector3.up * speedModifier * Time.deltaTime);
            }
            else
            {
                lockError(ConfigAttribute.RX, ConfigAttribute.RY, ConfigAttribute.RZ);
            }
        }

        if (Input.GetKey(KeyCode.Q))
        {
            if (!rotationLocked)
            {
                if (Input.GetKeyDown(KeyCode.Q))
                {
                    saveCameraPosition();
                }
                changed = true;
                processManager.monitorCamera.transform.Rotate(Vector3.forward * speedModifier * Time.deltaTime);
            }
            else
            {
                lockError(ConfigAttribute.RX, ConfigAttribute.RY, ConfigAttribute.RZ);
            }
        }
        else if (Input.GetKey(KeyCode.E))
        {
            if (!rotationLocked)
            {
                if (Input.GetKeyDown(KeyCode.E))
                {
                    saveCameraPosition();
                }
                changed = true;
                processManager.monitorCamera.transform.Rotate(-Vector3.forward * speedModifier * Time.deltaTime);
            }
            else
            {
                lockError(ConfigAttribute.RX, ConfigAttribute.RY, ConfigAttribute.RZ);
            }
        }


        // Attribute keys are checked after rotation, and any one reporting activity marks the
        // frame as changed.
        foreach(ConfigAttributeKeyControl key in configAttributeKeyList)
        {
            if (key.checkForKeysAndModify(modificationMonitor, speedModifier))
            {
                changed = true;
            }
        }
        return changed;
    }

    private void modifyAttributeOrError(ConfigAttribute attribute, float amount)
    {
        if (!modificationMonitor.getLocked(attribute))
        {
            modificationMonitor.modifyAttribute(attribute, amount * Time.deltaTime);
        }
    }

    private float lastAngleChange = 0;

    /// <summary>
    /// Starting a new edit discards the redo history, as redo is only valid straight after undos.
    /// </summary>
    public void saveCameraPosition()
    {
        cameraStateStack.Push(new CameraState(processManager.monitorCamera));
        cameraStateUndoStack.Clear();
    }

    /// <summary>
    /// Pops the snapshot taken when the current gesture began, so that state is consumed rather
    /// than kept for undo. Stack.Pop throws on an empty stack.
    /// </summary>
    public void revertToLastPosition()
    {
        CameraState revertState = cameraStateStack.Pop();
        processManager.monitorCamera.transform.position = revertState.position;
        processManager.monitorCamera.transform.localEulerAngles = revertState.rotation;
        processManager.monitorCamera.fieldOfView = revertState.fieldOfView;
    }

    /// <summary>
    /// The current state is pushed onto the redo stack before restoring, so redoCameraChange can
    /// return to it; an empty history makes this a no-op.
    /// </summary>
    public void undoCameraChange()
    {
        CameraState previous = cameraStateStack.Count > 0 ? cameraStateStack.Pop() : null;
        if (previous != null)
        { 
            cameraStateUndoStack.Push(new CameraState(processManager.monitorCamera));
            processManager.monitorCamera.transform.position = previous.position;
            processManager.monitorCamera.transform.localEulerAngles = previous.rotation;
            processManager.monitorCamera.fieldOfView = previous.fieldOfView;
        }
    }

    /// <summary>
    /// Mirrors undo: the current state goes back onto the undo history before the redone state is
    /// applied.
    /// </summary>
    public void redoCameraChange()
    {
        CameraState previous = cameraStateUndoStack.Count > 0 ? cameraStateUndoStack.Pop() : null;
        if (previous != null)
        {
            cameraStateStack.Push(new CameraState(processManager.monitorCamera));
            processManager.monitorCamera.transform.position = previous.position;
            processManager.monitorCamera.transform.localEulerAngles = previous.rotation;
            processManager.monitorCamera.fieldOfView = previous.fieldOfView;
        }
    }

    /// <summary>
    /// Keyboard binding of one attribute to a key pair with a base rate, applied through the
    /// ModificationMonitor passed in on each check.
    /// </summary>
    private class ConfigAttributeKeyControl
    {
        private ConfigAttribute attribute;
        private KeyCode positiveKey;
        private KeyCode negativeKey;
        private float baseModifyAmount;
        private ConfigAdjustControl configAdjustControl;

        public ConfigAttributeKeyControl (ConfigAdjustControl configAdjustControl, ConfigAttribute attribute, KeyCode positiveKey, KeyCode negativeKey, float baseModifyAmount = 0.01f)
        {
            this.configAdjustControl = configAdjustControl;
            this.attribute = attribute;
            this.positiveKey = positiveKey;
            this.negativeKey = negativeKey;
            this.baseModifyAmount = baseModifyAmount;
        }

        /// <summary>
        /// The amount is scaled by frame time, so holding R with Shift moves X by 0.01 × 10 = 0.1
        /// per second. It returns true whenever either key is held, even if the attribute is
        /// locked.
        /// </summary>
        public bool checkForKeysAndModify(ModificationMonitor modificationMonitor, float speedModifier)
        {
            if (Input.GetKey(positiveKey))
            {
                modifyAttributeOrError(modificationMonitor, baseModifyAmount * speedModifier * Time.deltaTime);
                return true;
            } else if (Input.GetKey(negativeKey))
            {
                modifyAttributeOrError(modificationMonitor, -baseModifyAmount * speedModifier * Time.deltaTime);
                return true;
            }
            return false;
        }


        /// <summary>
        /// A snapshot is taken only on the first frame of a press. While locked, the lock error is
        /// shown every frame the key is held.
        /// </summary>
        private void modifyAttributeOrError(ModificationMonitor modificationMonitor, float amount)
        {
            if (!modificationMonitor.getLocked(attribute))
            {
                if (Input.GetKeyDown(positiveKey) || Input.GetKeyDown(negativeKey))
                {
                    configAdjustControl.saveCameraPosition();
                }
                modificationMonitor.modifyAttribute(attribute, amount);
            }
            else
            {
                configAdjustControl.lockError(attribute);
            }
        }
    }
}
