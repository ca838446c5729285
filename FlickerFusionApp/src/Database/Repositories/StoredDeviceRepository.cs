using FlickerFusionApp.Database.Models;

using LorsaLio.Data;

namespace FlickerFusionApp.Database.Repositories
{
    /// <summary>
    /// Class containing contining database access to the StoredDevice
    /// table.
    /// </summary>
    public class StoredDeviceRepository : DataRepositoryBase<StoredDevice>
    {
        /// <summary>
        /// The singleton instance for the StoredDeviceRepository.
        /// </summary>
        private static StoredDeviceRepository instance;

        /// <summary>
        /// Gets the singleton instance for the StoredDeviceRepository.
        /// </summary>
        public static StoredDeviceRepository Instance => instance ?? (instance = new StoredDeviceRepository());

        /// <summary>
        /// Updates the MRU device.
        /// </summary>
        /// <param name="address">The address of the device.</param>
        /// <param name="serialNumber">The serial number of the device.</param>
        /// <returns>-1 for error or no row affected.</returns>
        public int UpdateStoredDevice(string address, string serialNumber)
        {
            // Find the correct device if it exists
            StoredDevice curDevice = null;
            // A device matches only when both address and serial number are equal. The loop does
            // not stop at a match, so with duplicates the last row read wins.
            lock (DataHelpers.DatabaseLock)
            {
                DataHelpers.Connection.RunInTransaction(() =>
                    {
                        foreach (StoredDevice dev in DataHelpers.Connection.Table<StoredDevice>().ToList())
                        {
                            if (dev.DeviceAddress == address && dev.DeviceSerialNumber == serialNumber)
                            {
                                curDevice = dev;
                            }
                        }
                    });
            }

            // If we didn't find one, create a new one
            if (curDevice == null)
            {
                // New rows carry only the address, the serial number and the Modified stamp set
                // below.
                curDevice = new StoredDevice
                {
                    DeviceAddress = address,
                    DeviceSerialNumber = serialNumber
                };
            }

            // Update before saving
            if (curDevice != null)
            {
                // Refreshing Modified makes this the device that RetrieveMostRecentDevice returns
                // next.
                curDevice.Modified = DataHelpers.ConvertToUnixTimestamp(DateTime.Now);
                return Save(curDevice);
            }

            return -99;
        }

        /// <summary>
        /// Gets the most recent device that was updated.
        /// </summary>
        /// <returns>Most recent device.</returns>
        public StoredDevice RetrieveMostRecentDevice()
        {
            // Any exception is swallowed and reported the same way as an empty table: null.
            try
            {
                List<StoredDevice> storedDevices = null;
                lock (DataHelpers.DatabaseLock)
                {
                    DataHelpers.Connection.RunInTransaction(() =>
                        {
                            // Newest Modified comes first, so index 0 is the most recently used
                            // device. Rows with equal Modified come back in no defined order.
                            storedDevices = DataHelpers.Connection.Table<StoredDevice>().OrderByDescending(item => item.Modified).ToList();
                        });
                }

                if (storedDevices != null && storedDevices.Any())
                {
                    return storedDevices[0];
                }
            }
            catch
            {
                // No device found, return null by default
            }

            return null;
        }
    }
}
