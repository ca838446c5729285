/*
 * Provides the app's launcher activity and a helper that reads assembly metadata. OnCreate first
 * sets static configuration on the shared library's platform classes: the activity, the assembly,
 * the raw resource type, the database naming and the manual file names. It then starts the MAUI
 * base activity and plugins and checks Bluetooth. If Bluetooth is off, Android versions below API
 * 31 get the system enable prompt, and its result comes back through OnActivityResult under
 * BluetoothEnableRequestCode. Newer versions get a dialog that closes the activity.
 * ApplicationInfo's ProductName supplies part of the type name used to locate raw resources.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using FlickerFusionApp.Android;
using LorsaLio.Droid;
using ElroRia;
using Microsoft.Maui;
using Plugin.CurrentActivity;
using System.Globalization;
using System.Collections.Generic;

[assembly: UsesPermission(Android.Manifest.Permission.Bluetooth)]

namespace FlickerFusionApp.Droid
{
    /// <summary>
    /// Each property reads attributes from GetCallingAssembly, so the values describe the assembly
    /// of the code that calls the property. Missing attributes give an empty string rather than an
    /// exception.
    /// </summary>
    public class ApplicationInfo
    {
        public static Version Version
        {
            get { return System.Reflection.Assembly.GetCallingAssembly().GetName().Version; }
        }

        public static string Title
        {
            get
            {
                var customAttributes = System.Reflection.Assembly
                    .GetCallingAssembly()
                    .GetCustomAttributes(typeof(System.Reflection.AssemblyTitleAttribute), false);
                // Title falls back to the executing assembly's CodeBase file name when there is no
                // title attribute or its title is empty. For example, ".../App.dll" gives "App".
                if (customAttributes.Length > 0)
                {
                    var titleAttribute = (System.Reflection.AssemblyTitleAttribute) customAttributes[0];
                    if (titleAttribute.Title.Length > 0)
                    { return titleAttribute.Title; }
                }

                return System.IO.Path.GetFileNameWithoutExtension(
                    System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
            }
        }

        public static string ProductName
        {
            get
            {
                var customAttributes = System.Reflection.Assembly
                    .GetCallingAssembly()
                    .GetCustomAttributes(typeof(System.Reflection.AssemblyProductAttribute), false);
                return customAttributes.Length == 0 
                    ? string.Empty : ((System.Reflection.AssemblyProductAttribute) customAttributes[0]).Product;
            }
        }

        public static string Description
        {
            get
            {
                var customAttributes = System.Reflection.Assembly
                    .GetCallingAssembly()
                    .GetCustomAttributes(typeof(System.Reflection.AssemblyDescriptionAttribute), false);
                return customAttributes.Length == 0
                    ? string.Empty
                    : ((System.Reflection.AssemblyDescriptionAttribute) customAttributes[0]).Description;
            }
        }

        public static string CopyrightHolder
        {
            get
            {
                var customAttributes = System.Reflection.Assembly
                    .GetCallingAssembly()
                    .GetCustomAttributes(typeof(System.Reflection.AssemblyCopyrightAttribute), false);
                return customAttributes.Length == 0
                    ? string.Empty
                    : ((System.Reflection.AssemblyCopyrightAttribute) customAttributes[0]).Copyright;
            }
        }

        public static string CompanyName
        {
            get
            {
                var customAttributes = System.Reflection.Assembly
                    .GetCallingAssembly()
                    .GetCustomAttributes(typeof(System.Reflection.AssemblyCompanyAttribute), false);
                return customAttributes.Length == 0
                    ? string.Empty
                    : ((System.Reflection.AssemblyCompanyAttribute) customAttributes[0]).Company;
            }
        }
    }


    [Activity(Theme = "@style/MainTheme", MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : MauiAppCompatActivity
    {
        /// <summary>
        /// Links the enable-Bluetooth request started in OnCreate to its result in
        /// OnActivityResult.
        /// </summary>
        const int BluetoothEnableRequestCode = 1;

        /// <summary>
        /// This is async void because it overrides a void method. Android's default back behaviour
        /// runs only when the shared helper reports that it did not handle the press.
        /// </summary>
        public override async void OnBackPressed()
        {
            bool handled = await AppMainPageHelper.Instance.HandleHardwareBackPress();
            if (!handled)
            { base.OnBackPressed(); }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] global::Android.Content.PM.Permission[] grantResults)
        {
            // Passes permission results to MAUI's platform layer so that its pending permission
            // requests can finish.
            Microsoft.Maui.ApplicationModel.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnCreate(Bundle bundle)
        {
            // New threads without an explicit culture format numbers and dates as en-US, whatever
            // the device locale is.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-US");

            // These statics are set before base.OnCreate, so shared code that runs while the MAUI
            // window is being created can already read them.
            DroidAppSpecific.MainActivity = this;
            LorsaLio.Droid.ApplicationSpecific.ExecutingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            LorsaLio.Droid.ApplicationSpecific.MainActivity = this;
            // Builds a nested-type name from ProductName. For example, product "X" gives
            // "X.Resource+Raw", meaning the Raw class inside X.Resource. If no such type exists,
            // as with an empty ProductName, GetType returns null.
            LorsaLio.Droid.ApplicationSpecific.RawResourceType = System.Reflection.Assembly.GetExecutingAssembly().GetType(FlickerFusionApp.Droid.ApplicationInfo.ProductName + ".Resource+Raw");
            ApplicationSpecific.DatabaseNameBase = "FlickerFusionAppDatabase";
            ApplicationSpecific.DatabaseNameExtension = ".db3";
            ApplicationSpecific.CurrentManualName = "FlickerFusionManual_Android_v11.13.19.pdf";
            // An empty list means there are no earlier manual file names to handle.
            ApplicationSpecific.OldManualNames = new List<string>();
            ApplicationSpecific.FileProviderSuffix = "fileprovider";

            base.OnCreate(bundle);

            // Both plugins need the activity and bundle, so they are initialised after the base
            // activity is created.
            CrossCurrentActivity.Current.Init(this, bundle);
            Microsoft.Maui.ApplicationModel.Platform.Init(this, bundle);
            var adapter = global::Android.Bluetooth.BluetoothAdapter.DefaultAdapter;
            // A phone without Bluetooth has no default adapter.
            if (adapter != null && !adapter.IsEnabled)
            {
                // API level 31 is Android 12. Below it, the system enable prompt is started here,
                // and the user's choice arrives in OnActivityResult.
                if ((int)Build.VERSION.SdkInt < 31)
                {
                    global::Android.Content.Intent enableBluetooth = new global::Android.Content.Intent(
                        global::Android.Bluetooth.BluetoothAdapter.ActionRequestEnable);
                    StartActivityForResult(enableBluetooth, BluetoothEnableRequestCode);
                }
                else
                {
                    // On API 31 and later no system prompt is started. Pressing OK closes the
                    // activity, leaving Bluetooth for the user to turn on in settings.
                    new global::Android.App.AlertDialog.Builder(this)
                        .SetPositiveButton("OK", (sender, args) =>
                        {
                            Finish();
                        })
                        .SetTitle("Enable Bluetooth")
                        .SetMessage("Go to mobile device settings and enable Bluetooth")
                        .Show();
                }
            }
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, global::Android.Content.Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Any result other than Ok for the Bluetooth request, such as the user refusing, shows
            // a notice. Pressing OK on it finishes the activity. Other request codes pass through
            // untouched.
            if (requestCode == BluetoothEnableRequestCode && resultCode != Result.Ok)
            {
                new global::Android.App.AlertDialog.Builder(this)
                    .SetPositiveButton("OK", (sender, args) =>
                    {
                        Finish();
                    })
                    .SetMessage("App will not work unless Bluetooth is enabled.")
                    .Show();
            }
        }
    }
}
