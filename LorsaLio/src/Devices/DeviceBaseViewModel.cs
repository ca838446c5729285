using System.Windows.Input;
using ElroRia;
using LorsaLio.AppStructure;

namespace LorsaLio
{
    /// <summary>
    /// One physical device. Its connection state follows the communication manager's status
    /// notifications, which DeviceManagerBase routes here on the main thread.
    /// </summary>
    public abstract class DeviceBaseViewModel : BaseViewModel
    {
        private readonly bool useIdentifiedSerial;
        private bool isConnected;
        private string connectionStatus = "Disconnected";
        private Color connectionStatusColor = Colors.Red;
        private string serialString;

        /// <param name="bluetoothDevice">the remote device; its name is shown as the serial until identified</param>
        /// <param name="useIdentifiedSerial">replaces the shown serial by the one the device sends when identified</param>
        protected DeviceBaseViewModel(MobileBluetoothDevice bluetoothDevice, bool useIdentifiedSerial)
        {
            BluetoothDevice = bluetoothDevice;
            this.useIdentifiedSerial = useIdentifiedSerial;
            serialString = bluetoothDevice.Name;

            // Connects, or disconnects a connected device; the notifications that follow set the state.
            DeviceConnectCommand = new Command(() =>
            {
                if (IsConnected)
                {
                    Manager.CommunicationManager.Disconnect(DeviceKey);
                }
                else
                {
                    ConnectDevice();
                }
            });
        }

        public MobileBluetoothDevice BluetoothDevice { get; }

        /// <summary>
        /// Id of the app's stored record of this device.
        /// </summary>
        public int StoredDeviceId { get; set; }

        /// <summary>
        /// Key of the communication manager's link; -1 while none is opened.
        /// </summary>
        internal int DeviceKey { get; private set; } = -1;

        public string SerialString
        {
            get => serialString;
            private set => SetProperty(ref serialString, value);
        }

        public bool IsConnected
        {
            get => isConnected;
            private set => SetProperty(ref isConnected, value);
        }

        public string ConnectionStatus
        {
            get => connectionStatus;
            private set => SetProperty(ref connectionStatus, value);
        }

        public Color ConnectionStatusColor
        {
            get => connectionStatusColor;
            private set => SetProperty(ref connectionStatusColor, value);
        }

        public ICommand DeviceConnectCommand { get; }

        /// <summary>
        /// Message id of a battery query; null: no battery polling. Not used by the mobile framework.
        /// </summary>
        protected abstract int? BatteryMessageId { get; }

        /// <summary>
        /// Pause between bytes for slow device receivers. The phone's manager writes whole frames,
        /// so the mobile framework has no use for it.
        /// </summary>
        protected abstract int BetweenByteDelayMilliseconds { get; }

        /// <summary>
        /// Disconnect after this many seconds without traffic; null: never. Not used by the mobile framework.
        /// </summary>
        protected abstract int? InactivityDisconnectSeconds { get; }

        /// <summary>
        /// Keep-alive of a desktop host; null: no pings.
        /// </summary>
        protected abstract PingInfo WpfPingInformation { get; }

        private static DeviceManagerBase Manager => DeviceManagerBase.Current;

        /// <summary>
        /// Opens a link to this device by its address and keeps the link's key. This device becomes
        /// the manager's MostRecentDevice.
        /// </summary>
        public void ConnectDevice()
        {
            Manager.MostRecentDevice = this;
            DeviceKey = -1;
            DeviceKey = Manager.CommunicationManager.Connect(BluetoothDevice.Address);
            if (DeviceKey < 0)
            {
                SetConnectionState(false, "Connection Failed", Colors.Red);
                HandleConnectionFailed();
            }
        }

        /// <summary>
        /// A data message the device sent.
        /// </summary>
        public virtual void HandleMessage(DevComPassthroughMessage e)
        {
        }

        /// <summary>
        /// The device answered identification: the link is up.
        /// </summary>
        public virtual Task HandleDiscoverOrConnect(StatusNotificationEventArgs e)
        {
            if (useIdentifiedSerial && !string.IsNullOrEmpty(e.Notification.SerialNumber))
            {
                SerialString = e.Notification.SerialNumber;
            }

            SetConnectionState(true, "Connected", Colors.Green);
            return Task.CompletedTask;
        }

        internal Task HandleStatusNotification(DevComPassthroughStatusNotification e)
        {
            switch (e.Kind)
            {
                case DevComPassthroughStatusNotification.StatusKinds.Connecting:
                    DeviceKey = e.DeviceKey;
                    SetConnectionState(false, "Connecting", Colors.Orange);
                    HandleConnecting();
                    break;
                case DevComPassthroughStatusNotification.StatusKinds.ConnectionFailed:
                    SetConnectionState(false, "Connection Failed", Colors.Red);
                    HandleConnectionFailed();
                    break;
                case DevComPassthroughStatusNotification.StatusKinds.Discovered:
                case DevComPassthroughStatusNotification.StatusKinds.Connected:
                    DeviceKey = e.DeviceKey;
                    return HandleDiscoverOrConnect(new StatusNotificationEventArgs(e));
                case DevComPassthroughStatusNotification.StatusKinds.Disconnected:
                    SetConnectionState(false, "Disconnected", Colors.Red);
                    break;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Sends a message to this device.
        /// </summary>
        /// <param name="requireAcknowledgement">the device must acknowledge it; false sends it as a normal message</param>
        /// <returns>false if it could not be queued, e.g. no link</returns>
        protected bool SendMessage(int messageId, byte[] payload, bool requireAcknowledgement)
        {
            var ackHandle = requireAcknowledgement ? DevComManagerCore.AcknowledgementHandling.RequireAcknowledgement : DevComManagerCore.AcknowledgementHandling.Normal;
            return Manager.CommunicationManager.SendMessage(DeviceKey, messageId, ackHandle, payload);
        }

        protected abstract void HandleConnecting();

        protected abstract void HandleConnectionFailed();

        private void SetConnectionState(bool connected, string status, Color color)
        {
            IsConnected = connected;
            ConnectionStatus = status;
            ConnectionStatusColor = color;
        }
    }
}
