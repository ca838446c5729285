// Stands in for the Android platform: Android.App (the application, activities, alert dialogs and
// the manifest attributes).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using StandInPhone;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }

        public bool MainLauncher { get; set; }

        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class UsesPermissionAttribute : Attribute
    {
        /// <summary>
        /// The name is dropped here; the Android binding stores it in a Name property for the
        /// manifest.
        /// </summary>
        public UsesPermissionAttribute(string name)
        {
        }
    }

    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1
    }

    public class Application : Context
    {
        private static Application current;

        /// <summary>The phone's runtime sets up the app's process (its HOME) before the app starts.</summary>
        static Application()
        {
            _ = PhoneState.StorageRoot;
        }

        public Application()
        {
            current = this;
        }

        public Application(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
            current = this;
        }

        /// <summary>The running app: the last Application constructed, else a plain one.</summary>
        public static Context Context => current ?? new Application();

        /// <summary>
        /// The app's package name as a MAUI project's default: "com.companyname." and the app
        /// assembly's name in lower case.
        /// </summary>
        internal static string PhonePackageName
        {
            get
            {
                Assembly app = current != null && current.GetType() != typeof(Application)
                    ? current.GetType().Assembly
                    : Assembly.GetEntryAssembly();
                string name = new string((app?.GetName().Name ?? "app").ToLowerInvariant()
                    .Where(c => char.IsLetterOrDigit(c) || c == '.').ToArray());
                return "com.companyname." + name;
            }
        }

        public override Context ApplicationContext => this;

        public virtual void OnCreate()
        {
        }
    }

    public class Activity : Context
    {
        private readonly FrameLayout content;

        public Activity()
        {
            content = new FrameLayout(this) { Id = Android.Resource.Id.Content };
        }

        public bool IsFinishing { get; private set; }

        public View FindViewById(int id)
        {
            return content.FindViewById(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return content.FindViewById<T>(id);
        }

        /// <summary>The phone shows the intent; no result comes back from it.</summary>
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            PhoneState.Report("intent", intent.ToString());
        }

        /// <summary>
        /// Only sets IsFinishing; Android's Finish also closes the activity.
        /// </summary>
        public virtual void Finish()
        {
            IsFinishing = true;
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        internal void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
        }
    }

    /// <summary>What the phone uses to start activities.</summary>
    public class Instrumentation : Java.Lang.Object
    {
        public void CallActivityOnCreate(Activity activity, Bundle icicle)
        {
            activity.PerformCreate(icicle);
        }
    }

    public class DialogClickEventArgs : EventArgs
    {
    }

    public class Dialog : Java.Lang.Object
    {
        /// <summary>
        /// Empty here; Android's Dialog.Show puts the dialog on screen.
        /// </summary>
        public virtual void Show()
        {
        }
    }

    /// <summary>
    /// Shown dialogs are reported as "alert" ("title: message [buttons]") and listed in
    /// PhoneState.ShownDialogs; GetButton(-1).PerformClick() presses the positive button.
    /// </summary>
    public class AlertDialog : Dialog
    {
        public const int ButtonPositive = -1;

        private readonly Dictionary<int, Button> buttons = new Dictionary<int, Button>();

        private AlertDialog(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public string Title { get; private set; }

        public string Message { get; private set; }

        /// <summary>
        /// Returns a button even before Show and knows only the positive one; Android gives null
        /// until the dialog has been created.
        /// </summary>
        public Button GetButton(int whichButton)
        {
            return buttons.TryGetValue(whichButton, out Button button) ? button : null;
        }

        public override void Show()
        {
            base.Show();
            lock (PhoneState.ShownDialogs)
            {
                PhoneState.ShownDialogs.Add(this);
            }

            string buttonTexts = string.Join(", ", buttons.Values.Select(b => b.Text));
            PhoneState.Report("alert", (Title == null ? "" : Title + ": ") + Message + " [" + buttonTexts + "]");
        }

        private void Dismissed()
        {
            lock (PhoneState.ShownDialogs)
            {
                PhoneState.ShownDialogs.Remove(this);
            }
        }

        public class Builder : Java.Lang.Object
        {
            private readonly AlertDialog dialog;

            public Builder(Context context)
            {
                dialog = new AlertDialog(context);
            }

            public Builder SetTitle(string title)
            {
                dialog.Title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                dialog.Message = message;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                var button = new Button(dialog.Context) { Text = text };
                button.Click += (sender, e) =>
                {
                    dialog.Dismissed();
                    handler?.Invoke(dialog, new DialogClickEventArgs());
                };
                dialog.buttons[ButtonPositive] = button;
                return this;
            }

            public AlertDialog Show()
            {
                dialog.Show();
                return dialog;
            }
        }
    }
}
