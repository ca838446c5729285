using System;
using System.Windows.Input;
using FlickerFusionApp.Devices;
using FlickerFusionApp.UserControls.BasicSettingsSelector;
using LorsaLio;
using LorsaLio.AppStructure;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace FlickerFusionApp.Pages.ManualControlPage
{
    /// <summary>
    /// View model for <see cref="ManualControlPage"/>
    /// </summary>
    public class ManualControlViewModel : VerifyBackPressBaseViewModel
    {
        public ManualControlViewModel()
            : base(shouldVerifyBackButtonPress: false,
                   entryBackgroundColor: Colors.Purple,
                   invalidEntryBackgroundColor: Colors.Orange)
        {
            this.BasicSettings = new BasicSettingsSelectorViewModel(StimulusEnum.Right, 100);
            this.BasicSettings.IsManualControlPanel = true;
            // Subscribed after IsManualControlPanel is set, so that assignment does not trigger a
            // flash update. Every later property change of any name sends the current settings.
            this.BasicSettings.PropertyChanged += BasicSettingsPropertyChanged;

            // Runs after BasicSettings exists because this setter calls StartOrUpdateFlashing,
            // which reads BasicSettings. If the device is connected and already flashing, this
            // initial value is sent to it straight away.
            this.Frequency = 30d;

            this.StartFlashingCommand = new Command((exec) =>
            {
                // Start and stop share this key, so a stop pressed within 1000 ms of a start (or
                // the reverse) is ignored as a repeat press.
                if (ApplicationHelpers.CheckForMultiplePresses(nameof(ManualControlPage), 1000))
                {
                    return;
                }

                this.StartOrUpdateFlashing(true);
            });

            this.StopFlashingCommand = new Command((exec) =>
            {
                if (ApplicationHelpers.CheckForMultiplePresses(nameof(ManualControlPage), 1000))
                {
                    return;
                }

                if (this.FlickerFusionDevice?.IsConnected != true)
                {
                    ApplicationHelpers.NotifyUser("Connect device and try again");
                    return;
                }

                // Sent whenever the device is connected, even if nothing is flashing, unlike the
                // back-button path.
                this.FlickerFusionDevice.StopFlashing(isBeforeDisconnect: false);
            });
        }

        /// <summary>
        /// Flicker fusion device manager instance for flash control.
        /// </summary>
        public FlickerFusionDeviceManager FlickerFusionManager => DeviceManager.Instance.FlickerFusionManager;

        /// <summary>
        /// View model for flicker fusion device.
        /// </summary>
        public FlickerFusionViewModel FlickerFusionDevice => DeviceManager.Instance.FlickerFusionDevice;

        /// <summary>
        /// Basic settings selector
        /// </summary>
        private BasicSettingsSelectorViewModel basicSettings;
        public BasicSettingsSelectorViewModel BasicSettings
        {
            get => this.basicSettings;
            set => this.SetProperty(ref this.basicSettings, value);
        }

        /// <summary>
        /// Stimulus flash frequency
        /// </summary>
        private double frequency;
        public double Frequency
        {
            get => this.frequency;
            set
            {
                this.SetProperty(ref this.frequency, value);
                // Called whether or not SetProperty reports a change, so setting the same value
                // again still resends the settings while flashing.
                this.StartOrUpdateFlashing();
            }
        }

        /// <summary>
        /// Command for starting flash manually.
        /// </summary>
        public ICommand StartFlashingCommand { get; }

        /// <summary>
        /// Command for stopping manual flash.
        /// </summary>
        public ICommand StopFlashingCommand { get; }

        /// <inheritdoc/>
        protected override void BackButtonPressed(object sender, EventArgs e)
        {
            // A stop is sent only when a connected device has a LatestFrequency, meaning it is
            // flashing. Leaving the page does nothing otherwise.
            if (this.FlickerFusionDevice?.IsConnected == true && this.FlickerFusionDevice.LatestFrequency.HasValue)
            {
                this.FlickerFusionDevice.StopFlashing(isBeforeDisconnect: false);
            }

            // Called after the stop so the flashing is ended before the base back-press handling
            // runs.
            base.BackButtonPressed(sender, e);
        }

        /// <summary>
        /// Listener for basic settings PropertyChanged event. Underlying input settings are changed.
        /// This method ensures new stimulus is only flashed if stimulus option is selected.
        /// i.e. if not existing stimulus now visible when intensity changes.
        /// </summary>
        /// <param name="sender"><see cref="BasicSettingsSelectorViewModel"/></param>
        /// <param name="e"><see cref="System.ComponentModel.PropertyChangedEventArgs"/></param>
        private void BasicSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.StartOrUpdateFlashing();
        }

        /// <summary>
        /// Underlying input is changed in <see cref="FlickerFusionViewModel.StartFlashing(ManualControlFlashSettings)"/>
        /// </summary>
        private void StartOrUpdateFlashing(bool isStart = false)
        {
            if (this.FlickerFusionDevice?.IsConnected != true) // Only start flashing when flicker fusion device is connected
            {
                if (isStart)
                {
                    ApplicationHelpers.NotifyUser("Connect device and try again");
                }
                return;
            }

            // Only a start can begin flashing. Slider and settings changes only adjust a flash
            // that is already running.
            if (!isStart)
            {
                if (this.FlickerFusionDevice.LatestFrequency.HasValue == false) // Only update flashing characteristics if stimulus already being flashed.
                {                                                               // Non-start calls cover ad hoc frequency change triggered on slider value changed.
                    return;
                }
            }

            // Null here means the required basic values are not chosen yet. Nothing is sent, and
            // the user gets no message, even on an explicit start.
            var settings = this.TryGetSettings();

            if (settings == null)
            {
                return; // Avoid flashing erroneous settings
            }

            // The same call starts flashing and replaces the parameters of a flash that is already
            // running.
            this.FlickerFusionDevice.StartFlashing(settings);
        }

        /// <summary>
        /// Create <see cref="ManualControlFlashSettings"/>
        /// </summary>
        /// <returns><see cref="ManualControlFlashSettings"/>. Returns null if stimulus isnt yet selected.</returns>
        private ManualControlFlashSettings TryGetSettings()
        {
            // Checked first so a stimulus or luminance that has not been selected never reaches
            // the device.
            if (this.BasicSettings.AreBaseRequiredValuesSelected() == false)
            {
                return null;
            }

            return new ManualControlFlashSettings(stimulus: this.BasicSettings.SelectedStimulus,
                                                  luminance: this.BasicSettings.Luminance,
                                                  startingFrequency: this.Frequency);
        }
    }
}
