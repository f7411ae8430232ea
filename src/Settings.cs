/*
 * Stores whether devices are auto-selected as an int in PlayerPrefs; with nothing stored, it reads
 * as on.
 */
using UnityEngine;

/// <summary>
/// User preferences kept in PlayerPrefs.
/// </summary>
public static class Settings {
    private const string AUTO_SELECT_DEVICE_KEY = "autoSelectDevice";

    public static bool getAutoSelectDevicePref() {
        // Any stored value other than 1 reads as off.
        return PlayerPrefs.GetInt(AUTO_SELECT_DEVICE_KEY, 1) == 1;
    }

    public static void setAutoSelectDevicePref(bool autoSelect) {
        PlayerPrefs.SetInt(AUTO_SELECT_DEVICE_KEY, autoSelect ? 1 : 0);
    }
}
