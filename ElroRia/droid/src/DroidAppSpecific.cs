using Android.App;

namespace ElroRia
{
    /// <summary>
    /// What the Android Bluetooth layer needs from the app; MainActivity sets itself here in OnCreate.
    /// </summary>
    public static class DroidAppSpecific
    {
        /// <summary>
        /// The running activity: the context discovery broadcasts are registered on.
        /// </summary>
        public static Activity MainActivity { get; set; }
    }
}
