namespace ElroRia
{
    /// <summary>
    /// Read-only view of a received data message, handed to subscribers wrapped in a passthrough
    /// notification.
    /// </summary>
    public interface IDevComDataMessage
    {
        /// <summary>
        /// This unique key is assigned in the same order as the given device during discovery; this key may be
        /// 'translated' by some devices so that the actual order may be different than the operator expects.
        /// </summary>
        int DeviceKey { get; }
        /// <summary>
        /// The unique serial number of the device identified by key.
        /// </summary>
        string DeviceSerial { get; }
        /// <summary>
        /// The message type, arbitrary unique identifier that has special significance to the programmer.
        /// </summary>
        int MessageType { get; }
        /// <summary>
        /// The payload bytes of the device message
        /// </summary>
        byte[] Payload { get; }
        /// <summary>
        /// Data payload type of the device message
        /// </summary>
        DevComPacketDataMessage.DataTypes DataType { get; }
    }
}
