// Test-only platform layer for MAUI on plain net10.0 (no Android/iOS): a dispatcher that runs
// actions inline (timers on System.Threading.Timer), handlers that make pages, the navigation page
// and the window count as shown (the navigation page's handler finishes each push and pop at once),
// and alert answers given through MAUI's keyed delegate "Microsoft.Maui.Controls.DisplayAlert".
// The handlers are the stand-in phone's.
global using TestHandler = StandInPhone.PhoneHandler;
using System.Collections.Concurrent;
using LorsaLio.ContactSupport;
using LorsaLio.NotificationService;
using Microsoft.Maui.Controls.Internals;
using Xunit;

namespace FlickerFusionApp.Tests.LorsaLioTests;

/// <summary>MAUI's static state (application, dispatcher, DependencyService) is shared: these tests run alone.</summary>
[CollectionDefinition("LorsaLio", DisableParallelization = true)]
public class LorsaLioCollection
{
}

public static class TestPlatform
{
    /// <summary>Answers for the next alerts (true = accept); an alert with no answer queued is cancelled.</summary>
    public static readonly ConcurrentQueue<bool> AlertAnswers = new();

    public static readonly List<string> Alerts = new();

    public static readonly List<string> Notifications = new();

    /// <summary>Installs this platform again, as the stand-in phone's tests install their own.</summary>
    public static void Init()
    {
        DispatcherProvider.SetCurrent(new InlineDispatcher());
        DependencyService.RegisterSingleton<INotificationService>(new TestNotificationService());
        DependencyService.RegisterSingleton<IApplicationInformation>(new TestApplicationInformation());
        DependencyService.RegisterSingleton<IVerifyInternetConnection>(new TestInternetConnection());
        // The app keeps the notification service it first found; a phone test may have left the phone's.
        typeof(LorsaLio.ApplicationHelpers).GetField("notificationService", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
    }

    /// <summary>Shows the page as the window's page of a new application, as a platform would at start.</summary>
    public static Window Show(Page page)
    {
        var services = new ServiceCollection();
        services.AddKeyedSingleton<Func<Page, AlertArguments, Task<bool>>>("Microsoft.Maui.Controls.DisplayAlert", (provider, key) => (sender, arguments) =>
        {
            lock (Alerts)
            {
                Alerts.Add(arguments.Message);
            }
            return Task.FromResult(AlertAnswers.TryDequeue(out var answer) && answer);
        });
        var context = new MauiContext(services.BuildServiceProvider());
        var window = new Window(page) { Handler = new TestHandler(context) };
        page.Handler = new TestHandler(context);
        if (page is NavigationPage navigationPage)
        {
            navigationPage.CurrentPage.Handler = new TestHandler(context);
        }
        ((IApplication)new TestApplication(window)).CreateWindow(null);
        return window;
    }

    /// <summary>Waits for work that an async void handler finishes on another thread.</summary>
    public static void WaitUntil(Func<bool> condition)
    {
        SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(5));
    }

    private sealed class TestApplication(Window window) : Application
    {
        protected override Window CreateWindow(IActivationState activationState) => window;
    }

    private sealed class TestNotificationService : INotificationService
    {
        public void NotifyUser(string message, bool longMessage = false, bool useSnackbarOnAndroid = false)
        {
            lock (Notifications)
            {
                Notifications.Add(message);
            }
        }
    }

    private sealed class TestApplicationInformation : IApplicationInformation
    {
        public string ProductName => "FlickerFusionApp";

        public string ProductVersion => "1.0";

        public string PlatformTag => "Test";
    }

    private sealed class TestInternetConnection : IVerifyInternetConnection
    {
        public bool IsInternetConnected => true;
    }
}

/// <summary>Runs dispatched actions on the calling thread; delayed actions and timers run on the thread pool.</summary>
public sealed class InlineDispatcher : IDispatcher, IDispatcherProvider
{
    public bool IsDispatchRequired => false;

    public IDispatcher GetForCurrentThread() => this;

    public bool Dispatch(Action action)
    {
        action();
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        var timer = new ThreadingDispatcherTimer { Interval = delay, IsRepeating = false };
        timer.Tick += (sender, e) => action();
        timer.Start();
        return true;
    }

    public IDispatcherTimer CreateTimer() => new ThreadingDispatcherTimer();

    private sealed class ThreadingDispatcherTimer : IDispatcherTimer
    {
        /// <summary>Keeps running timers from being collected.</summary>
        private static readonly ConcurrentDictionary<ThreadingDispatcherTimer, bool> Running = new();

        private Timer timer;

        public TimeSpan Interval { get; set; }

        public bool IsRepeating { get; set; } = true;

        public bool IsRunning => timer != null;

        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            Running[this] = true;
            timer = new Timer(state =>
            {
                if (!IsRepeating)
                {
                    Stop();
                }
                Tick?.Invoke(this, EventArgs.Empty);
            }, null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
            Running.TryRemove(this, out _);
        }
    }
}
