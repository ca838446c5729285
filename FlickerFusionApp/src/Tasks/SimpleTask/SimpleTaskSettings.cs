/*
 * Settings for the simple flicker and fusion tasks. Beyond the base stimulus and luminance they
 * hold the task type, a sweep rate and a starting frequency. They can be built from explicit
 * values, from a stored database record or from a task type alone. The class writes them back to a
 * record and supplies per-type defaults.
 */
using System.Text;
using FlickerFusionApp.Devices;
using FlickerFusionApp.Database.Models;

namespace FlickerFusionApp.Tasks.SimpleTask;

public class SimpleTaskSettings : TaskSettingsBase, IFlashSettings
{
    public SimpleTaskSettings(TaskTypes taskType, StimulusEnum stimulus, int luminance, SweepRateEnum sweepRate, double startingFrequency) : base(
        stimulus, luminance)
    {
        TaskType = taskType;
        SweepRate = sweepRate;
        StartingFrequency = startingFrequency;
    }

    public SimpleTaskSettings(StoredTaskSetting storedTaskSetting) : base(storedTaskSetting)
    {
        // Task type and sweep rate are decoded from the record's stored forms. A null starting
        // frequency leaves 0.
        TaskType = TaskTypesEnumHelper.GetTaskTypeForDatabaseString(storedTaskSetting.TaskType);
        SweepRate = SweepRateEnumHelper.GetSweepRateEnumForDatabaseValue(storedTaskSetting.SweepRate);
        if (storedTaskSetting.StartingFrequency is not null)
        {
            StartingFrequency = storedTaskSetting.StartingFrequency.Value;
        }
    }

    /// <summary>
    /// Sets only the task type. The editor view model uses this and then fills in the starting
    /// frequency, while other fields keep their defaults.
    /// </summary>
    public SimpleTaskSettings(TaskTypes taskType)
    {
        TaskType = taskType;
    }

    public override TaskTypes TaskType { get; }

    public SweepRateEnum SweepRate { get; set; }
    public double StartingFrequency { get; set; }

    protected override string TaskSpecificInfoString
    {
        get
        {
            // Produces two lines, each ending in a line break: the readable sweep rate, then for
            // example "Starting Frequency: 40".
            StringBuilder stringBuilder = new();
            stringBuilder.AppendLine("Sweep Rate: " + SweepRateEnumHelper.GetHumanReadableStringForSweepRate(SweepRate));
            stringBuilder.AppendLine("Starting Frequency: " + StartingFrequency);
            return stringBuilder.ToString();
        }
    }

    /// <summary>
    /// Flicker and fusion defaults differ only in starting frequency: 40 for flicker and 20 for
    /// fusion.
    /// </summary>
    public static void CreateFlickerDefaultValues(StoredTaskSetting storedTaskSetting)
    {
        storedTaskSetting.Stimulus = StimulusEnumHelper.GetDatabaseStringForStimulus(StimulusEnum.Coincident);
        storedTaskSetting.Luminance = 100;
        storedTaskSetting.SweepRate = SweepRateEnumHelper.GetDatabaseValueForSweepRate(SweepRateEnum.One);
        storedTaskSetting.StartingFrequency = 40;
    }
    public static void CreateFusionDefaultValues(StoredTaskSetting storedTaskSetting)
    {
        storedTaskSetting.Stimulus = StimulusEnumHelper.GetDatabaseStringForStimulus(StimulusEnum.Coincident);
        storedTaskSetting.Luminance = 100;
        storedTaskSetting.SweepRate = SweepRateEnumHelper.GetDatabaseValueForSweepRate(SweepRateEnum.One);
        storedTaskSetting.StartingFrequency = 20;
    }

    protected override void PopulateTaskSpecificTaskSetting(StoredTaskSetting taskSetting)
    {
        // The sweep rate is stored as its database value, which the record constructor decodes
        // back.
        taskSetting.SweepRate = SweepRateEnumHelper.GetDatabaseValueForSweepRate(SweepRate);
        taskSetting.StartingFrequency = StartingFrequency;
    }
}
