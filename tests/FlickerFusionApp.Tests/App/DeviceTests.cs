/*
 * Checks the app's flicker-device manager and view models against a scripted device layer. Each
 * test resets the shared links and builds the device list page. It then drives selection, status
 * notifications and raw device messages through Devices, and checks connection state, navigation
 * and decoded frequencies. DevicePayloadTests separately checks the start payload bytes and the
 * database-string round trips of the task and stimulus enums.
 */
using ElroRia;
using FlickerFusionApp.Devices;
using FlickerFusionApp.Tasks.AdaptiveTask;
using FlickerFusionApp.Tasks.SimpleTask;
using FlickerFusionApp.Tests.LorsaLioTests;
using Xunit;
using Status = ElroRia.DevComPassthroughStatusNotification;

namespace FlickerFusionApp.Tests.AppTests;

[Collection("LorsaLio")]
public class DeviceFrameworkTests
{
    /// <summary>
    /// Shared by every test; the constructor's DropAll keeps one test's links from carrying into
    /// the next.
    /// </summary>
    private static readonly TestDevComManager Devices = AppTestPlatform.Devices;

    private readonly FlickerFusionDeviceManager manager;

    private readonly NavigationPage navigationPage = AppTestPlatform.ShowApp();

    public DeviceFrameworkTests()
    {
        // xUnit makes a new instance per test, so this runs before each test; the manager comes
        // from the DeviceManager singleton the app itself uses.
        manager = DeviceManager.Instance.FlickerFusionManager;
        Devices.DropAll();
    }

    /// <summary>The list page's two paired family devices, each given a link.</summary>
    private (FlickerFusionViewModel First, FlickerFusionViewModel Second) ConnectBoth()
    {
        // Building the list page fills PairedDevices; the casts and indexes below need at least
        // two paired FlickerFusionViewModel entries.
        manager.CreatePageProperties().CreatePage(manager);
        var first = (FlickerFusionViewModel)manager.PairedDevices[0];
        var second = (FlickerFusionViewModel)manager.PairedDevices[1];
        first.ConnectDevice();
        second.ConnectDevice();
        return (first, second);
    }

    [Fact]
    public void SelectingAListedDeviceRaisesDeviceSelectedOnceConnectsItAndClosesTheList()
    {
        var raised = 0;
        manager.DeviceSelected += (sender, e) => raised++;

        // Two rounds show that a second selection raises the event again and links the other
        // device, so the count equals round each time.
        for (var round = 1; round <= 2; round++)
        {
            manager.SelectAndConnect();
            Assert.IsType<Pages.DeviceListPage.DeviceListPage>(navigationPage.CurrentPage);
            Assert.Equal(new[] { "12022ABC", "FF 12021 proto" }, manager.PairedDevices.Select(device => device.SerialString));
            var connects = Devices.Links.Count;

            // Assigning NewlySelectedDevice, as a tap in the list does, raises DeviceSelected,
            // opens one link to that device's address and makes it current.
            manager.NewlySelectedDevice = manager.PairedDevices[round - 1];

            Assert.Equal(round, raised);
            Assert.Equal(connects + 1, Devices.Links.Count);
            Assert.Equal(manager.PairedDevices[round - 1].BluetoothDevice.Address, Devices.Links[^1].Address);
            Assert.Same(manager.NewlySelectedDevice, manager.CurrentSelectedDevice);
            // The list closes after the connect, so the test waits until only the subjects page is
            // left on the stack.
            TestPlatform.WaitUntil(() => navigationPage.Navigation.NavigationStack.Count == 1);
            Assert.IsType<Pages.ManageSubjectsPage.ManageSubjectsPage>(navigationPage.CurrentPage);
        }
    }

    [Fact]
    public void StatusForADevicesKeyConnectsThatDeviceAndADisconnectDoesNot()
    {
        var (first, second) = ConnectBoth();

        // Status is matched by device key: a discovery for the first device's key connects it and
        // leaves the second untouched.
        Devices.Raise(Status.GetDiscovered(Devices.KeyOf(first.BluetoothDevice.Address), "12022ABC", "12022ABC"));

        Assert.True(first.IsConnected);
        Assert.Equal("Connected", first.ConnectionStatus);
        Assert.False(second.IsConnected);

        // On a connected device the connect command disconnects it; a later connection
        // notification carrying true reconnects it.
        first.DeviceConnectCommand.Execute(null);

        Assert.False(first.IsConnected);
        Assert.Equal("Disconnected", first.ConnectionStatus);

        Devices.Raise(Status.GetConnection(Devices.KeyOf(first.BluetoothDevice.Address), "12022ABC", "12022ABC", true));

        Assert.True(first.IsConnected);
        Assert.Equal("Connected", first.ConnectionStatus);
    }

