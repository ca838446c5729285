// Stands in for the Android platform: Android.Content (contexts, intents, broadcasts) and
// Android.Content.PM / Android.Content.Res (package info, assets, resources).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Android.Content.PM;
using Android.Content.Res;
using StandInPhone;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";

        public Context()
        {
        }

        public Context(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        public virtual Context ApplicationContext => Android.App.Application.Context;

        public virtual string PackageName => Android.App.Application.PhonePackageName;

        public virtual ApplicationInfo ApplicationInfo => new ApplicationInfo();

        /// <summary>The app's private folder: data/ of the phone's storage.</summary>
        public virtual Java.IO.File FilesDir => new Java.IO.File(PhoneState.Folder("data"));

        /// <summary>external/ of the phone's storage, or its subfolder of the given type.</summary>
        public virtual Java.IO.File GetExternalFilesDir(string type)
        {
            return new Java.IO.File(type == null ? PhoneState.Folder("external") : PhoneState.Folder("external", type));
        }

        public virtual AssetManager Assets => new AssetManager();

        /// <summary>
        /// Only the connectivity service exists in this stub, and every other name gives null.
        /// Android returns a manager for each of its own service names.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case ConnectivityService:
                    return new Android.Net.ConnectivityManager();
                default:
                    return null;
            }
        }

        /// <summary>The phone opens what the intent asks for; here it shows the intent.</summary>
        public virtual void StartActivity(Intent intent)
        {
            // Unlike Android, this stub never throws. Android throws ActivityNotFoundException
            // when no activity handles the intent, and throws AndroidRuntimeException when a
            // non-activity context starts one without NewTask.
            PhoneState.Report("intent", intent.ToString());
        }

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            Broadcasts.Register(this, receiver, filter);
            return null;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver)
        {
            if (!Broadcasts.Unregister(receiver))
            {
                throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
            }
        }

        public virtual void SendBroadcast(Intent intent)
        {
            Broadcasts.Send(intent);
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> actions = new List<string>();

        public IntentFilter()
        {
        }

        public IntentFilter(string action)
        {
            AddAction(action);
        }

        public void AddAction(string action)
        {
            actions.Add(action);
        }

        public bool HasAction(string action)
        {
            return actions.Contains(action);
        }
    }

    /// <summary>
    /// The phone's broadcast registry. Receivers get broadcasts on the app's main thread (its MAUI
    /// dispatcher) when there is one, else on the sending thread, in the order sent.
    /// </summary>
    internal static class Broadcasts
    {
        private static readonly List<(Context Context, BroadcastReceiver Receiver, IntentFilter Filter)> registered =
            new List<(Context, BroadcastReceiver, IntentFilter)>();

        public static void Register(Context context, BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (registered)
            {
                registered.Add((context, receiver, filter));
            }
        }

        public static bool Unregister(BroadcastReceiver receiver)
        {
            lock (registered)
            {
                return registered.RemoveAll(r => r.Receiver == receiver) > 0;
            }
        }

        public static void Send(Intent intent)
        {
            List<(Context Context, BroadcastReceiver Receiver, IntentFilter Filter)> targets;
            lock (registered)
            {
                targets = registered.FindAll(r => r.Filter.HasAction(intent.Action));
            }

            foreach (var target in targets)
            {
                PhoneLooper.Post(() =>
                {
                    bool stillRegistered;
                    lock (registered)
                    {
                        stillRegistered = registered.Exists(r => r.Receiver == target.Receiver);
                    }

                    if (stillRegistered)
                    {
                        target.Receiver.OnReceive(target.Context, intent);
                    }
                });
            }
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x00000001,
        NewTask = 0x10000000,
        NoHistory = 0x40000000
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        private readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; private set; }

        public string Type { get; private set; }

        /// <summary>
        /// The flags are dropped here, and AddFlags below drops them too. Android stores the flags
        /// on the intent, so they shape how the activity is started.
        /// </summary>
        public Intent SetFlags(ActivityFlags flags)
        {
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent PutExtra(string name, Java.Lang.Object value)
        {
            extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        public Java.Lang.Object GetParcelableExtra(string name)
        {
            return extras.TryGetValue(name, out object value) ? value as Java.Lang.Object : null;
        }

        public string GetStringExtra(string name)
        {
            return extras.TryGetValue(name, out object value) ? value as string : null;
        }

        public static Intent CreateChooser(Intent target, string title)
        {
            return new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);
        }

        /// <summary>For example "VIEW application/pdf content://pkg.fileprovider/external_files/a.pdf".</summary>
        public override string ToString()
        {
            if (Action == ActionChooser && GetParcelableExtra(ExtraIntent) is Intent target)
            {
                return $"chooser \"{GetStringExtra(ExtraTitle)}\": {target}";
            }

            // Android's Intent.toString prints a form such as "Intent { act=... typ=... }". This
            // stub prints its own short text, so output matched against Android's format will
            // differ.
            var text = new StringBuilder(Action == null ? "(no action)" : Action.Substring(Action.LastIndexOf('.') + 1));
            if (Type != null)
            {
                text.Append(' ').Append(Type);
            }

            if (Data != null)
            {
                text.Append(' ').Append(Data);
            }

            return text.ToString();
        }
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Granted = 0,
        Denied = -1
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1
    }

    /// <summary>The app's package information (nothing of it is read here).</summary>
    public class ApplicationInfo : Java.Lang.Object
    {
    }
}

namespace Android.Content.Res
{
    /// <summary>The app's assets: the assets/ folder of the phone's storage.</summary>
    public sealed class AssetManager : Java.Lang.Object
    {
        public Stream Open(string fileName)
        {
            string path = Path.Combine(PhoneState.Folder("assets"), fileName);
            if (!File.Exists(path))
            {
                throw new Java.IO.FileNotFoundException(fileName);
            }

            return File.OpenRead(path);
        }
    }

    public sealed class ColorStateList : Java.Lang.Object
    {
        private ColorStateList()
        {
        }

        /// <summary>
        /// The colour is ignored in this stub. On Android the list keeps the colour as its default
        /// colour.
        /// </summary>
        public static ColorStateList ValueOf(int color)
        {
            return new ColorStateList();
        }
    }

    public sealed class Resources : Java.Lang.Object
    {
        private Resources()
        {
        }

        /// <summary>The phone's screen: 1080 x 2340 pixels at density 2.75 (393 x 851 dip).</summary>
        public static Resources System { get; } = new Resources();

        public Android.Util.DisplayMetrics DisplayMetrics { get; } =
            new Android.Util.DisplayMetrics { WidthPixels = 1080, HeightPixels = 2340, Density = 2.75f };
    }
}

namespace Android.Util
{
    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }

        public int HeightPixels { get; set; }

        public float Density { get; set; }
    }
}
