// Stands in for the phone the app runs on: its start options (storage folder, radios, the flicker
// device lying next to it and its simulated subject), the app's installation (its assets), the
// user starting the app, and the text screen the user reads and types on.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using FlickerFusionDeviceStandIn;

namespace StandInPhone.Exe
{
    /// <summary>
    /// Reads the start options into PhoneState and a local threshold; an unknown option, or
    /// --storage or --threshold with no value after it, prints the usage and returns 2. Unless
    /// --no-device is given, it adds a bonded flicker device to the phone's Bluetooth list and lets
    /// the screen press that device's buttons. Only after parsing does it copy the assets, so they
    /// go to the chosen storage folder; then it starts the app and hands the console to the screen.
    /// </summary>
    public static class Program
    {
        private const string Usage =
            "usage: dotnet run --project stubs/Phone -- [--storage DIR] [--offline] [--bluetooth-off] [--threshold HZ] [--no-device]";

        public static int Main(string[] args)
        {
            bool device = true;
            double? threshold = null;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--storage" when i + 1 < args.Length:
                        PhoneState.StorageRoot = args[++i];
                        break;
                    case "--offline":
                        PhoneState.Online = false;
                        break;
                    case "--bluetooth-off":
                        PhoneState.BluetoothEnabled = false;
                        break;
                    case "--threshold" when i + 1 < args.Length:
                        threshold = double.Parse(args[++i], CultureInfo.InvariantCulture);
                        break;
                    case "--no-device":
                        device = false;
                        break;
                    default:
                        Console.Error.WriteLine(Usage);
                        return 2;
                }
            }

            var screen = new PhoneScreen(Console.Out);
            if (device)
            {
                var flickerDevice = new FlickerFusionDevice { SimulatedThresholdHz = threshold };
                flickerDevice.Log += text => Console.WriteLine("~ device: " + text);
                lock (PhoneState.BluetoothDevices)
                {
                    PhoneState.BluetoothDevices.Add(new PhoneBluetoothDevice(flickerDevice.Name, flickerDevice.Address, true, flickerDevice.Connect));
                }

                screen.PressButton = flickerDevice.PressButton;
            }

            Install(Path.Combine(AppContext.BaseDirectory, "Assets"), Path.Combine(PhoneState.StorageRoot, "assets"));
            Console.WriteLine("Stand-in phone, storage " + PhoneState.StorageRoot);
            Console.WriteLine(PhoneScreen.Help);
            PhoneLauncher.Start(Assembly.Load("FlickerFusionApp.Android"));
            screen.Run(Console.In);
            return 0;
        }

        /// <summary>Installs the APK's assets: copies them into the phone's assets folder.</summary>
        private static void Install(string from, string to)
        {
            if (!Directory.Exists(from))
            {
                return;
            }

            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(to, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }
    }
}
