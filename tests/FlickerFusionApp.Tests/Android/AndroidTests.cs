using ElroRia;
using FlickerFusionApp.Tests.LorsaLioTests;
using FlickerFusionDeviceStandIn;
using LorsaLio.ContactSupport;
using LorsaLio.Controls;
using LorsaLio.Data;
using LorsaLio.Droid;
using LorsaLio.Droid.ContactSupport;
using LorsaLio.Droid.Controls;
using LorsaLio.Droid.Data;
using LorsaLio.Droid.FileOperations;
using LorsaLio.NotificationService;
using LorsaLio.SoundPlayer;
using StandInPhone;
using Xunit;
using Kinds = ElroRia.DevComPassthroughStatusNotification.StatusKinds;
using StorageLocation = LorsaLio.FileOperations.StorageLocation;

namespace FlickerFusionApp.Tests.AndroidTests;

/// <summary>004 and ElroRia.Droid on the stand-in phone, its storage in a temp folder.</summary>
[Collection("LorsaLio")]
public class AndroidTests
{
    /// <summary>
    /// The Guid makes the folder unique to this run, so files left by an earlier run cannot satisfy
    /// the File.Exists checks.
    /// </summary>
    private static readonly string Storage = Path.Combine(Path.GetTempPath(), "ffa-phone-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// A static constructor runs before the first instance is built, so every test already sees
    /// this storage root.
    /// </summary>
    static AndroidTests()
    {
        PhoneState.StorageRoot = Storage;
    }

    /// <summary>
    /// xUnit builds a new instance for each test, so the platform is reset before each one.
    /// </summary>
    public AndroidTests()
    {
        TestPlatform.Init();
    }

    /// <summary>
    /// OnCreate replaces the registrations with the Android implementations. Only the three
    /// services that the shared test platform relies on are saved and registered again afterwards.
    /// </summary>
    [Fact]
    public void MainApplicationRegistersTheAndroidServices()
    {
        // The test platform's services come back afterwards, for the other tests in the collection.
        var notifications = DependencyService.Get<INotificationService>();
        var information = DependencyService.Get<IApplicationInformation>();
        var internet = DependencyService.Get<IVerifyInternetConnection>();
        try
        {
            // The handle and ownership form of the constructor makes the application object
            // without going through Android's own start-up.
            var application = new FlickerFusionApp.Android.MainApplication(IntPtr.Zero, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
            application.OnCreate();
            Assert.IsType<SQLiteAndroid>(Get<ISQLite>());
            Assert.IsType<DevComManagerDroid>(Get<IDevComMobileManager>());
            Assert.IsType<LorsaLio.Droid.SoundPlayer.PlaySoundsAndroid>(Get<IPlaySounds>());
            Assert.IsType<ApplicationInformationAndroid>(Get<IApplicationInformation>());
            Assert.IsType<LorsaLio.Droid.ContactSupport.VerifyInternetConnectionAndroid>(Get<IVerifyInternetConnection>());
            Assert.IsType<ScreenSizeAndroid>(Get<IScreenSize>());
            Assert.IsType<FileOperationsAndroid>(Get<LorsaLio.FileOperations.IFileOperations>());
            Assert.IsType<OpenPdfAndroid>(Get<LorsaLio.FileOperations.IOpenPdf>());
            Assert.IsType<ShowManualAndroid>(Get<LorsaLio.FileOperations.IShowManual>());
            Assert.IsType<LorsaLio.Droid.NotificationService.NotificationServiceAndroid>(Get<INotificationService>());
            Assert.IsType<LorsaLio.Droid.SoundPlayer.TextToSpeechAndroid>(Get<LorsaLio.SoundPlayer.ITextToSpeech>());
        }
        finally
        {
            DependencyService.RegisterSingleton(notifications);
            DependencyService.RegisterSingleton(information);
            DependencyService.RegisterSingleton(internet);
        }
    }

    /// <summary>
    /// Asks DependencyService for a new instance, so the check is on the implementation type that
    /// OnCreate registered.
    /// </summary>
    private static T Get<T>() where T : class => DependencyService.Get<T>(DependencyFetchTarget.NewInstance);

    /// <summary>
    /// The first case uses an assembly that is not the Droid one, so the product name gets the
    /// "-Android" suffix. The second uses the Droid assembly, whose name is kept as it is.
    /// </summary>
    [Theory]
    [InlineData(typeof(CustomEntry), "LorsaLio-Android")]
    [InlineData(typeof(ApplicationInformationAndroid), "LorsaLio.Droid")]
    public void ProductNameGetsAndroidSuffixUnlessNameHasDroid(Type fromAssembly, string expected)
    {
        // ProductName is read from this assembly, so the setting must come before the new
        // ApplicationInformationAndroid.
        ApplicationSpecific.ExecutingAssembly = fromAssembly.Assembly;
        Assert.Equal(expected, new ApplicationInformationAndroid().ProductName);
    }

    [Fact]
    public async Task SqliteOpensOneConnectionToTheDatabaseInThePrivateFolder()
    {
        ApplicationSpecific.DatabaseNameBase = "FlickerFusionAppDatabase";
        ApplicationSpecific.DatabaseNameExtension = ".db3";
        var sqlite = new SQLiteAndroid();
        // Drops a connection cached by an earlier test, so this test opens one under the database
        // name set here.
        sqlite.ClearConnection();
        try
        {
            var first = await sqlite.GetConnection();
            string expected = Path.Combine(Storage, "data", "FlickerFusionAppDatabase.db3");
            Assert.Equal(expected, first.DatabasePath);
            Assert.True(File.Exists(expected));
            // A second SQLiteAndroid returns the same connection object, so the connection is
            // shared and not tied to one instance.
            Assert.Same(first, await new SQLiteAndroid().GetConnection());
        }
        finally
        {
            sqlite.ClearConnection();
        }
    }

    [Fact]
    public async Task FilesAreWrittenReadCopiedZippedAndUnzippedOnThePhone()
    {
        var files = new FileOperationsAndroid();
        // StorageLocation.Internal resolves to Storage/data, and Read returns the text split into
        // lines at "\n".
        files.WriteAllText(StorageLocation.Internal, "notes.txt", "one\ntwo");
        Assert.Equal(new[] { "one", "two" }, files.Read(Path.Combine(Storage, "data", "notes.txt")));

        // CopyFile returns the full path of the copy, which the zip calls below use.
        string copy = await files.CopyFile(Path.Combine(Storage, "data", "notes.txt"), StorageLocation.Internal, "copy.txt");
        Assert.Equal(new[] { "one", "two" }, files.Read(StorageLocation.Internal, "copy.txt"));

        string zip = Path.Combine(Storage, "data", "notes.zip");
        // One missing input makes ZipFiles return false, and the next check shows that no partial
        // archive is left behind.
        Assert.False(files.ZipFiles(new List<string> { copy, Path.Combine(Storage, "missing.txt") }, zip));
        Assert.False(File.Exists(zip));
        // The archive is protected with "secret", and the same password unzips it into a separate
        // folder.
        Assert.True(files.ZipFiles(new List<string> { copy }, zip, "secret"));
        string unzipped = Path.Combine(Storage, "unzipped");
        files.UnzipFile(zip, "secret", unzipped);
        Assert.Equal("one\ntwo", File.ReadAllText(Path.Combine(unzipped, "copy.txt")));
    }

    [Fact]
    public void ExportedRenderersRunOnTheirControls()
    {
        var context = global::Android.App.Application.Context;
        // With ShowLine false the renderer gives the control a plain ColorDrawable background. A
        // default CustomEntry instead keeps a tint list, which is checked next.
        var entry = (CustomEntryRenderer)CompatibilityRenderers.Attach(new CustomEntry { ShowLine = false, Text = "abc" }, context);
        Assert.IsType<global::Android.Graphics.Drawables.ColorDrawable>(entry.Control.Background);
        Assert.NotNull(((CustomEntryRenderer)CompatibilityRenderers.Attach(new CustomEntry(), context)).Control.BackgroundTintList);
        var numeric = CompatibilityRenderers.Attach(new ValidatedNumericCustomEntry(), context);
        // The numeric entry takes signed decimal numbers, as the three InputTypes flags combined
        // here.
        Assert.Equal(global::Android.Text.InputTypes.ClassNumber | global::Android.Text.InputTypes.NumberFlagSigned | global::Android.Text.InputTypes.NumberFlagDecimal,
            Assert.IsType<ValidatedNumericCustomEntryRenderer>(numeric).Control.InputType);
        Assert.IsType<CustomEditorRenderer>(CompatibilityRenderers.Attach(new CustomEditor(), context));
        var picker = Assert.IsType<CustomPickerRenderer>(CompatibilityRenderers.Attach(new CustomPicker(), context));
        Assert.NotNull(picker.Control.BackgroundTintList);
        var datePicker = Assert.IsType<CustomDatePickerRenderer>(CompatibilityRenderers.Attach(new CustomDatePicker(), context));
        Assert.NotNull(datePicker.Control.BackgroundTintList);
    }

    [Fact]
    public void ManagerListsPairedDeviceConnectsIdentifiesAndDisconnects()
    {
        var device = new FlickerFusionDevice(address: "00:12:02:2A:BC:77");
        // Every change to the phone's device list in these tests is made under its lock.
        lock (PhoneState.BluetoothDevices)
        {
            PhoneState.BluetoothDevices.Add(new PhoneBluetoothDevice(device.Name, device.Address, true, device.Connect));
        }
        var kinds = new List<Kinds>();
        var manager = new DevComManagerDroid();
        // The list is locked in the handler and in each wait, because notifications may arrive on
        // another thread while WaitUntil polls.
        manager.DeviceStatusNotification += (s, e) => { lock (kinds) kinds.Add(e.Kind); };
        manager.Start();
        try
        {
            Assert.Contains(manager.GetPairedDevices(), d => d.Address == device.Address && d.Name == "12022ABC" && d.IsBonded);
            // An address that cannot be parsed returns -1 and raises no notification. That is why
            // the expected sequence at the end starts with the Connecting for the ...:99 address.
            Assert.Equal(-1, manager.Connect("not an address"));
            // A well-formed address with no device behind it gives Connecting and then
            // ConnectionFailed.
            manager.Connect("00:12:02:2A:BC:99");
            TestPlatform.WaitUntil(() => { lock (kinds) return kinds.Contains(Kinds.ConnectionFailed); });

            int key = manager.Connect(device.Address);
            TestPlatform.WaitUntil(() => { lock (kinds) return kinds.Contains(Kinds.Discovered); });
            // The serial number can be read once Discovered has been raised for the key.
            Assert.Equal("12022ABC", manager.GetSerialNumber(key));
            Assert.True(manager.GetConnectionState(key));

            manager.Disconnect(key);
            TestPlatform.WaitUntil(() => { lock (kinds) return kinds.Contains(Kinds.Disconnected); });
            // Order matters: failed attempt, successful attempt, then disconnect, five
            // notifications in all.
            Assert.Equal(new[] { Kinds.Connecting, Kinds.ConnectionFailed, Kinds.Connecting, Kinds.Discovered, Kinds.Disconnected }, kinds);
            Assert.False(device.IsLinked);
        }
        finally
        {
            // Stops the manager and empties the device list, so later tests start with no devices.
            manager.Stop();
            lock (PhoneState.BluetoothDevices)
            {
                PhoneState.BluetoothDevices.Clear();
            }
        }
    }

    [Fact]
    public void DiscoveryReportsUnpairedDevicesThenFinishes()
    {
        lock (PhoneState.BluetoothDevices)
        {
            // Not paired (false), and its connect callback returns Stream.Null, because only
            // discovery is exercised.
            PhoneState.BluetoothDevices.Add(new PhoneBluetoothDevice("12022XYZ", "00:12:02:2A:BC:78", false, () => Stream.Null));
        }
        var found = new List<MobileBluetoothDevice>();
        bool finished = false;
        var manager = new DevComManagerDroid();
        manager.DeviceDiscovered += (s, d) => found.Add(d);
        manager.DiscoveryFinished += (s, e) => finished = true;
        try
        {
            Assert.DoesNotContain(manager.GetPairedDevices(), d => d.Name == "12022XYZ");
            manager.StartDiscover();
            // IsDiscovering is already true when StartDiscover returns, while DiscoveryFinished is
            // raised later.
            Assert.True(manager.IsDiscovering);
            TestPlatform.WaitUntil(() => finished);
            Assert.True(finished);
            var device = Assert.Single(found);
            Assert.True(device.Name == "12022XYZ" && device.IsDiscovered && !device.IsBonded);
        }
        finally
        {
            lock (PhoneState.BluetoothDevices)
            {
                PhoneState.BluetoothDevices.Clear();
            }
        }
    }
}
