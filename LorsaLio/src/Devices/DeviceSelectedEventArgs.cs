/*
 * Carries the non-null device just picked through NewlySelectedDevice to the DeviceSelected
 * subscribers.
 */
namespace LorsaLio
{
    public class DeviceSelectedEventArgs : EventArgs
    {
        public DeviceSelectedEventArgs(DeviceBaseViewModel device)
        {
            Device = device;
        }

        /// <summary>
        /// The newly selected device.
        /// </summary>
        public DeviceBaseViewModel Device { get; }
    }
}
