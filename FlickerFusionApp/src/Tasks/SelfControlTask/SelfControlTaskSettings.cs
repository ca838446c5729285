/*
 * Settings for the self-control task. Besides the base stimulus and luminance they carry a
 * starting frequency. The class converts to and from a stored database record and fills a new
 * record with defaults.
 */
using FlickerFusionApp.Database.Models;
using FlickerFusionApp.Devices;

namespace FlickerFusionApp.Tasks.SelfControlTask;

public class SelfControlTaskSettings : TaskSettingsBase, IFlashSettings
{
    public SelfControlTaskSettings(StimulusEnum stimulus, int luminance, double startingFrequency) : base(stimulus, luminance)
    {
        StartingFrequency = startingFrequency;
    }

    public SelfControlTaskSettings(StoredTaskSetting storedTaskSetting) : base(storedTaskSetting)
    {
        // A stored record without a starting frequency leaves StartingFrequency at 0.
        if (storedTaskSetting is not null)
        {
            if (storedTaskSetting.StartingFrequency is not null)
            {
                StartingFrequency = storedTaskSetting.StartingFrequency.Value;
            }
        }
    }

    public SelfControlTaskSettings()
    {
    }

    public override TaskTypes TaskType => TaskTypes.SelfControl;

    public double StartingFrequency { get; set; }
    protected override string TaskSpecificInfoString => "Starting Frequency: " + StartingFrequency;

    /// <summary>
    /// Defaults are the coincident stimulus, luminance 100 and a starting frequency of 20.
    /// </summary>
    public static void CreateDefaultValues(StoredTaskSetting storedTaskSetting)
    {
        storedTaskSetting.Stimulus = StimulusEnumHelper.GetDatabaseStringForStimulus(StimulusEnum.Coincident);
        storedTaskSetting.Luminance = 100;
        storedTaskSetting.StartingFrequency = 20d;
    }

    /// <summary>
    /// The starting frequency is the only task-specific field written to the record.
    /// </summary>
    protected override void PopulateTaskSpecificTaskSetting(StoredTaskSetting taskSetting)
    {
        taskSetting.StartingFrequency = StartingFrequency;
    }
}
