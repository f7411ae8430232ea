using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class VersionHelper : MonoBehaviour {

    public ProcessManager processManager;

    Text versionLabel;
	
	public bool isBeta = true;

    public Button versionUpdateButton;

    /// <summary>
    /// Holds "0" until Start reads the build from the product name.
    /// </summary>
    static string build = "0";

    /// <summary>
    /// The metrics endpoint, without its query; the version check and Metrics both call it.
    /// </summary>
    public static string metricsURL = "http://www.mrconfig-vendor.example/mixedrealityconfigurator/metrics.php";

    public static string Build
    {
        get { return VersionHelper.build; }
    }

	// Use this for initialization
	void Start () {
        versionUpdateButton.gameObject.SetActive(false);

		versionLabel = transform.FindChild("VersionLabel").GetComponent<Text>();

        string packageStr = Application.productName;
        string[] packageSplitStr = packageStr.Split(' ');
        // The third space-separated word of the product name is taken as the build; a name with
        // fewer than three words throws here.
        build = packageSplitStr[2];

        versionLabel.text = (isBeta ? "(Beta) " : string.Empty) + "Build " + build;

        string url = metricsURL + "?operation=versionCheck";
        WWW www = new WWW(url);
        StartCoroutine(waitForRequest(www));
	}
	 
	// Update is called once per frame
	void Update () {
        // Only show the update button on the main screen.
        if (processManager.currentState != ConfigState.GET_WEBCAM && versionUpdateButton.gameObject.activeSelf)
        {
            versionUpdateButton.gameObject.SetActive(false);
        }
	}

    IEnumerator waitForRequest(WWW www)
    {
        // Yields until the request completes, so the frame loop is never blocked.
        yield return www;
 
        // check for errors
        if (www.error == null)
        {
            // Any difference from the server reply, even whitespace, counts as a newer build.
            if (!build.Equals(www.text))
            {
                versionUpdateButton.gameObject.SetActive(true);
            }
        } else {
            // On failure the update button simply stays hidden.
            print("Failed to load most recent version. Error: " + www.error);
        }
    }

    public void openUpdatePage()
    {
        Metrics.post(Metric.UPDATE, string.Empty);
        Application.OpenURL("http://mrconfig-vendor.example/mixedrealityconfigurator?referrer=mrtool");
    }

    void logMetric()
    {

    }
}
