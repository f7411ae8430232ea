using UnityEngine;
using UnityEngine.UI;

public class ResizeWithParentCamera : MonoBehaviour {

    public Camera monitorCamera;
    public Vector2 targetSize;

    public RawImage rawimage;
    public WebCamTexture webcamTexture;

    // Use this for initialization
    private void Start() {
        rawimage = GetComponent<RawImage>();

        webcamTexture = new WebCamTexture("XSplitBroadcaster", 1920, 1080);
        rawimage.texture = webcamTexture;
        rawimage.material.mainTexture = webcamTexture;

        webcamTexture.Play();
    }

    // The capture device is released with this object.
    private void OnDestroy() {
        webcamTexture.Stop();
    }

    // Update is called once per frame
    private void Update() {

        // The size scales with the camera's viewport width. A rect width of 0.5 with targetSize
        // 1920x1080 gives 960x540.
        Vector2 realTargetSize = targetSize * monitorCamera.rect.width;
        this.GetComponent<RectTransform>().sizeDelta = realTargetSize;
    }
}
