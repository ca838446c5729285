using ElroRia;

namespace LorsaLio
{
    /// <summary>
    /// A connection status change of one device, as the communication manager reported it.
    /// </summary>
    public class StatusNotificationEventArgs : EventArgs
    {
        public StatusNotificationEventArgs(DevComPassthroughStatusNotification notification)
        {
            Notification = notification;
        }

        /// <summary>
        /// Kind, device key, serial, name and connection state.
        /// </summary>
        public DevComPassthroughStatusNotification Notification { get; }
    }
}
