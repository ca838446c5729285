using System;
using System.Collections.Generic;

namespace ElroRia
{
    /// <summary>
    /// The device communication manager of a phone: the <see cref="DevComManagerCore"/> surface plus
    /// the phone's Bluetooth (paired devices, discovery, connect by address). A platform manager
    /// derives from DevComManagerCore and implements the Bluetooth members.
    /// </summary>
    public interface IDevComMobileManager
    {
        event DevComManagerCore.DcReceiveMessage ReceiveMessage;

        event DevComManagerCore.DcDeviceStatusNotification DeviceStatusNotification;

        event DevComManagerCore.DcExceptionNotification ExceptionNotification;

        void Start();

        void Stop();

        bool SendMessage(int deviceKey, int messageId, DevComManagerCore.AcknowledgementHandling ackHandle, params byte[] payloadBytes);

        bool GetConnectionState(int deviceKey);

        string GetSerialNumber(int deviceKey);

        bool IsBluetoothEnabled { get; }

        IEnumerable<MobileBluetoothDevice> GetPairedDevices();

        bool IsDiscovering { get; }

        /// <summary>
        /// Starts a scan; each device found raises <see cref="DeviceDiscovered"/>, the end of the scan
        /// (or <see cref="CancelDiscover"/>) raises <see cref="DiscoveryFinished"/>.
        /// </summary>
        void StartDiscover();

        void CancelDiscover();

        event EventHandler<MobileBluetoothDevice> DeviceDiscovered;

        event EventHandler DiscoveryFinished;

        /// <summary>
        /// Opens a link to the device at this address and returns the key its notifications and
        /// messages carry; -1 when no link can be started. The link is made in the background: it
        /// reports Connecting, then ConnectionFailed, or Discovered/Connected once the device has
        /// answered identification.
        /// </summary>
        int Connect(string address);

        /// <summary>
        /// Closes the link of this key; it reports Disconnected.
        /// </summary>
        void Disconnect(int deviceKey);
    }
}
