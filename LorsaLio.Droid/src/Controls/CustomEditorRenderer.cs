/*
 * Adjusts the native editor of a custom editor: text starts at the top, the underline background
 * can be hidden, and the cursor starts at the end of any existing text.
 */
using Android.Graphics;
using LorsaLio.Controls;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using Microsoft.Maui.Controls.Platform;
using View = Android.Views.View;
using Color = Android.Graphics.Color;
[assembly: Microsoft.Maui.Controls.ExportRenderer(typeof(LorsaLio.Controls.CustomEditor), typeof(LorsaLio.Droid.Controls.CustomEditorRenderer))]
namespace LorsaLio.Droid.Controls
{
    public class CustomEditorRenderer : EditorRenderer
    {
        public CustomEditorRenderer(Android.Content.Context context) : base(context)
        {
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Microsoft.Maui.Controls.Editor> e)
        {
            base.OnElementChanged(e);
            if (Control != null)
            {
                Control.Gravity = Android.Views.GravityFlags.Top;
                // Only a CustomEditor with ShowLine off loses its background; plain editors keep
                // the default.
                if (e.NewElement is CustomEditor editor && (!editor.ShowLine))
                {

                    Control.SetBackgroundColor(Color.Transparent);
                }
                // Placing the cursor at Text.Length puts it after the last character, so existing
                // text is appended to rather than overwritten.
                Control.SetSelection(Control.Text.Length);
            }
        }
    }
}
