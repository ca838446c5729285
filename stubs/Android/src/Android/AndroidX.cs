// Stands in for the Android platform: AndroidX AppCompat (activity and widgets) and Material's
// Snackbar.
using Android.Content;
using Android.Views;
using Android.Widget;
using StandInPhone;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity
    {
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class AppCompatButton : Button
    {
        public AppCompatButton(Context context) : base(context)
        {
        }
    }

    public class AppCompatEditText : EditText
    {
        public AppCompatEditText(Context context) : base(context)
        {
        }
    }
}

namespace Google.Android.Material.Snackbar
{
    /// <summary>A shown snackbar is reported as "snackbar" with its text view's text.</summary>
    public class Snackbar : Java.Lang.Object
    {
        private readonly TextView textView;

        private Snackbar(View parent, string text)
        {
            textView = new TextView(parent.Context)
            {
                Id = _Microsoft.Android.Resource.Designer.ResourceConstant.Id.snackbar_text,
                Text = text
            };
            var layout = new FrameLayout(parent.Context);
            layout.AddView(textView);
            View = layout;
        }

        public View View { get; }

        /// <summary>
        /// Ignores the duration and parents the bar to the given view itself; Material's Make
        /// searches upward for a coordinator or content layout.
        /// </summary>
        public static Snackbar Make(View view, string text, int duration)
        {
            if (view == null)
            {
                throw new Java.Lang.IllegalArgumentException("No suitable parent found from the given view. Please provide a valid view.");
            }

            return new Snackbar(view, text);
        }

        public void Show()
        {
            PhoneState.Report("snackbar", textView.Text);
        }

        /// <summary>
        /// Empty here; Material's Dismiss hides the bar.
        /// </summary>
        public void Dismiss()
        {
        }
    }
}