    [Fact]
    public void AMessageReachesItsDevicesHandlerAndTargetUpdatesCountOnlyWhileFlashing()
    {
        var (first, second) = ConnectBoth();
        var key = Devices.KeyOf(second.BluetoothDevice.Address);
        Devices.Raise(Status.GetDiscovered(Devices.KeyOf(first.BluetoothDevice.Address), "12022ABC", "12022ABC"));
        Devices.Raise(Status.GetDiscovered(key, "12021", "FF 12021 proto"));
        // Cleared so the check below shows the second device's message did not reach the first.
        first.LatestFrequency = null;
        ButtonPressedEventArgs press = null;
        second.ButtonPressed += (sender, e) => press = e;

        // Payload: a button byte, then a big-endian count of 0.0149 Hz steps; 0x0834 = 2100, and
        // 2100 × 0.0149 = 31.29 Hz.
        Devices.Receive(key, (int)DevComPassMessages.ButtonPress, 2, 0x08, 0x34);

        Assert.Equal(31.29, second.LatestFrequency.Value, 3);
        Assert.Equal(ButtonPressEnum.FusionOrIncrease, press.ButtonPressed);
        Assert.Null(first.LatestFrequency);

        // A target update before flashing starts is ignored, so the reading stays at 31.29.
        Devices.Receive(key, (int)DevComPassMessages.TargetUpdate, 0x08, 0x98);
        Assert.Equal(31.29, second.LatestFrequency.Value, 3);

        second.StartFlashing(new AdaptiveTaskSettings(StimulusEnum.Left, 80, 31.2));
        Assert.Equal((key, (int)DevComPassMessages.StartFlash), (Devices.Sent[^1].Key, Devices.Sent[^1].Id));
        // Once flashing, the same message is applied: 0x0898 = 2200, and 2200 × 0.0149 = 32.78 Hz.
        Devices.Receive(key, (int)DevComPassMessages.TargetUpdate, 0x08, 0x98);

        Assert.Equal(32.78, second.LatestFrequency.Value, 3);
    }
}

public class DevicePayloadTests
{
    [Fact]
    public void StartFlashAndTaskStartPayloads()
    {
        // Bytes: stimulus code (1 for Left, 3 for Coincident), luminance, frequency in tenths of a
        // hertz big-endian (31.2 → 312 = 0x0138; 45.04 → 450 = 0x01C2), then 0 for a flash or the
        // sweep rate for a simple task.
        Assert.Equal(new byte[] { 1, 80, 0x01, 0x38, 0 }, PayloadCreator.PayloadForFlashSettings(new AdaptiveTaskSettings(StimulusEnum.Left, 80, 31.2)));
        Assert.Equal(new byte[] { 3, 100, 0x01, 0xC2, 4 }, PayloadCreator.PayloadForSimpleTestSettings(new SimpleTaskSettings(TaskTypes.SimpleFusion, StimulusEnum.Coincident, 100, SweepRateEnum.Four, 45.04)));
    }

    [Fact]
    public void TaskTypeAndStimulusDatabaseStringsRoundTrip()
    {
        // Each enum value must come back unchanged from its database string.
        Assert.All(Enum.GetValues<TaskTypes>(), type => Assert.Equal(type, TaskTypesEnumHelper.GetTaskTypeForDatabaseString(TaskTypesEnumHelper.GetDatabaseStringForTaskType(type))));
        Assert.All(Enum.GetValues<StimulusEnum>(), stimulus => Assert.Equal(stimulus, StimulusEnumHelper.GetStimulusForDatabaseString(StimulusEnumHelper.GetDatabaseStringForStimulus(stimulus))));
        Assert.Equal("Self Control", TaskTypesEnumHelper.GetHumanReadableStringForDatabaseString("SelfControl"));
    }
}
