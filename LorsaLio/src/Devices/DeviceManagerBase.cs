using ElroRia;
using Application = Microsoft.Maui.Controls.Application;

namespace LorsaLio
{
    /// <summary>
    /// The app-wide device hub, meant to live as long as the app. It takes the platform's
    /// <see cref="IDevComMobileManager"/> from DependencyService, starts it and routes its messages,
    /// status notifications and discoveries to the device view models of
    /// <see cref="SpecificDeviceManagers"/>. The manager raises its events on its own worker thread;
    /// they are handed to the app's main thread before any view model sees them.
    /// </summary>
    public abstract class DeviceManagerBase
    {
        private readonly bool reportDeviceErrors;

        /// <summary>
        /// The dispatcher of the thread that built the hub, used while the app has no Application.
        /// </summary>
        private readonly IDispatcher constructionDispatcher = Dispatcher.GetForCurrentThread();

        /// <param name="callbacks">the app's permission, message and exception callbacks</param>
        /// <param name="reportDeviceErrors">shows error reports of a device and communication errors to the user</param>
        protected DeviceManagerBase(ICallbackMethods callbacks, bool reportDeviceErrors)
        {
            this.reportDeviceErrors = reportDeviceErrors;
            Callbacks = callbacks;
            Current = this;

            CommunicationManager = DependencyService.Get<IDevComMobileManager>();
            CommunicationManager.ReceiveMessage += CommunicationManagerReceiveMessage;
            CommunicationManager.DeviceStatusNotification += CommunicationManagerDeviceStatusNotification;
            CommunicationManager.ExceptionNotification += CommunicationManagerExceptionNotification;
            CommunicationManager.DeviceDiscovered += CommunicationManagerDeviceDiscovered;
            CommunicationManager.DiscoveryFinished += CommunicationManagerDiscoveryFinished;
            CommunicationManager.Start();
        }

        /// <summary>
        /// The hub last constructed; the device view models reach the manager and callbacks through it.
        /// </summary>
        internal static DeviceManagerBase Current { get; private set; }

        internal ICallbackMethods Callbacks { get; }

        public IDevComMobileManager CommunicationManager { get; }

        public List<SpecificDeviceManagerBaseViewModel> SpecificDeviceManagers { get; protected set; } = new List<SpecificDeviceManagerBaseViewModel>();

        /// <summary>
        /// The device being connected: notifications for a key no device holds yet go to it.
        /// </summary>
        public DeviceBaseViewModel MostRecentDevice { get; set; }

        /// <summary>
        /// Runs the action on the main thread: through the Application's dispatcher, else the one
        /// captured at construction; inline when already there or when no dispatcher exists.
        /// </summary>
        internal void RunOnMainThread(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher ?? constructionDispatcher;
            if (dispatcher != null && dispatcher.IsDispatchRequired)
            {
                dispatcher.Dispatch(() => RunHandled(action));
            }
            else
            {
                RunHandled(action);
            }
        }

        private void RunHandled(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Callbacks.HandleException(ex, false);
            }
        }

        /// <summary>
        /// By key (the device being connected first, should a key be reused); then by the identified
        /// serial; then the device being connected if it holds no key yet.
        /// </summary>
        private DeviceBaseViewModel FindDevice(int deviceKey, string serialNumber = null)
        {
            var devices = SpecificDeviceManagers.SelectMany(manager => manager.Devices).Prepend(MostRecentDevice).Where(device => device != null).ToList();
            return devices.FirstOrDefault(device => device.DeviceKey == deviceKey)
                ?? devices.FirstOrDefault(device => serialNumber != null && device.SerialString == serialNumber)
                ?? (MostRecentDevice?.DeviceKey < 0 ? MostRecentDevice : null);
        }

        private void CommunicationManagerReceiveMessage(object sender, DevComPassthroughMessage e)
        {
            RunOnMainThread(() => FindDevice(e.DeviceKey)?.HandleMessage(e));
        }

        private void CommunicationManagerDeviceStatusNotification(object sender, DevComPassthroughStatusNotification e)
        {
            switch (e.Kind)
            {
                case DevComPassthroughStatusNotification.StatusKinds.Error:
                case DevComPassthroughStatusNotification.StatusKinds.CommunicationError:
                    if (reportDeviceErrors)
                    {
                        Callbacks.ShowUserMessage(new UserMessage($"{e.DeviceName} {e.SerialNumber}: {e.Text ?? "communication error"}"));
                    }
                    break;
                case DevComPassthroughStatusNotification.StatusKinds.DuplicateMessage:
                case DevComPassthroughStatusNotification.StatusKinds.DebugInfo:
                    break;
                default:
                    RunOnMainThread(async () =>
                    {
                        var device = FindDevice(e.DeviceKey, e.SerialNumber);
                        if (device != null)
                        {
                            try
                            {
                                await device.HandleStatusNotification(e);
                            }
                            catch (Exception ex)
                            {
                                Callbacks.HandleException(ex, false);
                            }
                        }
                    });
                    break;
            }
        }

        private void CommunicationManagerExceptionNotification(object sender, ExceptionNotification e)
        {
            RunOnMainThread(() => Callbacks.HandleException(e.Exception, false));
        }

        private void CommunicationManagerDeviceDiscovered(object sender, MobileBluetoothDevice e)
        {
            RunOnMainThread(() => SpecificDeviceManagers.ForEach(manager => manager.AddDiscoveredDevice(e)));
        }

        private void CommunicationManagerDiscoveryFinished(object sender, EventArgs e)
        {
            RunOnMainThread(() => SpecificDeviceManagers.ForEach(manager => manager.EndDiscovery()));
        }
    }
}
