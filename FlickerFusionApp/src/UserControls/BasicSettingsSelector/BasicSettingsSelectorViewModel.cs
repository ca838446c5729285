using FlickerFusionApp.Devices;
using FlickerFusionApp.Tasks;
using FlickerFusionApp.Tasks.AutomaticTask;
using FlickerFusionApp.Tasks.SimpleTask;
using FlickerFusionApp.UserControls.CustomSelector;
using LorsaLio.AppStructure;
using System.Collections.ObjectModel;

namespace FlickerFusionApp.UserControls.BasicSettingsSelector
{
    /// <summary>
    /// This is the ViewModel for 'BasicSettingsSelectorControl'.
    /// It has all of the properties for the task page setting controls,
    /// and methods for adding the basic settings to a TaskSettingsBase.
    /// </summary>
    public class BasicSettingsSelectorViewModel: BaseViewModel
    {
        bool isManualControlPanel;
        CustomFrameWithLabelBase selectedStimulusCustomFrame;
        int luminance;
        SweepRatePickerItem selectedSweepRatePickerItem;


        /// <summary>
        /// Chains to the two-argument constructor first, so the stimulus frames and luminance are
        /// set before the sweep rate items are built. First() throws if sweepRate is not one of
        /// Half, One, Two or Four.
        /// </summary>
        public BasicSettingsSelectorViewModel(StimulusEnum stimulus, int luminance, SweepRateEnum sweepRate): this(stimulus, luminance)
        {
            UsesSweepRate = true;

            // All four items are built as non-placeholders, so a view model created through this
            // constructor passes the sweep rate check once the selected item is set.
            SweepRatePickerItems = new ObservableCollection<SweepRatePickerItem>()
                { new SweepRatePickerItem(false, SweepRateEnum.Half),
                    new SweepRatePickerItem(false, SweepRateEnum.One), new SweepRatePickerItem(false, SweepRateEnum.Two),
                    new SweepRatePickerItem(false, SweepRateEnum.Four) };

            SelectedSweepRatePickerItem = SweepRatePickerItems.First(item => item.SweepRate == sweepRate);
        }

        public BasicSettingsSelectorViewModel(StimulusEnum stimulus, int luminance): this()
        {
            // Matches the frame by its display text, so a stimulus with no frame whose label
            // equals its readable string makes First() throw; NotSelected has no frame here.
            SelectedStimulusCustomFrame = StimulusFrameItems.First(item => item.LabelText == StimulusEnumHelper.GetHumanReadableStringForStimulus(stimulus));
            Luminance = luminance;
        }

        /// <summary>
        /// Private so that every instance is built through a public constructor and always receives
        /// a stimulus and luminance.
        /// </summary>
        private BasicSettingsSelectorViewModel()
        {
            UsesSweepRate = false;

            StimulusFrameItems = new List<CustomFrameWithLabelBase>()
                { new StimulusCustomFrame(StimulusEnum.Left), new StimulusCustomFrame(StimulusEnum.Right),
                    new StimulusCustomFrame(StimulusEnum.Coincident), new StimulusCustomFrame(StimulusEnum.Alternate)};
        }

        /// <summary>
        ///  This is used by CustomSlider control (that uses this) for preventing rapid increment/decrement button clicking.
        /// </summary>
        public bool IsManualControlPanel
        {
            get => isManualControlPanel;
            set => SetProperty(ref isManualControlPanel, value);
        }

        public List<CustomFrameWithLabelBase> StimulusFrameItems { get; }

        public CustomFrameWithLabelBase SelectedStimulusCustomFrame
        {
            get => selectedStimulusCustomFrame;
            set => SetProperty(ref selectedStimulusCustomFrame, value);
        }

        /// <summary>
        /// Falls back to NotSelected when no frame is selected or the selected frame is not a
        /// StimulusCustomFrame.
        /// </summary>
        public StimulusEnum SelectedStimulus
        {
            get
            {
                if (SelectedStimulusCustomFrame is not null)
                    if (SelectedStimulusCustomFrame is StimulusCustomFrame customFrame)
                        return customFrame.Stimulus;

                return StimulusEnum.NotSelected;
            }
        }

        public int Luminance
        {
            get => luminance;
            set => SetProperty(ref luminance, value);
        }

        public bool UsesSweepRate { get; }
        /// <summary>
        /// Stays null when UsesSweepRate is false; the picker is hidden then and the sweep rate
        /// members are not read.
        /// </summary>
        public ObservableCollection<SweepRatePickerItem> SweepRatePickerItems { get; }

        public SweepRatePickerItem SelectedSweepRatePickerItem
        {
            get => selectedSweepRatePickerItem;
            set => SetProperty(ref selectedSweepRatePickerItem, value);
        }

        /// <summary>
        /// Checks that the user has selected a stimulus and sweep rate, (if applicable). This 
        /// return value is used to check if the user has selected all basic settings for a task, and
        /// gives access to the main settings page.
        /// </summary>
        /// <returns>true: Meets requirements, false: doesn't meet requirements.</returns>
        public bool AreBaseRequiredValuesSelected()
        {
            if (SelectedStimulusCustomFrame is null)
                return false;

            // Reading IsListPlaceholder assumes a sweep rate item is selected whenever
            // UsesSweepRate is true.
            if (UsesSweepRate)
                if (SelectedSweepRatePickerItem.IsListPlaceholder)
                    return false;

            return true;
        }

        /// <summary>
        /// Applies SelectedStimulus, Luminance, and maybe + SelectedSweepRate to taskSettings.
        /// </summary>
        /// <param name="taskSettings"></param>
        public void AddBasicSettings(TaskSettingsBase taskSettings)
        {
            taskSettings.Stimulus = SelectedStimulus;
            taskSettings.Luminance = Luminance;

            // Task types other than SimpleFlicker, SimpleFusion and Automatic, or settings of a
            // non-matching class, receive no sweep rate even when one is selected.
            if (UsesSweepRate)
            {
                switch (taskSettings.TaskType)
                {
                    case TaskTypes.SimpleFlicker:
                    case TaskTypes.SimpleFusion:
                        if (taskSettings is SimpleTaskSettings simpleTaskSettings)
                            simpleTaskSettings.SweepRate = SelectedSweepRatePickerItem.SweepRate;
                        break;

                    case TaskTypes.Automatic:
                        if (taskSettings is AutomaticTaskSettings automaticTaskSettings)
                            automaticTaskSettings.SweepRate = SelectedSweepRatePickerItem.SweepRate;
                        break;
                }
            }
        }
    }
}
