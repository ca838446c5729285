/*
 * Adjusts native text fields for custom entries: text sits at the bottom, the underline is either
 * hidden or coloured with the text colour, prediction can be turned off, and the cursor starts at
 * the end of the text. A numeric subclass builds on this by calling it first.
 */
using Android.Graphics;
using LorsaLio.Controls;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using Microsoft.Maui.Controls.Platform;
using View = Android.Views.View;
using Color = Android.Graphics.Color;
[assembly: Microsoft.Maui.Controls.ExportRenderer(typeof(LorsaLio.Controls.CustomEntry), typeof(LorsaLio.Droid.Controls.CustomEntryRenderer))]
namespace LorsaLio.Droid.Controls
{
    public class CustomEntryRenderer : EntryRenderer
    {
        public CustomEntryRenderer(Android.Content.Context context) : base(context)
        {
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Microsoft.Maui.Controls.Entry> e)
        {
            base.OnElementChanged(e);
            if (Control != null)
            {
                Control.Gravity = Android.Views.GravityFlags.Bottom;
                if (e.NewElement is CustomEntry entry)
                {
                    // A hidden line wins; the tint branches run only when ShowLine is true.
                    if (!entry.ShowLine)
                    {
                        Control.SetBackgroundColor(Color.Transparent);
                    }
                    else if ((int)Android.OS.Build.VERSION.SdkInt >= 21)
                    {
                        Control.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(entry.TextColor.ToAndroid());
                    }
                    else
                    {
                        Control.Background.SetColorFilter(entry.TextColor.ToAndroid(), PorterDuff.Mode.SrcAtop);
                    }
                    // This assigns the visible-password variation as the whole input type,
                    // replacing any earlier flags, to turn off prediction.
                    if (!entry.IsTextPredictionEnabled)
                    {
                        Control.InputType = Android.Text.InputTypes.TextVariationVisiblePassword;
                    }
                }
                Control.SetSelection(Control.Text.Length);
            }
        }
    }
}
