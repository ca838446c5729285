// Stands in for the Android platform: Android.Net (the phone's network and URIs) and AndroidX's
// FileProvider.
using System;
using System.IO;
using StandInPhone;

namespace Android.Net
{
    public enum ConnectivityType
    {
        Mobile = 0,
        Wifi = 1
    }

    /// <summary>The phone is on Wi-Fi unless it was started offline (PhoneState.Online).</summary>
    public sealed class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo ActiveNetworkInfo => PhoneState.Online ? new NetworkInfo(ConnectivityType.Wifi) : null;
    }

    public sealed class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo(ConnectivityType type)
        {
            Type = type;
        }

        public ConnectivityType Type { get; }

        public bool IsConnectedOrConnecting => true;
    }

    public sealed class Uri : Java.Lang.Object
    {
        private readonly string text;

        private Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public override string ToString()
        {
            return text;
        }
    }
}

namespace AndroidX.Core.Content
{
    /// <summary>
    /// Content URIs for files in the app's folders of the phone's storage: files (data/),
    /// cache, external_files (external/). Other files have no configured root, as on Android.
    /// </summary>
    public class FileProvider : Java.Lang.Object
    {
        public static Android.Net.Uri GetUriForFile(Android.Content.Context context, string authority, Java.IO.File file)
        {
            string path = file.AbsolutePath;
            foreach ((string root, string folder) in new[]
            {
                ("files", Path.Combine(PhoneState.StorageRoot, "data")),
                ("cache", Path.Combine(PhoneState.StorageRoot, "cache")),
                ("external_files", Path.Combine(PhoneState.StorageRoot, "external"))
            })
            {
                string relative = Path.GetRelativePath(folder, path);
                if (!relative.StartsWith("..", StringComparison.Ordinal) && !Path.IsPathRooted(relative))
                {
                    return Android.Net.Uri.Parse("content://" + authority + "/" + root + "/"
                        + System.Uri.EscapeDataString(relative).Replace("%2F", "/"));
                }
            }

            throw new Java.Lang.IllegalArgumentException("Failed to find configured root that contains " + path);
        }
    }
}
