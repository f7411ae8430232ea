using UnityEngine;

public class RenderScreenshot : MonoBehaviour {
    public Renderer target;
    private float nextUpdate = 0.0f;
    private Texture2D lastScreenshot;

    // Use this for initialization
    private void Start() { nextUpdate = Time.time; }

    /// <summary>
    /// Runs after this camera renders. At most every 0.1 s it copies a 1920x1080 region of the
    /// current render target into a new texture on target, and destroys the one it replaces.
    /// </summary>
    public void OnPostRender() {
        Debug.Log("here");
        if (Time.time > nextUpdate) {
            Texture2D screenshot = new Texture2D(1920, 1080);
            screenshot.ReadPixels(new Rect(0, 0, 1920f, 1080f), 0, 0);
            screenshot.Apply();

            if (lastScreenshot != null) {
                Destroy(lastScreenshot);
            }
            target.material.mainTexture = screenshot;
            lastScreenshot = screenshot;

            nextUpdate = Time.time + 0.1f;
        }
    }
}
