using UnityEngine;

public class ClearFlags : MonoBehaviour {
    // Use this for initialization
    void Start() {
        // The camera never clears, so each frame draws over the previous image.
        GetComponent<Camera>().clearFlags = CameraClearFlags.Nothing;
    }

    // Update is called once per frame
    void Update () {
	
	}
}
