/*
 * Checks that a controller's model-plus-serial string finds it again after it moves to another
 * slot, and that a disconnected slot is not matched. The assembly attribute turns off parallel
 * test runs, because these tests change shared static device state through Engine and
 * SteamVR_Controller.Input.
 */
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class DeviceUtilTests
{
    static void Connect(int slot, string model, string serial) {
        SteamVR_Controller.Device device = SteamVR_Controller.Input(slot);
        device.connected = true;
        device.model = model;
        device.serial = serial;
    }

    [Fact]
    public void AControllerIsFoundAgainInAnotherSlot() {
        Engine.Reset();
        Connect(1, "Vive Controller", "LHR-1");
        Connect(2, "Vive Controller", "LHR-2");
        string unique = DeviceUtil.getUniqueString(SteamVR_TrackedObject.EIndex.Device1);
        Assert.Equal("Vive Controller-LHR-1", unique);

        SteamVR_Controller.Input(1).connected = false;
        // Once slot 1 is disconnected, no other slot has the same serial, so the lookup must
        // return -1.
        Assert.Equal(-1, DeviceUtil.getDeviceIdFromUniqueString(unique));

        Connect(5, "Vive Controller", "LHR-1");
        Assert.Equal(5, DeviceUtil.getDeviceIdFromUniqueString(unique));
    }
}
