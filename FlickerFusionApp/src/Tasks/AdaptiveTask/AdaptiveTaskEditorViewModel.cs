/*
 * View model for editing an adaptive task: it offers a fixed list of four starting frequencies,
 * preselects the one matching the given settings, and turns the chosen item back into a new
 * settings object. The base class receives the stimulus and luminance, so this class handles only
 * the starting frequency.
 */
using FlickerFusionApp.Devices;
using System.Collections.ObjectModel;
using System.Linq;

namespace FlickerFusionApp.Tasks.AdaptiveTask;

public class AdaptiveTaskEditorViewModel: TaskEditorViewModelBase
{
    public AdaptiveTaskEditorViewModel(AdaptiveTaskSettings taskSettings) : base(taskSettings.Stimulus, taskSettings.Luminance)
    {
        StartingFrequencyPickerItems = new ObservableCollection<StartingFrequencyItem>()
        {
            new StartingFrequencyItem(false, 10, "10 Hz (Flicker)"),
            new StartingFrequencyItem(false, 20, "20 Hz (Flicker)"),
            new StartingFrequencyItem(false, 50, "50 Hz (Fusion)"),
            new StartingFrequencyItem(false, 80, "80 Hz (Fusion)")
        };

        // First throws if no item lies within 0.1 Hz of the settings' frequency, so that frequency
        // must be 10, 20, 50 or 80.
        SelectedStartingFrequencyItem =
            StartingFrequencyPickerItems.First(item =>
                item.StartingFrequency.HasValue &&
                Math.Abs(item.StartingFrequency.Value - taskSettings.StartingFrequency) < 0.1);
    }

    private StartingFrequencyItem selectedStartingFrequencyItem;

    public ObservableCollection<StartingFrequencyItem> StartingFrequencyPickerItems { get; }

    public StartingFrequencyItem SelectedStartingFrequencyItem
    {
        get => selectedStartingFrequencyItem;
        set => SetProperty(ref selectedStartingFrequencyItem, value);
    }

    protected override TaskSettingsBase? TryGetTaskSpecificSettings()
    {
        // Returns null when the selected item has no frequency; otherwise the new settings, built
        // with the parameterless constructor, hold only the starting frequency.
        if (SelectedStartingFrequencyItem.StartingFrequency.HasValue)
        {
            AdaptiveTaskSettings taskSettings = new AdaptiveTaskSettings();
            taskSettings.StartingFrequency = SelectedStartingFrequencyItem.StartingFrequency.Value;
            return taskSettings;
        }

        return null;
    }
}
