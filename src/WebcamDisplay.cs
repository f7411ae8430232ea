/*
 * Shows a named webcam's feed on a RawImage and sizes the image to a camera's viewport width; each
 * startWebcam first releases any texture left by a previous start.
 */
using UnityEngine;
using UnityEngine.UI;

public class WebcamDisplay : MonoBehaviour {
	public Camera monitorCamera;
	public Vector2 targetSize;
	public RawImage rawimage;
	public WebCamTexture webcamTexture;

	// Use this for initialization
	void Start () {
		rawimage = GetComponent<RawImage>();
	}

	// Update is called once per frame
	void Update () {
		// rect.width is a viewport fraction, so a 0.5-wide camera halves targetSize.
		Vector2 size = targetSize * monitorCamera.rect.width;
		((RectTransform)transform).sizeDelta = size;
	}

	public void startWebcam(string webcamName)
	{
		stopWebcam();
		webcamTexture = new WebCamTexture(webcamName, 1920, 1080);
		rawimage.texture = webcamTexture;
		rawimage.material.mainTexture = webcamTexture;
		webcamTexture.Play();
		rawimage.enabled = true;
	}

	public void stopWebcam()
	{
		if(webcamTexture != null)
		{
			webcamTexture.Stop();
			Debug.Log("Stoping Webcam: " + webcamTexture.name);
			Destroy(webcamTexture);
			rawimage.enabled = false;
		}
	}


}
