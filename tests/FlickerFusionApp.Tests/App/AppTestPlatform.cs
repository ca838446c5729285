// Test-only wiring of the app on the test platform of the LorsaLio tests: one SQLite file for the
// whole run (made current again by Init: the app's repositories read the current one), a test
// IDevComMobileManager in DependencyService before DeviceManager.Instance is first built, and the
// App as the current application so its resources are found.
using ElroRia;
using System.Reflection;
using FlickerFusionApp.Database;
using FlickerFusionApp.Devices;
using FlickerFusionApp.Tests.LorsaLioTests;
using LorsaLio.Controls;
using LorsaLio.Data;
using SQLite;

namespace FlickerFusionApp.Tests.AppTests;

public static class AppTestPlatform
{
    public static readonly TestDevComManager Devices = new();

    private static readonly TestSQLite Database = new(Path.Combine(Path.GetTempPath(), $"flickerfusion-{Guid.NewGuid():N}.db3"));

    public static App App { get; private set; }

    /// <summary>Makes this run's database, device manager and App current again (other tests replace them).</summary>
    public static void Init()
    {
        TestPlatform.Init();
        DependencyService.RegisterSingleton<ISQLite>(Database);
        DependencyService.RegisterSingleton<IDevComMobileManager>(Devices);
        DependencyService.RegisterSingleton<IScreenSize>(new TestScreen());
        // A hub that another test (an app started on the phone) built on the phone's manager is dropped.
        var hub = typeof(DeviceManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);
        if ((hub.GetValue(null) as DeviceManager)?.CommunicationManager is { } manager && manager != Devices)
        {
            hub.SetValue(null, null);
        }
        DataHelpers.ClearConnection();
        AppDatabaseHelper.CreateDatabaseIfNeeded().Wait();
        App ??= new App();
        Application.Current = App;
    }

    /// <summary>Builds a new App's window and gives it and its pages test handlers, as a platform shows it.</summary>
    public static NavigationPage ShowApp()
    {
        Init();
        App = new App();
        var window = (Window)((IApplication)App).CreateWindow(null);
        var context = new MauiContext(new ServiceCollection().BuildServiceProvider());
        var navigationPage = (NavigationPage)window.Page;
        window.Handler = new TestHandler(context);
        navigationPage.Handler = new TestHandler(context);
        navigationPage.CurrentPage.Handler = new TestHandler(context);
        return navigationPage;
    }

    internal sealed class TestScreen : IScreenSize
    {
        public double Width => 400;

        public double Height => 800;
    }

    internal sealed class TestSQLite(string path) : ISQLite
    {
        private readonly SQLiteConnection connection = new(path);

        public string DatabaseFullPath => path;

        public Task<SQLiteConnection> GetConnection() => Task.FromResult(connection);

        public Task<SQLiteConnection> GetExternalConnectionIfPresent() => Task.FromResult<SQLiteConnection>(null);

        public Task<List<string>> CopyForEmailing(string tabletAndDateString) => throw new NotSupportedException();

        public Task RestoreBackupDatabase(List<string> backupFileFullPath) => throw new NotSupportedException();

        public void ClearConnection()
        {
        }

        public int DeleteExternalDatabaseCopies() => throw new NotSupportedException();

        public void DeleteDatabase() => throw new NotSupportedException();
    }
}

/// <summary>A phone's device manager without Bluetooth: it records what the app asks and raises what a test says.</summary>
public sealed class TestDevComManager : IDevComMobileManager
{
    private int nextKey = 1;

    public List<MobileBluetoothDevice> Paired { get; } = new()
    {
        new MobileBluetoothDevice("00:12:02:2A:BC:01", "12022ABC", true, false),
        new MobileBluetoothDevice("00:12:02:1A:BC:02", "FF 12021 proto", true, false),
        new MobileBluetoothDevice("00:AA:BB:CC:DD:03", "Headphones", true, false),
    };

    /// <summary>Address and key of each link the app opened, in order.</summary>
    public List<(string Address, int Key)> Links { get; } = new();

    public List<(int Key, int Id, byte[] Payload)> Sent { get; } = new();

    public event DevComManagerCore.DcReceiveMessage ReceiveMessage;

    public event DevComManagerCore.DcDeviceStatusNotification DeviceStatusNotification;

    public event DevComManagerCore.DcExceptionNotification ExceptionNotification;

    public event EventHandler<MobileBluetoothDevice> DeviceDiscovered;

    public event EventHandler DiscoveryFinished;

    public bool IsBluetoothEnabled => true;

    public bool IsDiscovering => false;

    public void Start()
    {
    }

    public void Stop()
    {
    }

    public bool SendMessage(int deviceKey, int messageId, DevComManagerCore.AcknowledgementHandling ackHandle, params byte[] payloadBytes)
    {
        Sent.Add((deviceKey, messageId, payloadBytes ?? Array.Empty<byte>()));
        return true;
    }

    public bool GetConnectionState(int deviceKey) => Links.Any(link => link.Key == deviceKey);

    public string GetSerialNumber(int deviceKey) => null;

    public IEnumerable<MobileBluetoothDevice> GetPairedDevices() => Paired;

    public void StartDiscover()
    {
    }

    public void CancelDiscover() => DiscoveryFinished?.Invoke(this, EventArgs.Empty);

    public int Connect(string address)
    {
        Links.Add((address, nextKey));
        return nextKey++;
    }

    public int KeyOf(string address) => Links.Last(link => link.Address == address).Key;

    /// <summary>Every link reports Disconnected, as when the phone's Bluetooth goes off.</summary>
    public void DropAll() => Links.ForEach(link => Disconnect(link.Key));

    public void Disconnect(int deviceKey) => Raise(DevComPassthroughStatusNotification.GetConnection(deviceKey, null, null, false));

    public void Raise(DevComPassthroughStatusNotification notification) => DeviceStatusNotification?.Invoke(this, notification);

    public void Receive(int deviceKey, int messageType, params byte[] payload) => ReceiveMessage?.Invoke(this, new DevComPassthroughMessage(new Message(deviceKey, messageType, payload)));

    private sealed record Message(int DeviceKey, int MessageType, byte[] Payload) : IDevComDataMessage
    {
        public string DeviceSerial => null;

        public DevComPacketDataMessage.DataTypes DataType => default;
    }
}
