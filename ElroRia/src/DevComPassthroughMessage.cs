namespace ElroRia
{
    /// <summary>
    /// A received data message, raised through <see cref="DevComManagerCore.ReceiveMessage"/>.
    /// </summary>
    public class DevComPassthroughMessage : DevComPassthroughObject
    {
        public DevComPassthroughMessage(IDevComDataMessage dataMessage)
        {
            DataMessage = dataMessage;
            DeviceKey = dataMessage.DeviceKey;
        }

        public IDevComDataMessage DataMessage { get; private set; }
    }
}
