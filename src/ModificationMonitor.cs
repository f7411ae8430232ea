using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds which camera attributes are locked and applies changes to the ones that are not.
/// </summary>
public class ModificationMonitor : MonoBehaviour {
    public ProcessManager processManager;
    public List<ConfigAttribute> lockedAttributes = new List<ConfigAttribute>();

    public bool getLocked(ConfigAttribute attribute) {
        return lockedAttributes.Contains(attribute);
    }

    public bool anyLocked(params ConfigAttribute[] attributes) {
        foreach (ConfigAttribute attribute in attributes) {
            if (getLocked(attribute)) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Adds amount, already scaled by time, to the monitor camera's local position, local Euler
    /// angles or field of view.
    /// </summary>
    public void modifyAttribute(ConfigAttribute attribute, float amount) {
        Camera camera = processManager.monitorCamera;
        switch (attribute) {
            case ConfigAttribute.X:
                camera.transform.localPosition += new Vector3(amount, 0, 0);
                break;
            case ConfigAttribute.Y:
                camera.transform.localPosition += new Vector3(0, amount, 0);
                break;
            case ConfigAttribute.Z:
                camera.transform.localPosition += new Vector3(0, 0, amount);
                break;
            case ConfigAttribute.RX:
                camera.transform.localEulerAngles += new Vector3(amount, 0, 0);
                break;
            case ConfigAttribute.RY:
                camera.transform.localEulerAngles += new Vector3(0, amount, 0);
                break;
            case ConfigAttribute.RZ:
                camera.transform.localEulerAngles += new Vector3(0, 0, amount);
                break;
            case ConfigAttribute.FOV:
                camera.fieldOfView += amount;
                break;
        }
    }
}
