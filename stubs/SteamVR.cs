// Stand-in for the VR plug-in (SteamVR, SteamVR_Controller, SteamVR_TrackedObject) and its device
// layer (Valve.VR). Everything reads one device table, SteamVR_Controller's 16 slots, which the
// host fills in place of the VR runtime: connection, properties, pose, buttons, axes.
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using Valve.VR;

public class SteamVR
{
    /// <summary>
    /// Always present here; in the plug-in, instance is null when the VR runtime cannot start.
    /// </summary>
    public static readonly SteamVR instance = new SteamVR();

    public readonly CVRSystem hmd = new CVRSystem();

    /// <summary>
    /// Built anew from the table on each read, so writing into it changes nothing; the plug-in
    /// keeps one array that connection events update.
    /// </summary>
    public static bool[] connected {
        get { return SteamVR_Controller.devices.Select(d => d.connected).ToArray(); }
    }
}

public static class SteamVR_Controller
{
    public const int SlotCount = 16;

    internal static Device[] devices = NewTable();

    static Device[] NewTable() { return Enumerable.Range(0, SlotCount).Select(i => new Device()).ToArray(); }

    internal static void Reset() { devices = NewTable(); }

    internal static void ClearEdges() {
        foreach (Device d in devices) d.pressedDown = d.pressedUp = 0;
    }

    public static Device Input(int deviceIndex) { return devices[deviceIndex]; }

    public static class ButtonMask
    {
        public const ulong ApplicationMenu = 1ul << (int)EVRButtonId.k_EButton_ApplicationMenu;
        public const ulong Grip = 1ul << (int)EVRButtonId.k_EButton_Grip;
        public const ulong Touchpad = 1ul << (int)EVRButtonId.k_EButton_Axis0;
        public const ulong Trigger = 1ul << (int)EVRButtonId.k_EButton_Axis1;
    }

    public struct Pose
    {
        public Vector3 pos;
        public Quaternion rot;
    }

    /// <summary>One slot of the device table.</summary>
    public class Device
    {
        public bool connected;
        public string model, serial, hardwareRevision;
        public ulong firmwareVersion;
        public Pose transform = new Pose { rot = Quaternion.identity };
        public Vector2 touchpad;
        public float trigger;
        public int hapticPulses;
        internal ulong held, pressedDown, pressedUp;

        public bool GetPressDown(ulong buttonMask) { return (pressedDown & buttonMask) != 0; }
        public bool GetPressUp(ulong buttonMask) { return (pressedUp & buttonMask) != 0; }

        public Vector2 GetAxis(EVRButtonId buttonId) {
            return buttonId == EVRButtonId.k_EButton_Axis0 ? touchpad
                : buttonId == EVRButtonId.k_EButton_Axis1 ? new Vector2(trigger, 0) : new Vector2(0, 0);
        }

        /// <summary>
        /// The plug-in sends a pulse to the device; this stub only counts calls in hapticPulses and
        /// ignores duration and button.
        /// </summary>
        public void TriggerHapticPulse(ushort durationMicroSec, EVRButtonId buttonId) { hapticPulses++; }

        /// <summary>The host's side: a button goes down or up.</summary>
        public void SetButton(ulong buttonMask, bool down) {
            if (down && (held & buttonMask) == 0) pressedDown |= buttonMask;
            if (!down && (held & buttonMask) != 0) pressedUp |= buttonMask;
            held = down ? held | buttonMask : held & ~buttonMask;
        }
    }
}

/// <summary>While its device is connected, its transform takes the device's pose at the start of
/// each frame.</summary>
public class SteamVR_TrackedObject : MonoBehaviour
{
    public enum EIndex
    {
        None = -1, Hmd = 0, Device1, Device2, Device3, Device4, Device5, Device6, Device7, Device8,
        Device9, Device10, Device11, Device12, Device13, Device14, Device15
    }

    public EIndex index;

    public void SetDeviceIndex(int index) {
        if (Enum.IsDefined(typeof(EIndex), index)) this.index = (EIndex)index;
    }

    internal void ApplyPose() {
        if (index == EIndex.None || !SteamVR_Controller.devices[(int)index].connected) return;
        SteamVR_Controller.Pose pose = SteamVR_Controller.devices[(int)index].transform;
        transform.position = pose.pos;
        transform.rotation = pose.rot;
    }
}

namespace Valve.VR
{
    public enum EVRButtonId { k_EButton_ApplicationMenu = 1, k_EButton_Grip = 2, k_EButton_Axis0 = 32, k_EButton_Axis1 = 33 }

    public enum ETrackedDeviceProperty
    {
        Prop_ModelNumber_String, Prop_SerialNumber_String, Prop_FirmwareVersion_Uint64, Prop_HardwareRevision_String
    }

    public enum ETrackedPropertyError
    {
        TrackedProp_Success, TrackedProp_InvalidDevice, TrackedProp_UnknownProperty, TrackedProp_BufferTooSmall
    }

    public class CVRSystem
    {
        static SteamVR_Controller.Device Slot(uint index, ref ETrackedPropertyError error) {
            SteamVR_Controller.Device d = index < SteamVR_Controller.SlotCount ? SteamVR_Controller.devices[index] : null;
            error = d != null && d.connected ? ETrackedPropertyError.TrackedProp_Success : ETrackedPropertyError.TrackedProp_InvalidDevice;
            return error == ETrackedPropertyError.TrackedProp_Success ? d : null;
        }

        /// <summary>Answers the size the value needs, terminator included, and fills the buffer
        /// only when it is large enough.</summary>
        public uint GetStringTrackedDeviceProperty(uint deviceIndex, ETrackedDeviceProperty prop, StringBuilder value, uint bufferSize, ref ETrackedPropertyError error) {
            SteamVR_Controller.Device d = Slot(deviceIndex, ref error);
            if (d == null) return 0;
            string s = prop == ETrackedDeviceProperty.Prop_ModelNumber_String ? d.model
                : prop == ETrackedDeviceProperty.Prop_SerialNumber_String ? d.serial
                : prop == ETrackedDeviceProperty.Prop_HardwareRevision_String ? d.hardwareRevision : null;
            if (s == null) {
                error = ETrackedPropertyError.TrackedProp_UnknownProperty;
                return 0;
            }
            uint size = (uint)s.Length + 1;
            if (value == null || bufferSize < size) {
                error = ETrackedPropertyError.TrackedProp_BufferTooSmall;
                return size;
            }
            value.Clear().Append(s);
            return size;
        }

        public ulong GetUint64TrackedDeviceProperty(uint deviceIndex, ETrackedDeviceProperty prop, ref ETrackedPropertyError error) {
            SteamVR_Controller.Device d = Slot(deviceIndex, ref error);
            if (d == null) return 0;
            if (prop == ETrackedDeviceProperty.Prop_FirmwareVersion_Uint64) return d.firmwareVersion;
            error = ETrackedPropertyError.TrackedProp_UnknownProperty;
            return 0;
        }
    }
}
