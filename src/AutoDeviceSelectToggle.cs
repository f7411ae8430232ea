using UnityEngine;
using UnityEngine.UI;

public class AutoDeviceSelectToggle : MonoBehaviour {


	// Use this for initialization
	void Start ()
	{
		// Reflects the stored preference only once, at start.
		GetComponent<Toggle> ().isOn = Settings.getAutoSelectDevicePref ();
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
