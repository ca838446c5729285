namespace ElroRia
{
    /// <summary>
    /// Common base of what a connection hands to the manager's event thread: a received message or a
    /// status notification.
    /// </summary>
    public abstract class DevComPassthroughObject
    {
        /// <summary>
        /// Key of the connection the object came from.
        /// </summary>
        public int DeviceKey { get; protected set; }
    }
}
