/*
 * Reads identifying properties of OpenVR tracked devices and builds a "model-serial" string for
 * them. That string can be matched back to a device's current index after indices change.
 */
using UnityEngine;
using Valve.VR;
using System.Text;

public static class DeviceUtil 
{
    public static string getUniqueString(SteamVR_TrackedObject.EIndex deviceId) {
        return getUniqueString ((int) deviceId);
    }

    public static string getUniqueString(int deviceId)
    {
        return getUniqueString((uint) deviceId);
    }

    public static string getUniqueString (uint deviceId)
    {
        // A missing model or serial comes back null, which string.Format renders as empty, giving
        // strings like "-ABC" or "model-".
        return string.Format("{0}-{1}", getDeviceName(deviceId), getDeviceSerialNumber (deviceId));
    }

    /// <summary>
    /// Rebuilds the string for each connected-array index from 1 upward and returns the first
    /// match, so duplicate strings resolve to the lowest index. It returns -1 when nothing matches,
    /// and a null argument throws on Equals.
    /// </summary>
    public static int getDeviceIdFromUniqueString (string uniqueString)
    {
        for (int i = 1; i < SteamVR.connected.Length; i++)
        {
            if (uniqueString.Equals (DeviceUtil.getUniqueString(i)))
            {
                return i;
            }
        }
        return -1;
    }

    public static string getDeviceName (uint deviceId)
    {
        return GetTrackedDeviceString(deviceId, ETrackedDeviceProperty.Prop_ModelNumber_String);
    }

    public static string getDeviceSerialNumber(uint deviceId)
    {
        return GetTrackedDeviceString(deviceId, ETrackedDeviceProperty.Prop_SerialNumber_String);
    }

    public static long getDeviceFirmwareVersion (uint deviceId)
    {
        // The unsigned value is cast to long, so values above long.MaxValue wrap to negative
        // numbers in the default unchecked context.
        return (long) GetTrackedDeviceUInt64(deviceId, ETrackedDeviceProperty.Prop_FirmwareVersion_Uint64);
    }

    public static string getDeviceHardwareRevision (uint deviceId)
    {
        return GetTrackedDeviceString(deviceId, ETrackedDeviceProperty.Prop_HardwareRevision_String);
    }

    /// <summary>
    /// The first call asks only for the buffer size, including the terminator. A size of 1 or less
    /// returns null instead of an empty string.
    /// </summary>
    public static string GetTrackedDeviceString(uint deviceId, ETrackedDeviceProperty property)
    {
        ETrackedPropertyError error = ETrackedPropertyError.TrackedProp_Success;
        uint capacity = SteamVR.instance.hmd.GetStringTrackedDeviceProperty(deviceId, property, null, 0, ref error);
        if (capacity > 1)
        {
            StringBuilder sb = new StringBuilder((int)capacity);
            SteamVR.instance.hmd.GetStringTrackedDeviceProperty(deviceId, property, sb, capacity, ref error);
            return sb.ToString();
        }
        return null;
    }

    public static ulong GetTrackedDeviceUInt64(uint deviceId, ETrackedDeviceProperty property)
    {
        ETrackedPropertyError error = ETrackedPropertyError.TrackedProp_Success;
        return SteamVR.instance.hmd.GetUint64TrackedDeviceProperty(deviceId, property, ref error);
    }
}
