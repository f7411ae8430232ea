using UnityEngine;

/// <summary>
/// Reports a usage event to the metrics endpoint that the version check calls.
/// </summary>
public static class Metrics {
    public static void post(Metric metric, string data) {
        string url = VersionHelper.metricsURL + "?operation=" + metric
            + "&build=" + System.Uri.EscapeDataString(VersionHelper.Build)
            + "&data=" + System.Uri.EscapeDataString(data);
        WWW www = new WWW(url);
        if (www.error != null) {
            Debug.Log("Failed to post metric " + metric + ". Error: " + www.error);
        }
    }
}
