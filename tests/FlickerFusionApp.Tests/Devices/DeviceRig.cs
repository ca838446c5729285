// Test-only wiring: the app's window on the test platform, the flicker device stand-in paired on the
// stand-in phone, and DevComManagerDroid as the app's IDevComMobileManager (as MainApplication
// registers it) under a fresh DeviceManager.Instance. One SQLite file serves the whole run.
using System.Reflection;
using ElroRia;
using FlickerFusionApp.Database;
using FlickerFusionApp.Devices;
using FlickerFusionApp.Tests.LorsaLioTests;
using FlickerFusionDeviceStandIn;
using LorsaLio.Controls;
using LorsaLio.Data;
using Microsoft.Maui.Controls.Internals;
using SQLite;
using StandInPhone;

namespace FlickerFusionApp.Tests.DeviceTests;

public sealed class DeviceRig : IDisposable
{
    private static readonly FieldInfo Singleton = typeof(DeviceManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);

    private static readonly AppTests.AppTestPlatform.TestSQLite Database = new(Path.Combine(Path.GetTempPath(), $"ffa-tasks-{Guid.NewGuid():N}.db3"));

    private static int devices;

    private readonly DevComManagerDroid manager = new();

    private readonly PhoneBluetoothDevice paired;

    static DeviceRig()
    {
        // Runners, link workers and the device's timers share the pool; on two cores it would grow too slowly.
        ThreadPool.SetMinThreads(32, 32);
    }

    public DeviceRig()
    {
        TestPlatform.Init();
        lock (TestPlatform.Notifications)
        {
            TestPlatform.Notifications.Clear();
        }
        // Essentials' MainThread: whichever thread asks counts as the main thread and runs the work at once.
        typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
            .Invoke(null, [(Func<bool>)(() => true), (Action<Action>)(action => action())]);
        // The app's repositories read the current shared connection: every rig makes this one current.
        DependencyService.RegisterSingleton<ISQLite>(Database);
        DataHelpers.ClearConnection();
        AppDatabaseHelper.CreateDatabaseIfNeeded().Wait();
        if (DependencyService.Get<IScreenSize>() == null)
        {
            DependencyService.RegisterSingleton<IScreenSize>(new AppTests.AppTestPlatform.TestScreen());
        }

        Device = new FlickerFusionDevice(address: $"00:12:02:2A:CD:{Interlocked.Increment(ref devices):X2}");
        paired = new PhoneBluetoothDevice(Device.Name, Device.Address, true, Device.Connect);
        lock (PhoneState.BluetoothDevices)
        {
            PhoneState.BluetoothDevices.Add(paired);
        }
        PhoneState.Reported += Reported;
        DependencyService.RegisterSingleton<IDevComMobileManager>(manager);
        Singleton.SetValue(null, null);

        var app = new App();
        Application.Current = app;
        var window = (Window)((IApplication)app).CreateWindow(null);
        Navigation = (NavigationPage)window.Page;
        var services = new ServiceCollection();
        services.AddKeyedSingleton<Func<Page, AlertArguments, Task<bool>>>("Microsoft.Maui.Controls.DisplayAlert", (provider, key) => (sender, arguments) =>
        {
            Tell(arguments.Title);
            return Task.FromResult(TestPlatform.AlertAnswers.TryDequeue(out var answer) && answer);
        });
        var context = new MauiContext(services.BuildServiceProvider());
        window.Handler = new TestHandler(context);
        Navigation.Handler = new TestHandler(context);
        Navigation.CurrentPage.Handler = new TestHandler(context);
    }

    public FlickerFusionDevice Device { get; }

    public NavigationPage Navigation { get; }

    /// <summary>Toasts and alert titles the user was shown, in order.</summary>
    public List<string> Told { get; } = new();

    public FlickerFusionDeviceManager FlickerFusionManager => DeviceManager.Instance.FlickerFusionManager;

    public FlickerFusionViewModel Connected => DeviceManager.Instance.FlickerFusionDevice;

    public bool WasTold(string text)
    {
        lock (Told)
        {
            lock (TestPlatform.Notifications)
            {
                return Told.Contains(text) || TestPlatform.Notifications.Contains(text);
            }
        }
    }

    /// <summary>Selects the paired device in the list page as the user does; the page closes once connected.
    /// Storing the device is the connect handling's last step, so waiting for it waits for the whole handling.</summary>
    public FlickerFusionViewModel SelectAndConnect()
    {
        FlickerFusionManager.SelectAndConnect();
        FlickerFusionManager.NewlySelectedDevice = FlickerFusionManager.PairedDevices.Single(device => device.BluetoothDevice.Address == Device.Address);
        Xunit.Assert.True(Until(() => Connected?.IsConnected == true && Connected.StoredDeviceId > 0 && Navigation.CurrentPage is not Pages.DeviceListPage.DeviceListPage));
        return Connected;
    }

    /// <summary>Executes a command as a tap well apart from the last one (commands drop repeats within a second).</summary>
    public static void Tap(System.Windows.Input.ICommand command)
    {
        LorsaLio.ApplicationHelpers.CheckForMultiplePresses(Guid.NewGuid().ToString());
        command.Execute(null);
    }

    public static bool Until(Func<bool> condition, int seconds = 8) => SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(seconds));

    public void Dispose()
    {
        PhoneState.Reported -= Reported;
        manager.Stop();
        lock (PhoneState.BluetoothDevices)
        {
            PhoneState.BluetoothDevices.Remove(paired);
        }
        Singleton.SetValue(null, null);
        // An error the app caught (e.g. on the device's thread) opens Contact Support.
        Xunit.Assert.DoesNotContain(Navigation.Navigation.NavigationStack, page => page is Pages.ContactSupportPage);
    }

    private void Reported(string kind, string text) => Tell(text);

    private void Tell(string text)
    {
        lock (Told)
        {
            Told.Add(text);
        }
    }
}
