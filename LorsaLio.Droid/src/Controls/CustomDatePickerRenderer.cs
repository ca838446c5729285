/*
 * Colours a custom date picker's native background with its text colour when the element is
 * attached.
 */
using Android.Graphics;
using LorsaLio.Controls;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using Microsoft.Maui.Controls.Platform;
[assembly: Microsoft.Maui.Controls.ExportRenderer(typeof(LorsaLio.Controls.CustomDatePicker), typeof(LorsaLio.Droid.Controls.CustomDatePickerRenderer))]
namespace LorsaLio.Droid.Controls
{
    public class CustomDatePickerRenderer : DatePickerRenderer
    {
        public CustomDatePickerRenderer(Android.Content.Context context) : base(context)
        {

        }
        protected override void OnElementChanged(ElementChangedEventArgs<Microsoft.Maui.Controls.DatePicker> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement is CustomDatePicker customDatePicker)
            {
                // API 21 and later tint the background through BackgroundTintList; older versions
                // instead get a colour filter with SrcAtop, which paints only over the drawable's
                // existing pixels.
                if ((int)Android.OS.Build.VERSION.SdkInt >= 21)
                {

                    Control.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(customDatePicker.TextColor.ToAndroid());
                }
                else
                {

                    Control.Background.SetColorFilter(customDatePicker.TextColor.ToAndroid(), PorterDuff.Mode.SrcAtop);
                }
            }
        }
    }
}
