using System.Text;
using FlickerFusionApp.Database.Models;
using FlickerFusionApp.Database.Repositories;
using FlickerFusionApp.Devices;
using FlickerFusionApp.Tasks.AdaptiveTask;
using FlickerFusionApp.Tasks.AutomaticTask;
using FlickerFusionApp.Tasks.SelfControlTask;
using FlickerFusionApp.Tasks.SimpleTask;

namespace FlickerFusionApp.Tasks;

/// <summary>
/// Base class for all settings for specific tasks.
/// </summary>
public abstract class TaskSettingsBase
{
    /// <summary>
    /// Task type which is used in the settings.
    /// </summary>
    public abstract TaskTypes TaskType { get; }
    
    /// <summary>
    /// Readable info string with all task specific settings in a human-readable form.
    /// </summary>
    protected abstract string TaskSpecificInfoString { get; }
    
    protected TaskSettingsBase(StimulusEnum stimulus, int luminance)
    {
        Stimulus = stimulus;
        Luminance = luminance;
    }

    protected TaskSettingsBase(StoredTaskSetting storedTaskSetting)
    {
        // The stored stimulus is a database string; the helper maps it back to the enum.
        Stimulus = StimulusEnumHelper.GetStimulusForDatabaseString(storedTaskSetting.Stimulus);
        Luminance = storedTaskSetting.Luminance;
    }

    /// <summary>
    /// Leaves Stimulus and Luminance at their defaults until a derived class sets them.
    /// </summary>
    protected TaskSettingsBase()
    {
        // Empty constructor required for derivative classes.
    }

    /// <summary>
    /// Fetches all task specific settings from the passed stored task setting. Must be implemented
    /// by each deriving class which has one or more task specific settings.
    /// </summary>
    /// <param name="taskSetting">StoredTaskSetting to populate.</param>
    protected abstract void PopulateTaskSpecificTaskSetting(StoredTaskSetting taskSetting);
    
    /// <summary>
    /// Readable info string with all task details, especially settings.
    /// </summary>
    public string InfoString
    {
        get
        {
            var builder = new StringBuilder();
            builder.AppendLine("Task Type: " + 
                TaskTypesEnumHelper.GetHumanReadableStringForTaskType(TaskType));
            builder.AppendLine("Stimulus: " + 
                               StimulusEnumHelper.GetHumanReadableStringForStimulus(Stimulus));
            // No space after the colon, unlike the other lines.
            builder.AppendLine("Luminance:" + 
                               Luminance.ToString());
            // Appended without a trailing newline; the task-specific text controls its own line
            // breaks.
            builder.Append(TaskSpecificInfoString);
            return builder.ToString();
        }
    }
    
    public string TaskTypeString => TaskTypesEnumHelper.GetHumanReadableStringForTaskType(TaskType);

    /// <summary>
    /// Stimulus selected.
    /// </summary>
    public StimulusEnum Stimulus { get; set; }

    /// <summary>
    /// Luminance of the test.
    /// </summary>
    public int Luminance { get; set; }

    /// <summary>
    /// Retrieves the previously used and stored task settings for a specific task type.
    /// </summary>
    /// <param name="taskType">Task type used to pick the correct settings.</param>
    /// <returns>Last used and interpreted task setting for the task type. Can be null
    /// if the task type is unknown.</returns>
    public static TaskSettingsBase RetrieveStoredTaskSettingForTaskType(TaskTypes taskType)
    {
        // Simple flicker and simple fusion are looked up separately by their own type, though both
        // build SimpleTaskSettings.
        var storedTaskSetting = StoredTaskSettingRepository.Instance.RetrieveSettingsRowForType(taskType);
        TaskSettingsBase taskSettings = null;
        switch (taskType)
        {
            case TaskTypes.SimpleFlicker:
            case TaskTypes.SimpleFusion:
                taskSettings = new SimpleTaskSettings(storedTaskSetting);
                break;
            case TaskTypes.Automatic:
                taskSettings = new AutomaticTaskSettings(storedTaskSetting);
                break;
            case TaskTypes.Adaptive:
                taskSettings = new AdaptiveTaskSettings(storedTaskSetting);
                break;
            case TaskTypes.SelfControl:
                taskSettings = new SelfControlTaskSettings(storedTaskSetting);
                break;
        }
        // Null for any task type not listed above.
        return taskSettings;
    }
    
    /// <summary>
    /// Populates the passed stored task setting with the values from this task setting.
    /// </summary>
    /// <param name="taskSetting">StoredTaskSetting to populate.</param>
    public void PopulateStoredTaskSetting(StoredTaskSetting taskSetting)
    {
        // Base fields are written before the task-specific ones so a derived class may read or
        // override them.
        taskSetting.TaskType = TaskTypesEnumHelper.GetDatabaseStringForTaskType(TaskType);
        taskSetting.Stimulus = StimulusEnumHelper.GetDatabaseStringForStimulus(Stimulus);
        taskSetting.Luminance = Luminance;
        PopulateTaskSpecificTaskSetting(taskSetting);
    }
}
