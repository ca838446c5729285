/*
 * Editor view model for the self-control task. The base view model holds stimulus and luminance,
 * and this class adds an editable starting frequency. Its override packs that frequency into new
 * settings when task-specific settings are requested.
 */
using FlickerFusionApp.Devices;

namespace FlickerFusionApp.Tasks.SelfControlTask;

public class SelfControlTaskEditorViewModel : TaskEditorViewModelBase
{
    public SelfControlTaskEditorViewModel(SelfControlTaskSettings taskSettings) : base(
        taskSettings.Stimulus, taskSettings.Luminance)
    {
        StartingFrequency = taskSettings.StartingFrequency;
    }

    private double startingFrequency;
    public double StartingFrequency
    {
        get => startingFrequency;
        set => SetProperty(ref startingFrequency, value);
    }

    protected override TaskSettingsBase TryGetTaskSpecificSettings()
    {
        return new SelfControlTaskSettings
        {
            StartingFrequency = StartingFrequency
        };
    }
}
