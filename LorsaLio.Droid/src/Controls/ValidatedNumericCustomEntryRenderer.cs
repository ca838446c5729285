/*
 * Restricts custom numeric entries to signed decimal number input on top of the custom entry
 * setup.
 */
using Android.Text;
[assembly: Microsoft.Maui.Controls.ExportRenderer(typeof(LorsaLio.Controls.ValidatedNumericCustomEntry), typeof(LorsaLio.Droid.Controls.ValidatedNumericCustomEntryRenderer))]
namespace LorsaLio.Droid.Controls
{
    public class ValidatedNumericCustomEntryRenderer : CustomEntryRenderer
    {
        public ValidatedNumericCustomEntryRenderer(Android.Content.Context context) : base(context)
        {

        }
        protected override void OnElementChanged(Microsoft.Maui.Controls.Platform.ElementChangedEventArgs<Microsoft.Maui.Controls.Entry> e)
        {
            base.OnElementChanged(e);
            // Runs after the base setup, so it replaces any input type the base chose, including
            // the visible-password one.
            Control.InputType = InputTypes.ClassNumber | InputTypes.NumberFlagSigned | InputTypes.NumberFlagDecimal;
        }
    }
}
