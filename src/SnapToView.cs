/*
 * When the hand controller's touchpad is pressed in its upper part, moves this object one unit
 * along the head's local forward axis, then frees it and turns it to face the head.
 */
using UnityEngine;
using Valve.VR;

public class SnapToView : MonoBehaviour {
    public GameObject headGO;

    private readonly Vector3 SNAP_POSITION = new Vector3(0, 0, 1);
    // Use this for initialization
    private void Start() {

    }

    // Update is called once per frame
    private void Update() {
        SteamVR_Controller.Device handDevice = ControllerUtils.getHandDevice();

        if (handDevice == null) {
            return;
        }

        if (handDevice.GetPressDown(SteamVR_Controller.ButtonMask.Touchpad)) {
            // Presses with a touchpad y below 0.75 are ignored.
            if (ControllerUtils.GetTouchpadCoords(handDevice).y < 0.75) {
                return;
            }

            // Parenting briefly makes SNAP_POSITION a point in the head's frame, and unparenting
            // keeps the resulting world pose.
            transform.parent = headGO.transform;
            transform.localPosition = SNAP_POSITION;
            transform.parent = null;
            transform.LookAt(headGO.transform);
        }
    }
}
