/*
 * Fills two dropdowns with the connected tracked devices and assigns the chosen ones to two
 * SteamVR_TrackedObject components. Enabling the component shows an index display and rebuilds the
 * device list. done() maps the selected option texts back to device indices through deviceNames.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Valve.VR;
using System.Text;

public class ControllerSelector : MonoBehaviour
{
    public ProcessManager processManager;

    public SteamVR_TrackedObject trackedDeviceOne;
    public SteamVR_TrackedObject trackedDeviceTwo;

    public Text errorText;
    public Dropdown leftController;
    public Dropdown rightController;
    public GameObject trackedObjectIndexDisplay;
    /// <summary>
    /// Maps each dropdown label to its tracked device index; the label includes the index, so two
    /// devices with the same model still get distinct keys.
    /// </summary>
    private Dictionary<string, int> deviceNames = new Dictionary<string, int>();



    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        

    }

    void OnEnable() 
    {
        trackedObjectIndexDisplay.SetActive(true);
        refreshDevices();
    }

    void OnDisable() 
    {
        trackedObjectIndexDisplay.SetActive(false);
    }
    /// <summary>
    /// Uses the two-call pattern: the first call with no buffer returns the required size including
    /// the terminator. A size of 1 or less means an empty or absent property, and null is returned.
    /// </summary>
    public string GetTrackedDeviceString(uint deviceId, ETrackedDeviceProperty property)
    {
        ETrackedPropertyError error = ETrackedPropertyError.TrackedProp_Success;
        uint capacity = SteamVR.instance.hmd.GetStringTrackedDeviceProperty(deviceId, property, null, 0, ref error);
        if (capacity > 1)
        {
            var sb = new StringBuilder((int)capacity);
            SteamVR.instance.hmd.GetStringTrackedDeviceProperty(deviceId, property, sb, capacity, ref error);
            return sb.ToString();
        }
        return null;
    }

    public void refreshDevices()
    {
        deviceNames = new Dictionary<string, int>();
        // Index 0 is skipped because OpenVR reserves it for the headset, so only other devices are
        // listed.
        for (int i = 1; i < SteamVR.connected.Length; i++)
        {
            if (SteamVR.connected[i])
            { 
                deviceNames.Add(
                    "Device" + i + " - " +
                    GetTrackedDeviceString((uint)i, ETrackedDeviceProperty.Prop_ModelNumber_String),
                    i);
            }
        }
       
        // Selections are reset before the options are replaced so they do not point past a shorter
        // list.
        leftController.value = 0;
        rightController.value = 0;
        populateDropdowns();

    }

    void populateDropdowns()
    {
        leftController.ClearOptions();
        rightController.ClearOptions();

        // Both dropdowns get the same list in the same order, so an equal value on both means the
        // same device.
        List<string> dropdownList = new List<string>(deviceNames.Keys);

        leftController.AddOptions(dropdownList);
        rightController.AddOptions(dropdownList);
    }

    public void done()
    {
        int leftVal = leftController.value;
        int rightVal = rightController.value;
        // Choosing the same device for both sides shows the error for 3 seconds and assigns
        // nothing.
        if (leftVal == rightVal)
        {
            showError();
            return;
        }
        trackedDeviceOne.SetDeviceIndex(deviceNames[leftController.options[leftController.value].text]);
        trackedDeviceTwo.SetDeviceIndex(deviceNames[rightController.options[rightController.value].text]);
    }
    void showError()
    {
        StartCoroutine(errorCoroutine(3));
    }
    IEnumerator errorCoroutine(float delay)
    {
        errorText.enabled = true;
        yield return new WaitForSeconds(delay);
        errorText.enabled = false;
    }
}
