// Stands in for the Android platform: MAUI's Android-only types (MauiApplication,
// MauiAppCompatActivity, the Android members of Platform).
using System;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using AndroidX.AppCompat.App;
using Microsoft.Maui.Hosting;
using AndroidActivity = Android.App.Activity;

namespace Microsoft.Maui
{
    public abstract class MauiApplication : Android.App.Application
    {
        protected MauiApplication(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
        {
        }

        public static MauiApplication Current { get; private set; }

        /// <summary>Builds the MAUI app, as Android's start of the application does.</summary>
        public override void OnCreate()
        {
            Current = this;
            StandInPhone.PhoneWindow.AttachApplication(CreateMauiApp().Services);
            base.OnCreate();
        }

        protected abstract MauiApp CreateMauiApp();
    }

    public class MauiAppCompatActivity : AppCompatActivity
    {
        /// <summary>Creates the MAUI window from the application and shows its page.</summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            StandInPhone.PhoneWindow.Create(this);
        }
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    public static class PlatformAndroidMembers
    {
        private static AndroidActivity currentActivity;

        extension(Platform)
        {
            public static AndroidActivity CurrentActivity => currentActivity;

            public static void Init(AndroidActivity activity, Bundle bundle)
            {
                currentActivity = activity;
            }

            /// <summary>
            /// Completes MAUI permission requests waiting for the user's answer. The stand-in phone
            /// answers requests when they are made, so none is ever waiting here.
            /// </summary>
            public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
            {
            }
        }
    }
}
