/*
 * Editor view model for the simple flicker and fusion tasks. The base holds stimulus, luminance
 * and sweep rate. This class offers a fixed list of starting frequencies chosen by task type and
 * preselects the one matching the current settings.
 */
using System.Collections.ObjectModel;
using FlickerFusionApp.Devices;

namespace FlickerFusionApp.Tasks.SimpleTask;

public class SimpleTaskEditorViewModel : TaskEditorViewModelBase
{
    private readonly TaskTypes taskType;

    public SimpleTaskEditorViewModel(SimpleTaskSettings taskSettings) : base(
        taskSettings.Stimulus, taskSettings.Luminance, taskSettings.SweepRate)
    {
        taskType = taskSettings.TaskType;
        switch (taskSettings.TaskType)
        {
            case TaskTypes.SimpleFlicker:
                StartingFrequencyPickerItems = StartingFrequencyItem.FusionStartingFrequencyPickerItems;
                break;
            case TaskTypes.SimpleFusion:
                StartingFrequencyPickerItems = StartingFrequencyItem.FlickerStartingFrequencyPickerItems;
                break;
        }

        // First throws when no item lies within 0.1 of the stored frequency, so stored values must
        // match the picker's list; for example, 40.05 matches an item of 40.
        SelectedStartingFrequencyItem = StartingFrequencyPickerItems.First(item =>
            item.StartingFrequency is not null && Math.Abs(item.StartingFrequency.Value - taskSettings.StartingFrequency) < 0.1);
    }

    public ObservableCollection<StartingFrequencyItem> StartingFrequencyPickerItems { get; }

    private StartingFrequencyItem selectedStartingFrequencyItem;
    public StartingFrequencyItem SelectedStartingFrequencyItem
    {
        get => selectedStartingFrequencyItem;
        set => SetProperty(ref selectedStartingFrequencyItem, value);
    }

    /// <summary>
    /// Returns null when the selected item has no frequency. Otherwise the new settings keep the
    /// original task type and carry only the chosen frequency.
    /// </summary>
    protected override TaskSettingsBase? TryGetTaskSpecificSettings()
    {
        if (SelectedStartingFrequencyItem.StartingFrequency.HasValue)
        {
            return new SimpleTaskSettings(taskType)
            {
                StartingFrequency = SelectedStartingFrequencyItem.StartingFrequency.Value
            };
        }

        return null;
    }
}
