using System;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Shows the tracked index and turns the text to face the target.
/// </summary>
public class FacePlayer : MonoBehaviour {

	public GameObject target;
    public SteamVR_TrackedObject trackedObject;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {

        // An x position of exactly 0 is taken to mean the device is untracked, so the label stays
        // blank.
        GetComponent<TextMesh>().text = trackedObject.transform.position.x == 0 ? string.Empty : trackedObject.index.ToString();
        // Looks away from the target, which suits TextMesh text that would otherwise read
        // mirrored.
        transform.rotation = Quaternion.LookRotation(transform.position - target.transform.position);
	}
}
