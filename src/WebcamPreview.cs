using UnityEngine;

public class WebcamPreview : MonoBehaviour
{
    public WebCamTexture webCamTexture;

    // Use this for initialization
    void Start()
    {
        WebCamDevice[] devices = WebCamTexture.devices;
        // Logs every device name so the name passed below can be checked against them.
        for (int i = 0; i < devices.Length; i++)
        {
            Debug.Log(devices[i].name);
        }

        // The device is opened by exact name match.
        webCamTexture = new WebCamTexture("Elgato Game Caputure HD");
        transform.GetComponent<Renderer>().material.mainTexture = webCamTexture;
        webCamTexture.Play();
    }

    // The capture device is released with this object.
    void OnDestroy()
    {
        webCamTexture.Stop();
    }
}
