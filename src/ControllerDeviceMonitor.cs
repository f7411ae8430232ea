/*
 * Shows a connection warning while game time is not advancing, and hides it again once time
 * resumes. On resuming, it asks the process manager to re-resolve device indices. Nothing is
 * checked until the configuration state has passed WAIT_FOR_CONTROLLERS.
 */
using UnityEngine;
using Valve.VR;
using UnityEngine.UI;

public class ControllerDeviceMonitor : MonoBehaviour {
    public ProcessManager processManager;
    public Image connectionWarningImage;
    public float lastUpdateTime;
    public bool timeStopped;
	// Use this for initialization
	void Start () {
        // Starting one second behind ensures the first Update does not see equal times and raise
        // the warning.
        lastUpdateTime = Time.time - 1;
    }
	
	// Update is called once per frame
	void Update () {
        if (processManager.currentState <= ConfigState.WAIT_FOR_CONTROLLERS)
        {
            return;
        }
	    // Equal Time.time across two Updates means game time did not advance in between. The
	    // warning is toggled only on transitions, not every frame.
	    if (Time.time == lastUpdateTime)
        {
            if (!timeStopped)
            {
                timeStopped = true;
                connectionWarningImage.transform.gameObject.SetActive(true);
            }
        } else
        {
            if (timeStopped)
            {
                timeStopped = false;
                connectionWarningImage.transform.gameObject.SetActive (false);
                // Attempt to move controller that disconnect to new controller
                processManager.resetDeviceIndexFromMetadata ();
            }
        }
        lastUpdateTime = Time.time;
    }
}
