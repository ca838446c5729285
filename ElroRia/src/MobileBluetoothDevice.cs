namespace ElroRia
{
    /// <summary>
    /// A remote Bluetooth device as the phone knows it. A device restored from storage is neither
    /// bonded nor discovered until the phone sees it again.
    /// </summary>
    public class MobileBluetoothDevice
    {
        public MobileBluetoothDevice(string address, string name, bool isBonded, bool isDiscovered)
        {
            Address = address;
            Name = name;
            IsBonded = isBonded;
            IsDiscovered = isDiscovered;
        }

        /// <summary>
        /// MAC address, the key used to connect.
        /// </summary>
        public string Address { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// Paired with the phone (listed under the paired devices).
        /// </summary>
        public bool IsBonded { get; private set; }

        /// <summary>
        /// Found by a discovery scan.
        /// </summary>
        public bool IsDiscovered { get; private set; }
    }
}
