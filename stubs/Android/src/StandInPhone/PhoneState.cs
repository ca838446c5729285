// Stands in for the Android platform: the state of the stand-in phone (its storage folder, radios,
// the Bluetooth devices around it) and what it shows besides the page (toasts, alerts, intents...).
using System;
using System.Collections.Generic;
using System.IO;

namespace StandInPhone
{
    public static class PhoneState
    {
        private static string storageRoot;

        static PhoneState()
        {
            string fromEnvironment = Environment.GetEnvironmentVariable("FLICKERFUSION_PHONE_STORAGE");
            StorageRoot = string.IsNullOrEmpty(fromEnvironment)
                ? Path.Combine(Directory.GetCurrentDirectory(), "phone-storage")
                : fromEnvironment;
        }

        /// <summary>
        /// The phone's storage folder: data/ (the app's private folder, Context.FilesDir),
        /// external/ (GetExternalFilesDir), assets/ (the app's assets), cache/. HOME is set to
        /// data/, as Android's runtime points it into the app's private folder, so that .NET's
        /// SpecialFolder.MyDocuments is data/Documents and its parent (the app's "Internal"
        /// storage, where the database goes) is data/.
        /// </summary>
        public static string StorageRoot
        {
            get { return storageRoot; }
            set
            {
                storageRoot = Path.GetFullPath(value);
                string dataDir = Path.Combine(storageRoot, "data");
                Directory.CreateDirectory(Path.Combine(dataDir, "Documents"));
                Environment.SetEnvironmentVariable("HOME", dataDir);
            }
        }

        public static bool BluetoothEnabled { get; set; } = true;

        public static bool Online { get; set; } = true;

        /// <summary>Remote devices in the phone's reach. Lock the list when changing it while the app runs.</summary>
        public static List<PhoneBluetoothDevice> BluetoothDevices { get; } = new List<PhoneBluetoothDevice>();

        /// <summary>Alert dialogs the app shows and the user has not answered yet.</summary>
        public static List<Android.App.AlertDialog> ShownDialogs { get; } = new List<Android.App.AlertDialog>();

        /// <summary>Kinds: toast, snackbar, alert, intent, sound, speech, email, launch.</summary>
        public static event Action<string, string> Reported;

        public static void Report(string kind, string text)
        {
            Reported?.Invoke(kind, text);
        }

        internal static string Folder(params string[] parts)
        {
            string path = Path.Combine(storageRoot, Path.Combine(parts));
            Directory.CreateDirectory(path);
            return path;
        }

        internal static PhoneBluetoothDevice FindDevice(string address)
        {
            lock (BluetoothDevices)
            {
                return BluetoothDevices.Find(d => string.Equals(d.Address, address, StringComparison.OrdinalIgnoreCase));
            }
        }

        internal static List<PhoneBluetoothDevice> Devices()
        {
            lock (BluetoothDevices)
            {
                return new List<PhoneBluetoothDevice>(BluetoothDevices);
            }
        }
    }

    /// <summary>
    /// A remote Bluetooth device. Connect opens the link and returns a duplex stream: Read gives
    /// device-to-phone bytes, Write sends phone-to-device bytes, Dispose closes the link.
    /// </summary>
    public sealed class PhoneBluetoothDevice
    {
        public PhoneBluetoothDevice(string name, string address, bool bonded, Func<Stream> connect)
        {
            Name = name;
            Address = address;
            Bonded = bonded;
            Connect = connect;
        }

        public string Name { get; }

        public string Address { get; }

        public bool Bonded { get; }

        public Func<Stream> Connect { get; }
    }
}
