/*
 * Represents one flicker-fusion Bluetooth device in the UI and speaks its message protocol.
 * Commands are encoded by PayloadCreator and sent through a local SendMessage that blocks for 100
 * ms after each send. They cover start and stop flashing, changing the frequency, running flicker
 * or fusion tasks, and reset. HandleMessage decodes incoming messages into LatestFrequency and the
 * ButtonPressed, FlashRateReceived and TimeOutReceived events. The deviceIsFlashing flag is set by
 * the start calls and cleared by stop, reset and connect. It gates target updates so that late
 * ones are dropped, and OnPropertyChanged forwards base property changes to the formatted display
 * properties.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using FlickerFusionApp.Tasks.SimpleTask;
using LorsaLio;
using LorsaLio.Controls;
using FlickerFusionApp.Database.Repositories;
using ElroRia;

namespace FlickerFusionApp.Devices
{
    public class FlickerFusionViewModel : DeviceBaseViewModel
    {
        #region Private Members

        /// <summary>
        /// Absolute font size for the serial and status lines, computed once in the constructor
        /// from the standardized size 21.0.
        /// </summary>
        double infoFontSize;
        /// <summary>
        /// Null means no known rate, shown as "NA" without units.
        /// </summary>
        double? latestFrequency;

        /// <summary>
        /// Set by StartFlashing and the task runners; while false, TargetUpdate messages are
        /// ignored.
        /// </summary>
        bool deviceIsFlashing;

        #endregion

        #region Public Events

        public event EventHandler<ButtonPressedEventArgs> ButtonPressed;
        public event EventHandler<double> FlashRateReceived;
        public event EventHandler TimeOutReceived;

        #endregion

        #region Public properties

        /// <summary>
        /// FormattedFrequencyString is computed from this value, so its change is raised here as
        /// well.
        /// </summary>
        public double? LatestFrequency
        {
            get { return latestFrequency; }
            set
            {
                SetProperty(ref latestFrequency, value);
                OnPropertyChanged(nameof(FormattedFrequencyString));
            }
        }

        public FormattedString FormattedFrequencyString { get => CreateFormattedString(LatestFrequency); }

        public FormattedString FormattedSerialString
        {
            get => new FormattedString
            {
                Spans =
                {
                    new Span {Text = "Serial: ", FontSize = infoFontSize},
                    new Span {Text = SerialString, FontSize = infoFontSize, FontAttributes = FontAttributes.Bold},
                }
            };
        }

        public string ConnectButtonImageSource => IsConnected ? "disconnect.png" : "connect.png";

        public FormattedString FormattedConnectionStatus
        {
            get => new FormattedString
            {
                Spans =
                {
                    new Span {Text = "Status: ", FontSize = infoFontSize},
                    new Span {Text = ConnectionStatus, TextColor = ConnectionStatusColor, FontSize = infoFontSize, FontAttributes = FontAttributes.Bold},
                }
            };
        }

        #endregion

        #region Constructors

        /// <summary>
        /// When storedDeviceId is null, StoredDeviceId keeps whatever the base assigns;
        /// HandleDiscoverOrConnect replaces it later.
        /// </summary>
        public FlickerFusionViewModel(MobileBluetoothDevice mobileDevice, int? storedDeviceId = null) : base(mobileDevice, false)
        {
            if (storedDeviceId != null)
            {
                StoredDeviceId = storedDeviceId.Value;
            }

            infoFontSize = RelativeControlHelper.GetAbsoluteFontSize(21.0);
        }

        #endregion

        #region Non Public Properties

        protected override int? BatteryMessageId => null;

        protected override int BetweenByteDelayMilliseconds => 0;

        protected override int? InactivityDisconnectSeconds => null;

        protected override PingInfo WpfPingInformation => null;

        #endregion

        #region Public Methods

        /// <summary>
        /// When connected, this call is a disconnect: flashing is stopped without the usual
        /// post-send pause, and the calling thread then blocks for 1000 ms before the toggle.
        /// </summary>
        public void ConnectCommandPassthrough()
        {
            if (IsConnected)
            {
                // If we don't stop flashing, then the next connect attempt causes problems.
                this.StopFlashing(true);
                System.Threading.Thread.Sleep(1000);
            }
            DeviceConnectCommand.Execute(null);
        }

        /// <summary>
        /// Example: 31.25 gives "31.2" at the absolute size for 42, followed by " Hz" at the size
        /// for 24; null gives only "NA" with no units span.
        /// </summary>
        public static FormattedString CreateFormattedString(double? frequency, double frequencyStandardizedFontSize = 42.0, double unitsStandardizedFontSize = 24.0)
        {
            double frequencyAbsoluteFontSize = RelativeControlHelper.GetAbsoluteFontSize(frequencyStandardizedFontSize);
            double unitsAbsoluteFontSize = RelativeControlHelper.GetAbsoluteFontSize(unitsStandardizedFontSize);
            var formattedString = new FormattedString();
            var frequencyString = CreateFrequencyStringNoUnits(frequency);
            formattedString.Spans.Add(new Span { Text = frequencyString, FontSize = frequencyAbsoluteFontSize });

            if (frequency != null)
            {
                formattedString.Spans.Add(new Span { Text = " Hz", FontSize = unitsAbsoluteFontSize });
            }

            return formattedString;
        }

        public static string CreateFrequencyStringWithUnits(double? frequency)
        {
            var frequencyString = CreateFrequencyStringNoUnits(frequency);

            if (frequency != null)
            {
                frequencyString += " Hz";
            }

            return frequencyString;
        }

        public static string CreateFrequencyStringNoUnits(double? frequency)
        {
            if (frequency == null)
            {
                return "NA";
            }

            // Math.Round uses round-half-to-even, and "N1" follows the current culture's
            // separators; for example 12.25 gives "12.2", or "12,2" in a comma-decimal culture.
            return (Math.Round((double)frequency, 1)).ToString("N1");
        }

        public void ResetDevice()
        {
            this.SendMessage((int)DevComPassMessages.ResetDevice);
            // Clearing the flag makes any target updates still in flight be ignored.
            deviceIsFlashing = false;
        }

        public void StartFlashing(IFlashSettings flashSettings)
        {
            // When disconnected, nothing is sent and neither the flag nor the displayed frequency
            // changes.
            if (IsConnected == false)
            {
                return;
            }

            // The flag is set before sending so the device's first TargetUpdate is not dropped.
            deviceIsFlashing = true;
            LatestFrequency = flashSettings.StartingFrequency;
            var messagePayload = PayloadCreator.PayloadForFlashSettings(flashSettings);

            this.SendMessage((int)DevComPassMessages.StartFlash, messagePayload);
        }

        public void ChangeFlashFrequency(double newFrequency)
        {
            // Clamps to the range 1.0 to 100.0 Hz: 0.4 is sent as 1.0 and 120 as 100.0. This runs
            // even when disconnected.
            if (newFrequency < 1.0)
            {
                newFrequency = 1.0;
            }

            if (newFrequency > 100.0)
            {
                newFrequency = 100.0;
            }

            LatestFrequency = newFrequency;

            var newFrequencyPayload = PayloadCreator.PayloadForFrequency(newFrequency);
            this.SendMessage((int)DevComPassMessages.ChangeFrequency, newFrequencyPayload);
        }

        public void StopFlashing(bool isBeforeDisconnect = false)
        {
            if (IsConnected == false)
            {
                return;
            }

            deviceIsFlashing = false;
            LatestFrequency = null;

            if (isBeforeDisconnect)
            {
                // Before a disconnect, the base send is called directly, skipping the 100 ms sleep
                // of the local overload.
                base.SendMessage((int)DevComPassMessages.StopFlash, null, false);
                return;
            }

            this.SendMessage((int)DevComPassMessages.StopFlash);
        }

        /// <summary>
        /// Unlike StartFlashing, this does not check IsConnected; it differs from RunFusionTest
        /// only in the message id.
        /// </summary>
        public void RunFlickerTest(SimpleTaskSettings taskSettings)
        {
            deviceIsFlashing = true;

            var messagePayload = PayloadCreator.PayloadForSimpleTestSettings(taskSettings);

            this.SendMessage((int)DevComPassMessages.StartFlickerTask, messagePayload);
        }

        public void RunFusionTest(SimpleTaskSettings taskSettings)
        {
            deviceIsFlashing = true;

            var messagePayload = PayloadCreator.PayloadForSimpleTestSettings(taskSettings);

            this.SendMessage((int)DevComPassMessages.StartFusionTask, messagePayload);
        }

        public override void HandleMessage(DevComPassthroughMessage e)
        {
            // The base class processes every message first; only this protocol's ids are handled
            // below.
            base.HandleMessage(e);

            var payload = e.DataMessage.Payload;
            switch (e.DataMessage.MessageType)
            {
                case (int)DevComPassMessages.TargetUpdate:
                    if (deviceIsFlashing == false)
                    {
                        // The device controllers don't stop immediately, 
                        // so we need to check to make sure we shouldn't be processing these updates anymore.
                        return;
                    }

                    // The first two payload bytes form a big-endian tick count. For example, 0x03
                    // and 0xE8 give 1000 ticks, times 0.0149, which is 14.9 Hz.
                    LatestFrequency = CalculateFrequency(payload[0], payload[1]);
                    FlashRateReceived?.Invoke(this, (double)LatestFrequency);
                    break;
                case (int)DevComPassMessages.ButtonPress:
                    // Byte 0 is the button code and bytes 1 and 2 are the rate; button presses are
                    // not gated by deviceIsFlashing.
                    LatestFrequency = CalculateFrequency(payload[1], payload[2]);
                    var buttonPressed = ButtonPressEnum.Unknown;
                    // Code 1 maps to FlickerOrDecrease, code 2 to FusionOrIncrease, and any other
                    // code stays Unknown.
                    switch (payload[0])
                    {
                        case 1:
                            buttonPressed = ButtonPressEnum.FlickerOrDecrease;
                            break;
                        case 2:
                            buttonPressed = ButtonPressEnum.FusionOrIncrease;
                            break;
                    }

                    ButtonPressed?.Invoke(this, new ButtonPressedEventArgs(buttonPressed, (double)LatestFrequency));
                    // A runner may clear LatestFrequency once it has the press, so the rate is decoded again.
                    FlashRateReceived?.Invoke(this, CalculateFrequency(payload[1], payload[2]));
                    break;
                case (int)DevComPassMessages.TimeOut:
                    // A timeout clears the display, shows a toast, and then notifies subscribers.
                    LatestFrequency = null;
                    ApplicationHelpers.NotifyUser("No response. Please try again.", false);
                    TimeOutReceived?.Invoke(this, EventArgs.Empty);
                    break;
            }
        }

        public override async Task HandleDiscoverOrConnect(StatusNotificationEventArgs e)
        {
            await base.HandleDiscoverOrConnect(e);

            // A fresh connection starts from a non-flashing state, so stale target updates are
            // ignored until a start call.
            deviceIsFlashing = false;

            // Update our datastore.
            StoredDeviceId = StoredDeviceRepository.Instance.UpdateStoredDevice(BluetoothDevice.Address, BluetoothDevice.Name);
        }

        #endregion

        #region Private and Protected Methods

        protected override void HandleConnecting()
        {
        }

        protected override void HandleConnectionFailed()
        {

        }

        /// <summary>
        /// Maps base property names to the computed display properties built from them. The nested
        /// raise passes through this override again, but it matches no case, so the recursion
        /// stops.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case "IsConnected":
                    OnPropertyChanged(nameof(ConnectButtonImageSource));
                    break;
                case "ConnectionStatus":
                case "ConnectionStatusColor":
                    OnPropertyChanged(nameof(FormattedConnectionStatus));
                    break;
                case "SerialString":
                    OnPropertyChanged(nameof(FormattedSerialString));
                    break;
            }
        }

        private double CalculateFrequency(byte first, byte second)
        {
            // Example: first = 0x01 and second = 0x2C give 300 ticks, times 0.0149, which is 4.47
            // Hz; the largest value, 65535 ticks, gives about 976.5 Hz.
            return 0.0149 * ((first << 8) + second);
        }

        /// <summary>
        /// Calls without the third argument resolve to this overload. It sends with false and then
        /// blocks the calling thread for 100 ms.
        /// </summary>
        private void SendMessage(int messageId, byte[] payload = null)
        {
            base.SendMessage(messageId, payload, false);
            System.Threading.Thread.Sleep(100);
        }

        #endregion
    }
}
