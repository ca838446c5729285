/*
 * Android renderer for MAUI buttons that turns off the native control's automatic all-caps text,
 * so button labels show in the case they were given.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Compatibility.Platform.Android.AppCompat;
using Microsoft.Maui.Controls.Platform;

namespace LorsaLio.Droid.Controls
{
    public class ButtonReplacingPickerRenderer : ButtonRenderer
    {
        public ButtonReplacingPickerRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            // OldElement is null only on the first attach, so the setting is applied once per
            // renderer.
            if (e.OldElement == null)
            {
                this.Control.SetAllCaps(false);
            }
        }
    }
}
