using System.Collections.ObjectModel;
using System.Windows.Input;
using ElroRia;
using LorsaLio.AppStructure;

namespace LorsaLio
{
    /// <summary>
    /// The devices of one family (those whose Bluetooth names contain one of
    /// <see cref="DeviceNameContains"/>) and the selection among them. It is the binding context of
    /// the family's device list page.
    /// </summary>
    public abstract class SpecificDeviceManagerBaseViewModel : BaseViewModel
    {
        private readonly bool usePairedDevices;

        /// <summary>
        /// Every device view model of the family, listed or not, one per address.
        /// </summary>
        private readonly List<DeviceBaseViewModel> devices = new List<DeviceBaseViewModel>();

        private DeviceBaseViewModel currentSelectedDevice;
        private DeviceBaseViewModel newlySelectedDevice;
        private string statusMessage;
        private bool scanButtonIsEnabled = true;

        /// <param name="usePairedDevices">lists the phone's paired devices and puts scan finds under the other
        /// devices; false (a platform without pairing) lists scan finds in PairedDevices</param>
        protected SpecificDeviceManagerBaseViewModel(bool usePairedDevices)
        {
            this.usePairedDevices = usePairedDevices;
            ScanForDevices = new Command(async () =>
            {
                try
                {
                    await Scan();
                }
                catch (Exception ex)
                {
                    ScanButtonIsEnabled = true;
                    Manager.Callbacks.HandleException(ex, false);
                }
            });
        }

        /// <summary>
        /// Raised when the user picks a device other than the one picked before.
        /// </summary>
        public event EventHandler<DeviceSelectedEventArgs> DeviceSelected;

        public ObservableCollection<DeviceBaseViewModel> PairedDevices { get; } = new ObservableCollection<DeviceBaseViewModel>();

        public ObservableCollection<DeviceBaseViewModel> OtherAvailableDevices { get; } = new ObservableCollection<DeviceBaseViewModel>();

        public ICommand ScanForDevices { get; }

        /// <summary>
        /// False while a scan runs.
        /// </summary>
        public bool ScanButtonIsEnabled
        {
            get => scanButtonIsEnabled;
            private set => SetProperty(ref scanButtonIsEnabled, value);
        }

        public string StatusMessage
        {
            get => statusMessage;
            private set => SetProperty(ref statusMessage, value);
        }

        public DeviceBaseViewModel CurrentSelectedDevice
        {
            get => currentSelectedDevice;
            private set
            {
                if (SetProperty(ref currentSelectedDevice, value))
                {
                    OnPropertyChanged(nameof(IsDeviceSelected));
                }
            }
        }

        public bool IsDeviceSelected => CurrentSelectedDevice != null;

        /// <summary>
        /// The device picked in the list: it becomes the current device, then DeviceSelected is raised.
        /// </summary>
        public DeviceBaseViewModel NewlySelectedDevice
        {
            get => newlySelectedDevice;
            set
            {
                if (SetProperty(ref newlySelectedDevice, value) && value != null)
                {
                    CurrentSelectedDevice = value;
                    DeviceSelected?.Invoke(this, new DeviceSelectedEventArgs(value));
                }
            }
        }

        internal IEnumerable<DeviceBaseViewModel> Devices => devices;

        /// <summary>
        /// Parts of the Bluetooth names of this family's devices.
        /// </summary>
        protected abstract List<string> DeviceNameContains { get; }

        private static DeviceManagerBase Manager => DeviceManagerBase.Current;

        /// <summary>
        /// Makes the device current without connecting it. A device already known at its address is
        /// kept (with its link) in place of the given one.
        /// </summary>
        public void SelectDeviceAndAddIfNecessary(DeviceBaseViewModel device)
        {
            CurrentSelectedDevice = GetOrAddDevice(device.BluetoothDevice, () => device);
        }

        public DevicePageProperties CreatePageProperties()
        {
            return new DevicePageProperties();
        }

        protected abstract DeviceBaseViewModel CreateDeviceViewModel(MobileBluetoothDevice device);

        /// <summary>
        /// Called as the list page opens: clears the earlier pick and scan results and lists the
        /// paired devices of this family.
        /// </summary>
        internal void LoadPairedDevices()
        {
            NewlySelectedDevice = null;
            StatusMessage = "Tap a device to connect";
            PairedDevices.Clear();
            OtherAvailableDevices.Clear();
            if (usePairedDevices)
            {
                foreach (var device in Manager.CommunicationManager.GetPairedDevices().Where(IsFamilyDevice))
                {
                    PairedDevices.Add(GetOrAddDevice(device, () => CreateDeviceViewModel(device)));
                }
            }
        }

        internal void AddDiscoveredDevice(MobileBluetoothDevice device)
        {
            if (IsFamilyDevice(device) && !PairedDevices.Concat(OtherAvailableDevices).Any(listed => listed.BluetoothDevice.Address == device.Address))
            {
                (usePairedDevices ? OtherAvailableDevices : PairedDevices).Add(GetOrAddDevice(device, () => CreateDeviceViewModel(device)));
            }
        }

        internal void EndDiscovery()
        {
            if (!ScanButtonIsEnabled)
            {
                ScanButtonIsEnabled = true;
                StatusMessage = "Scan finished";
            }
        }

        /// <summary>
        /// Asks for the permission discovery needs (location; Bluetooth from Android 12), then scans.
        /// </summary>
        private async Task Scan()
        {
            var callbacks = Manager.Callbacks;
            Permissions.BasePermission permission = OperatingSystem.IsAndroidVersionAtLeast(31) ? new Permissions.Bluetooth() : new Permissions.LocationWhenInUse();
            var reason = $"{callbacks.AppName} needs this permission to find nearby devices.";
            if (!await callbacks.RequestPermission(permission, "Permission Required", reason, "Permission Required", reason))
            {
                StatusMessage = "Scan needs the permission";
                return;
            }

            if (!Manager.CommunicationManager.IsBluetoothEnabled)
            {
                callbacks.ShowUserMessage(new UserMessage("Enable Bluetooth and try again"));
                return;
            }

            ScanButtonIsEnabled = false;
            StatusMessage = "Scanning...";
            Manager.CommunicationManager.StartDiscover();
        }

        private bool IsFamilyDevice(MobileBluetoothDevice device)
        {
            return device.Name != null && DeviceNameContains.Any(part => device.Name.Contains(part));
        }

        private DeviceBaseViewModel GetOrAddDevice(MobileBluetoothDevice device, Func<DeviceBaseViewModel> create)
        {
            var known = devices.FirstOrDefault(existing => existing.BluetoothDevice.Address == device.Address);
            if (known == null)
            {
                known = create();
                devices.Add(known);
            }

            return known;
        }
    }
}
