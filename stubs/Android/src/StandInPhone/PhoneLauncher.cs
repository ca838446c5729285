// Stands in for the Android platform: what Android does when the user starts the app (create the
// application object, then the launcher activity), and the hardware back key.
using System;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.OS;
using Android.Runtime;

namespace StandInPhone
{
    public static class PhoneLauncher
    {
        public static Activity Activity { get; private set; }

        /// <summary>True once the activity has finished (the app closed).</summary>
        public static bool Closed => Activity == null || Activity.IsFinishing;

        /// <summary>
        /// Starts the app of the Android head assembly on the phone's main thread: constructs its
        /// [Application] class and runs OnCreate, then constructs its MainLauncher activity and
        /// runs OnCreate through Instrumentation.
        /// </summary>
        public static void Start(Assembly androidHead)
        {
            PhoneEssentials.Install();
            PhoneDispatcher main = PhoneDispatcher.Main;
            main.MakeCurrent();
            Type[] types = androidHead.GetTypes();
            Type applicationType = types.Single(t => typeof(Application).IsAssignableFrom(t) && t.GetCustomAttribute<ApplicationAttribute>() != null);
            Type activityType = types.Single(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            main.Invoke(() =>
            {
                var application = (Application)Activator.CreateInstance(applicationType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
                application.OnCreate();
                Activity = (Activity)Activator.CreateInstance(activityType);
                new Instrumentation().CallActivityOnCreate(Activity, new Bundle());
            });
            main.WaitUntilIdle();
        }

        /// <summary>The hardware back key.</summary>
        public static void Back()
        {
            PhoneDispatcher.Main.Invoke(() => Activity.OnBackPressed());
        }
    }
}
