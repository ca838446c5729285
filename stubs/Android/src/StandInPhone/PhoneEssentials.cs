// Stands in for MAUI Essentials' Android implementations: FileSystem (app-package files from the
// phone's assets folder, app data and cache folders in the phone's storage), Email (the composer
// is reported), Launcher (the opened address is reported), DeviceInfo (an Android phone), and
// Permissions (granted, as a user tapping Allow would), the last through Lib.Harmony, as MAUI has no seam there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using HarmonyLib;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace StandInPhone
{
    public static class PhoneEssentials
    {
        private static bool installed;

        /// <summary>Puts the phone's implementations in place (once).</summary>
        public static void Install()
        {
            if (installed)
            {
                return;
            }

            installed = true;
            SetInternal(typeof(FileSystem), "SetCurrent", new PhoneFileSystem());
            SetInternal(typeof(Email), "SetDefault", new PhoneEmail());
            SetInternal(typeof(Launcher), "SetDefault", new PhoneLauncherService());
            SetInternal(typeof(DeviceInfo), "SetCurrent", new PhoneDeviceInfo());

            var harmony = new Harmony("standinphone.permissions");
            Type basePlatform = typeof(Permissions).GetNestedType("BasePlatformPermission");
            foreach (Type type in new[] { typeof(Permissions.BasePermission), basePlatform })
            {
                Patch(harmony, type, nameof(Permissions.BasePermission.CheckStatusAsync), nameof(CheckStatus));
                Patch(harmony, type, nameof(Permissions.BasePermission.RequestAsync), nameof(Request));
                Patch(harmony, type, nameof(Permissions.BasePermission.ShouldShowRationale), nameof(ShouldShowRationale));
                Patch(harmony, type, nameof(Permissions.BasePermission.EnsureDeclared), nameof(EnsureDeclared));
            }
        }

        private static void SetInternal(Type type, string method, object implementation)
        {
            type.GetMethod(method, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .Invoke(null, new[] { implementation });
        }

        private static void Patch(Harmony harmony, Type type, string method, string prefix)
        {
            MethodInfo original = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (original != null && !original.IsAbstract)
            {
                harmony.Patch(original, prefix: new HarmonyMethod(typeof(PhoneEssentials).GetMethod(prefix, BindingFlags.Static | BindingFlags.NonPublic)));
            }
        }

        /// <summary>
        /// The phone grants what the app asks for, as a user tapping Allow would (and Android 14
        /// grants storage access to the app's own external folder without asking).
        /// </summary>
        private static bool CheckStatus(ref Task<PermissionStatus> __result)
        {
            __result = Task.FromResult(PermissionStatus.Granted);
            // Returning false makes Harmony skip MAUI's own method, so no Android permission check
            // runs.
            return false;
        }

        private static bool Request(ref Task<PermissionStatus> __result)
        {
            __result = Task.FromResult(PermissionStatus.Granted);
            return false;
        }

        private static bool ShouldShowRationale(ref bool __result)
        {
            __result = false;
            return false;
        }

        private static bool EnsureDeclared()
        {
            // Skipping the check means an undeclared permission never throws PermissionException
            // here, as MAUI does when the manifest lacks it.
            return false;
        }

        private sealed class PhoneFileSystem : IFileSystem
        {
            public string CacheDirectory => PhoneState.Folder("cache");

            public string AppDataDirectory => PhoneState.Folder("data", "files");

            public Task<Stream> OpenAppPackageFileAsync(string filename)
            {
                string path = Path.Combine(PhoneState.Folder("assets"), filename.Replace('\\', '/'));
                if (!File.Exists(path))
                {
                    throw new FileNotFoundException("No asset " + filename, path);
                }

                return Task.FromResult<Stream>(new FileStream(path, FileMode.Open, FileAccess.Read));
            }

            public Task<bool> AppPackageFileExistsAsync(string filename)
            {
                return Task.FromResult(File.Exists(Path.Combine(PhoneState.Folder("assets"), filename)));
            }
        }

        private sealed class PhoneEmail : IEmail
        {
            /// <summary>
            /// Always true here; on Android MAUI checks whether any app can handle the compose
            /// request.
            /// </summary>
            public bool IsComposeSupported => true;

            /// <summary>The mail composer opens with the message; the phone reports what it holds.</summary>
            public Task ComposeAsync(EmailMessage message)
            {
                var text = new List<string>
                {
                    "to " + string.Join(", ", message.To ?? new List<string>()),
                    "subject \"" + message.Subject + "\"",
                    "body \"" + message.Body + "\""
                };
                text.AddRange((message.Attachments ?? new List<EmailAttachment>()).Select(a => "attachment " + a.FullPath));
                PhoneState.Report("email", string.Join("; ", text));
                return Task.CompletedTask;
            }
        }

        private sealed class PhoneLauncherService : ILauncher
        {
            /// <summary>
            /// Every address counts as openable here; MAUI asks Android whether any app handles it.
            /// </summary>
            public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

            public Task<bool> OpenAsync(Uri uri)
            {
                PhoneState.Report("launch", uri.ToString());
                return Task.FromResult(true);
            }

            public Task<bool> OpenAsync(OpenFileRequest request)
            {
                PhoneState.Report("launch", request.File.FullPath);
                return Task.FromResult(true);
            }

            /// <summary>
            /// Reports and returns true even when nothing could open the address, where MAUI's
            /// TryOpenAsync can return false.
            /// </summary>
            public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
        }

        private sealed class PhoneDeviceInfo : IDeviceInfo
        {
            /// <summary>
            /// Fixed values, whatever the host; MAUI reads these from the Android build
            /// information.
            /// </summary>
            public string Model => "Stand-in phone";

            public string Manufacturer => "Stand-in";

            public string Name => "Stand-in phone";

            public string VersionString => "14";

            public Version Version => new Version(14, 0);

            public DevicePlatform Platform => DevicePlatform.Android;

            public DeviceIdiom Idiom => DeviceIdiom.Phone;

            public DeviceType DeviceType => DeviceType.Physical;
        }
    }
}
