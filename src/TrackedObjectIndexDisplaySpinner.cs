/*
 * Clones the template under this object once per device index from 1 upward, assigning each
 * clone's tracked object that index.
 */
using UnityEngine;

public class TrackedObjectIndexDisplaySpinner : MonoBehaviour
{
    public GameObject template;

    void Start ()
    {
        for (var i = 1; i < SteamVR.connected.Length; i++)
        {
            var instance = Instantiate(template);
            instance.transform.parent = this.transform;
            instance.GetComponent<SteamVR_TrackedObject>().SetDeviceIndex(i);
            instance.SetActive(true);
        }
    }
}
