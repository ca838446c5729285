/*
 * Backs the editor for automatic task settings. The view snaps the delay slider to whole seconds.
 * The view model selects the picker items that match the saved flicker and fusion starting
 * frequencies to within 0.1. It keeps a delay label in step with the delay value, and builds new
 * AutomaticTaskSettings only when both selected items carry a frequency.
 */
using System.Collections.ObjectModel;
using LorsaLio.Controls;
using FlickerFusionApp.Devices;

namespace FlickerFusionApp.Tasks.AutomaticTask
{
    public partial class AutomaticTaskEditorContentView : ContentView
    {
        public AutomaticTaskEditorContentView()
        {
            InitializeComponent();
        }

        private void DelaySliderOnValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (sender is Slider newSlider)
            {
                // Writing the rounded value back snaps the slider to whole seconds; the
                // ValueChanged this raises then rounds to the same value.
                newSlider.Value = Math.Round(e.NewValue);
            }
        }
    }


    public class AutomaticTaskEditorViewModel : TaskEditorViewModelBase
    {
        private StartingFrequencyItem selectedFlickerStartingFrequencyItem;
        private StartingFrequencyItem selectedFusionStartingFrequencyItem;
        private double delay;

        public AutomaticTaskEditorViewModel(
            AutomaticTaskSettings taskSettings) : base(taskSettings.Stimulus, taskSettings.Luminance, taskSettings.SweepRate)
        {
            FlickerStartingFrequencyPickerItems = StartingFrequencyItem.FlickerStartingFrequencyPickerItems;
            // First throws if no item lies within 0.1 of the saved frequency; for example, a saved
            // 30.05 matches an item of 30.
            SelectedFlickerStartingFrequencyItem = FlickerStartingFrequencyPickerItems.First(
                item => item.StartingFrequency.HasValue && Math.Abs(
                    item.StartingFrequency.Value - taskSettings.FlickerStartingFrequency) < .1d);

            FusionStartingFrequencyPickerItems = StartingFrequencyItem.FusionStartingFrequencyPickerItems;
            SelectedFusionStartingFrequencyItem = FusionStartingFrequencyPickerItems.First(
                item => item.StartingFrequency.HasValue 
                        && Math.Abs(
                            item.StartingFrequency.Value - taskSettings.FusionStartingFrequency) < 
                        .1d);

            // Assigning through the Delay setter also raises the DelayString notification, so the
            // label starts in step.
            Delay = taskSettings.DelaySeconds;
        }

        public ObservableCollection<StartingFrequencyItem> FlickerStartingFrequencyPickerItems { get; }

        public StartingFrequencyItem SelectedFlickerStartingFrequencyItem
        {
            get => this.selectedFlickerStartingFrequencyItem;
            set => SetProperty(ref this.selectedFlickerStartingFrequencyItem, value);
        }

        public ObservableCollection<StartingFrequencyItem> FusionStartingFrequencyPickerItems { get; }

        public StartingFrequencyItem SelectedFusionStartingFrequencyItem
        {
            get => this.selectedFusionStartingFrequencyItem;
            set => SetProperty(ref this.selectedFusionStartingFrequencyItem, value);
        }


        public double Delay
        {
            get => this.delay;
            set
            {
                this.SetProperty(ref this.delay, value);
                // DelayString is computed from Delay and has no setter, so without this call a
                // bound label would keep showing the old delay.
                OnPropertyChanged("DelayString");
            }
        }

        /// <summary>
        /// N0 shows no decimals and may add group separators, so a delay of 12.6 reads "Delay: 13
        /// s".
        /// </summary>
        public string DelayString => "Delay: " + this.Delay.ToString("N0") + " s";


        protected override TaskSettingsBase TryGetTaskSpecificSettings()
        {
            // A selected item with no StartingFrequency, such as a placeholder entry, makes this
            // return null instead of settings.
            bool noErrors = SelectedFlickerStartingFrequencyItem.StartingFrequency.HasValue;
            noErrors = SelectedFusionStartingFrequencyItem.StartingFrequency.HasValue ? 
                noErrors : false;

            return !noErrors ? null :
                new AutomaticTaskSettings
                {
                    FlickerStartingFrequency = SelectedFlickerStartingFrequencyItem.StartingFrequency.Value,
                    FusionStartingFrequency = SelectedFusionStartingFrequencyItem.StartingFrequency.Value,
                    DelaySeconds = this.Delay
                };
        }
    }
}
