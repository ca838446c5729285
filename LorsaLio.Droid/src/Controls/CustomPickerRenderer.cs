/*
 * Configures native pickers for custom pickers: suggestions are turned off once when first
 * attached, and the background is coloured with the picker's text colour.
 */
using Android.Graphics;
using LorsaLio.Controls;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using Microsoft.Maui.Controls.Compatibility.Platform.Android.AppCompat;
using Microsoft.Maui.Controls.Platform;
[assembly: Microsoft.Maui.Controls.ExportRenderer(typeof(LorsaLio.Controls.CustomPicker), typeof(LorsaLio.Droid.Controls.CustomPickerRenderer))]
namespace LorsaLio.Droid.Controls
{
    public class CustomPickerRenderer : PickerRenderer
    {
        public CustomPickerRenderer(Android.Content.Context context) : base(context)
        {
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Microsoft.Maui.Controls.Picker> e)
        {
            base.OnElementChanged(e);
            // A null OldElement means this is the first attach rather than a swap, so the input
            // type is set only once.
            if (e.OldElement == null)
            {
                Control.InputType = Android.Text.InputTypes.TextFlagNoSuggestions;
            }

            if (e.NewElement is CustomPicker customPicker)
            {
                // The same version split as the other renderers: a tint list from API 21,
                // otherwise a SrcAtop colour filter.
                if ((int)Android.OS.Build.VERSION.SdkInt >= 21)
                {

                    Control.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(customPicker.TextColor.ToAndroid());
                }
                else
                {

                    Control.Background.SetColorFilter(customPicker.TextColor.ToAndroid(), PorterDuff.Mode.SrcAtop);
                }
            }
        }
    }
}
