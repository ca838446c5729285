namespace ElroRia
{
    /// <summary>
    /// A change in a connection's state, raised through <see cref="DevComManagerCore.DeviceStatusNotification"/>.
    /// </summary>
    public class DevComPassthroughStatusNotification : DevComPassthroughObject
    {
        public enum StatusKinds
        {
            /// <summary>The known device answered again after a lost link (IsConnected true).</summary>
            Connected,
            /// <summary>The link was lost or closed (IsConnected false).</summary>
            Disconnected,
            /// <summary>A new or changed identity was received; the link is up (IsConnected true).</summary>
            Discovered,
            Connecting,
            ConnectionFailed,
            /// <summary>A data message repeated back to back was dropped; see Signature.</summary>
            DuplicateMessage,
            /// <summary>Debug text of a packet read (IsRead) or written.</summary>
            DebugInfo,
            /// <summary>Error report of the device, in Text.</summary>
            Error,
            /// <summary>Too many faulty frames in one burst; no further negative acks are sent.</summary>
            CommunicationError
        }

        private DevComPassthroughStatusNotification(StatusKinds kind, int deviceKey, string serialNumber, string deviceName, bool isConnected)
        {
            Kind = kind;
            DeviceKey = deviceKey;
            SerialNumber = serialNumber;
            DeviceName = deviceName;
            IsConnected = isConnected;
        }

        public StatusKinds Kind { get; private set; }

        public string SerialNumber { get; private set; }

        public string DeviceName { get; private set; }

        /// <summary>
        /// True only for Connected and Discovered.
        /// </summary>
        public bool IsConnected { get; private set; }

        public long Signature { get; private set; }

        public bool IsRead { get; private set; }

        public string Text { get; private set; }

        public static DevComPassthroughStatusNotification GetConnection(int deviceKey, string serialNumber, string deviceName, bool isConnected)
        {
            return new DevComPassthroughStatusNotification(isConnected ? StatusKinds.Connected : StatusKinds.Disconnected, deviceKey, serialNumber, deviceName, isConnected);
        }

        public static DevComPassthroughStatusNotification GetDiscovered(int deviceKey, string serialNumber, string deviceName)
        {
            return new DevComPassthroughStatusNotification(StatusKinds.Discovered, deviceKey, serialNumber, deviceName, true);
        }

        public static DevComPassthroughStatusNotification GetConnecting(int deviceKey)
        {
            return new DevComPassthroughStatusNotification(StatusKinds.Connecting, deviceKey, null, null, false);
        }

        public static DevComPassthroughStatusNotification GetConnectionFailed(int deviceKey)
        {
            return new DevComPassthroughStatusNotification(StatusKinds.ConnectionFailed, deviceKey, null, null, false);
        }

        public static DevComPassthroughStatusNotification GetDuplicateMessage(int deviceKey, string serialNumber, string deviceName, long signature)
        {
            return new DevComPassthroughStatusNotification(StatusKinds.DuplicateMessage, deviceKey, serialNumber, deviceName, false) { Signature = signature };
        }

        public static DevComPassthroughStatusNotification GetDebugInfo(int deviceKey, string serialNumber, string deviceName, bool isRead, string data)
        {
            return new DevComPassthroughStatusNotification(StatusKinds.DebugInfo, deviceKey, serialNumber, deviceName, false) { IsRead = isRead, Text = data };
        }

        public static DevComPassthroughStatusNotification GetError(int deviceKey, string serialNumber, string deviceName, string data)
        {
            return new DevComPassthroughStatusNotification(StatusKinds.Error, deviceKey, serialNumber, deviceName, false) { Text = data };
        }

        public static DevComPassthroughStatusNotification GetCommunicationError(int deviceKey, string serialNumber, string deviceName)
        {
            return new DevComPassthroughStatusNotification(StatusKinds.CommunicationError, deviceKey, serialNumber, deviceName, false);
        }
    }
}
