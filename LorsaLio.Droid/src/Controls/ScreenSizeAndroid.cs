/*
 * Reports system display size in density-independent units: pixels divided by density, so 1080
 * pixels at density 3 give 360.
 */
using Android.Content.Res;
using LorsaLio.Controls;
namespace LorsaLio.Droid.Controls
{
    public class ScreenSizeAndroid : IScreenSize
    {
        public double Width => Resources.System.DisplayMetrics.WidthPixels / Resources.System.DisplayMetrics.Density;
        public double Height => Resources.System.DisplayMetrics.HeightPixels / Resources.System.DisplayMetrics.Density;
    }
}
