using System;
using System.Collections.Generic;
using System.Reflection;
using Android.App;

namespace LorsaLio.Droid
{
    /// <summary>
    /// Static settings shared by the Android services, assigned elsewhere at startup. Each service
    /// reads them at call time, so they must be set before the first sound, manual or database
    /// request.
    /// </summary>
    public class ApplicationSpecific
    {
        public static string AppName { get; set; }
        public static Assembly ExecutingAssembly { get; set; }
        public static Activity MainActivity { get; set; }
        public static Type RawResourceType { get; set; }
        
        #region Database
        // Set to true if you want to store the database in the external storage area.
        public static bool? PlaceDatabaseInExternalStorage { get; set; }
        public static string DatabaseNameBase { get; set; }
        public static string DatabaseNameExtension { get; set; }
        #endregion

        #region Manual
        public static string CurrentManualName { get; set; }

        // Used to auto-delete old manuals when you upload new ones.
        public static List<string> OldManualNames { get; set; }
        #endregion

        public static string FileProviderSuffix { get; set; }
    }
}
