/*
 * Holds the adaptive task's starting frequency on top of the shared stimulus and luminance
 * settings, and copies it to and from the stored task-setting record.
 */
using FlickerFusionApp.Database.Models;
using FlickerFusionApp.Devices;

namespace FlickerFusionApp.Tasks.AdaptiveTask;

public class AdaptiveTaskSettings: TaskSettingsBase, IFlashSettings
{
    public AdaptiveTaskSettings(StimulusEnum stimulus, int luminance, double startingFrequency): base(stimulus, luminance)
    {
        StartingFrequency = startingFrequency;
    }

    /// <summary>
    /// Returns before reading a null record; a record without a starting frequency leaves
    /// StartingFrequency at 0.
    /// </summary>
    public AdaptiveTaskSettings(StoredTaskSetting storedTaskSetting) : base(storedTaskSetting)
    {
        if (storedTaskSetting is null)
        {
            return;
        }
        
        if (storedTaskSetting.StartingFrequency.HasValue)
        {
            StartingFrequency = storedTaskSetting.StartingFrequency.Value;
        }
    }
    
    public AdaptiveTaskSettings()
    {
    }
    
    public override TaskTypes TaskType => TaskTypes.Adaptive;
    
    public double StartingFrequency { get; set; }

    protected override string TaskSpecificInfoString => $"Starting Frequency: {StartingFrequency}";

    /// <summary>
    /// Hides the base class's static method rather than overriding it; the defaults are the
    /// coincident stimulus, luminance 100 and 20 Hz, which is one of the editor's picker values.
    /// </summary>
    public new static void CreateDefaultValues(StoredTaskSetting storedTaskSetting)
    {
        storedTaskSetting.Stimulus = StimulusEnumHelper.GetDatabaseStringForStimulus(StimulusEnum.Coincident);
        storedTaskSetting.Luminance = 100;
        storedTaskSetting.StartingFrequency = 20;
    }

    protected override void PopulateTaskSpecificTaskSetting(StoredTaskSetting taskSetting)
    {
        taskSetting.StartingFrequency = StartingFrequency;
    }
}
