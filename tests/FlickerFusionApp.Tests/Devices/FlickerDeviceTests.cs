/*
 * Runs the app's device classes against the device and phone that DeviceRig pairs, with a fresh
 * rig for each test that is disposed after it. Tests select and connect as a user would, then
 * check stored devices, confirmation alerts and the flash rate the device reports back.
 */
using FlickerFusionApp.Database.Repositories;
using FlickerFusionApp.Devices;
using FlickerFusionApp.Pages.ManualControlPage;
using FlickerFusionApp.Tests.LorsaLioTests;
using Xunit;

namespace FlickerFusionApp.Tests.DeviceTests;

/// <summary>The app's device classes with DevComManagerDroid and the device stand-in on the phone.</summary>
[Collection("LorsaLio")]
public sealed class FlickerDeviceTests : IDisposable
{
    /// <summary>
    /// A new rig per test gives each test a device with its own address and a reset DeviceManager
    /// singleton.
    /// </summary>
    private readonly DeviceRig rig = new();

    public void Dispose() => rig.Dispose();

    /// <summary>The frequency the app decodes from the device's report of a rate (counts of 0.0149 Hz).</summary>
    private static double Reported(double hz) => 0.0149 * Math.Round(hz / 0.0149);

    [Fact]
    public void SelectingThePairedDeviceConnectsItStoresItAndClosesTheList()
    {
        var device = rig.SelectAndConnect();

        Assert.Equal(("12022ABC", "Connected"), (device.SerialString, device.ConnectionStatus));
        Assert.True(rig.Device.IsLinked);
        Assert.Contains(StoredDeviceRepository.Instance.GetAll(), stored => (stored.DeviceAddress, stored.DeviceSerialNumber) == (rig.Device.Address, "12022ABC"));
        // Selecting again while connected only tells the user Already Connected.
        rig.FlickerFusionManager.SelectAndConnect();
        Assert.True(rig.WasTold("Already Connected"));

        // The next start preselects the most recently stored device, not connected.
        var restarted = new FlickerFusionDeviceManager();
        // A new manager reading stored devices picks the stored serial but does not connect it.
        restarted.SetToStoredDevice();
        Assert.Equal(("12022ABC", false), (restarted.CurrentSelectedDevice.SerialString, restarted.CurrentSelectedDevice.IsConnected));
    }

    [Fact]
    public void ConnectButtonExplainsWithoutADeviceAndDisconnectsOnlyAfterConfirming()
    {
        // Tap spaces taps apart so the repeat guard keeps them; with nothing selected the button
        // only explains.
        DeviceRig.Tap(rig.FlickerFusionManager.DeviceConnectCommandPassthrough);
        Assert.True(rig.WasTold("No Device Selected"));

        var device = rig.SelectAndConnect();
        // Each queued answer is used by the next alert: false keeps the link, true disconnects, so
        // Confirm Disconnect is asked twice in all.
        TestPlatform.AlertAnswers.Enqueue(false);
        DeviceRig.Tap(rig.FlickerFusionManager.DeviceConnectCommandPassthrough);
        Assert.True(device.IsConnected && rig.Device.IsLinked);

        TestPlatform.AlertAnswers.Enqueue(true);
        DeviceRig.Tap(rig.FlickerFusionManager.DeviceConnectCommandPassthrough);
        Assert.True(DeviceRig.Until(() => device.ConnectionStatus == "Disconnected" && !rig.Device.IsLinked));
        Assert.False(device.IsConnected);
        Assert.Equal(2, rig.Told.Count(told => told == "Confirm Disconnect"));
    }

    [Fact]
    public void ManualControlStartsChangesAndStopsTheDevicesFlashing()
    {
        var manual = new ManualControlViewModel();
        DeviceRig.Tap(manual.StartFlashingCommand);
        Assert.True(rig.WasTold("Connect device and try again"));
        var device = rig.SelectAndConnect();

        DeviceRig.Tap(manual.StartFlashingCommand);
        // The app starts at 30 Hz, and the reading comes back in 0.0149 Hz steps: 30 / 0.0149 ≈
        // 2013.4 → 2013 → 29.9937 Hz.
        Assert.True(DeviceRig.Until(() => rig.Device.FlashingRateHz == 30 && device.LatestFrequency == Reported(30)));

        // Changing Frequency while flashing retunes the device: 45.5 → 3054 steps → 45.5046 Hz
        // reported.
        manual.Frequency = 45.5;
        Assert.True(DeviceRig.Until(() => rig.Device.FlashingRateHz == 45.5 && device.LatestFrequency == Reported(45.5)));

        DeviceRig.Tap(manual.StopFlashingCommand);
        // Stopping clears both the device's rate and the app's last reading.
        Assert.True(DeviceRig.Until(() => rig.Device.FlashingRateHz == null));
        Assert.Null(device.LatestFrequency);
    }
}
