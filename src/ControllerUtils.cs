/*
 * Provides static helpers for the hand controller held by the ProcessManager singleton: looking up
 * its device, reading its touchpad, and playing vibration patterns. Vibration runs as coroutines
 * started on the ControllerUtils singleton, so callers need not be MonoBehaviours.
 */
using UnityEngine;
using System.Collections;
using Valve.VR;

public class ControllerUtils : Singleton<ControllerUtils>
{
    public static SteamVR_Controller.Device getHandDevice()
    {
        SteamVR_TrackedObject trackedObject = Singleton<ProcessManager>.Instance.HandController;

        if (trackedObject == null)
        {
            return null;
        }

        return SteamVR_Controller.Input((int)trackedObject.index);
    }

    public static void pulseHandHappy ()
    {
        // One 0.1 second buzz at half strength.
        Singleton<ControllerUtils>.Instance.StartCoroutine(LongVibration(0.1f, 0.5f));
    }

    public static void pulseHandMad ()
    {
        // Two 0.1 second buzzes at full strength separated by a 0.02 second gap.
        Singleton<ControllerUtils>.Instance.StartCoroutine(LongVibration(2, 0.1f, 0.02f, 1.0f));
    }

    public static Vector2 GetTouchpadCoords(SteamVR_Controller.Device device)
    {
        return device.GetAxis(Valve.VR.EVRButtonId.k_EButton_Axis0);
    }

    /// <summary>
    /// Out-of-range strength is clamped to 0..1. Yielding the nested coroutine waits for each buzz
    /// to finish before the gap and the next buzz.
    /// </summary>
    static IEnumerator LongVibration (int vibrationCount, float vibrationLength, float gapLength, float strength)
    {
        strength = Mathf.Clamp01(strength);
        for (int i = 0; i < vibrationCount; i++)
        {
            if (i != 0)
            {
                yield return new WaitForSeconds(gapLength);
            }
            yield return Singleton<ControllerUtils>.Instance.StartCoroutine(LongVibration(vibrationLength, strength));
        }
    }


    static IEnumerator LongVibration (float length, float strength)
    {
        for (float i = 0; i < length; i += Time.deltaTime)
        {
            // A pulse is sent every frame for the length, with the duration from 0 to 3999 set by
            // strength. None is sent while no hand controller is assigned.
            SteamVR_Controller.Device device = getHandDevice();
            if (device != null)
            {
                device.TriggerHapticPulse((ushort)Mathf.Lerp(0, 3999f, strength), Valve.VR.EVRButtonId.k_EButton_Axis0);
            }
            yield return null;
        }
    }
}
