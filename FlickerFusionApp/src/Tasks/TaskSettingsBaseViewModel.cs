using FlickerFusionApp.Devices;
using FlickerFusionApp.Tasks.AdaptiveTask;
using FlickerFusionApp.Tasks.AutomaticTask;
using FlickerFusionApp.Tasks.SelfControlTask;
using FlickerFusionApp.Tasks.SimpleTask;
using LorsaLio.AppStructure;

namespace FlickerFusionApp.Tasks;

/// <summary>
/// View model for the task settings.
/// </summary>
public abstract class TaskSettingsBaseViewModel : BaseViewModel
{
    /// <summary>
    /// Held only for reading; the display properties reflect its current values on each get.
    /// </summary>
    private readonly TaskSettingsBase baseTaskSettings;
        
    protected TaskSettingsBaseViewModel(TaskSettingsBase baseTaskSettings)
    {
        this.baseTaskSettings = baseTaskSettings;
    }

    /// <summary>
    /// Stimulus string as a human readable form.
    /// </summary>
    public string Stimulus => StimulusEnumHelper.GetHumanReadableStringForStimulus(
        baseTaskSettings.Stimulus);

    /// <summary>
    /// Luminance.
    /// </summary>
    public string Luminance => baseTaskSettings.Luminance.ToString();

    /// <summary>
    /// Factory method which picks up the correct task settings based on the
    /// passed base task settings instance.
    /// </summary>
    /// <param name="taskSettings">Base task settings from which the
    /// correct view model is derived.</param>
    public static TaskSettingsBaseViewModel CreateTaskSettingsViewModel(
        TaskSettingsBase taskSettings)
    {
        // Both the task type and the runtime class must match; a mismatch falls through to null.
        switch (taskSettings.TaskType)
        {
            case TaskTypes.SimpleFlicker:
            case TaskTypes.SimpleFusion:
                if (taskSettings is SimpleTaskSettings simpleTaskSettings)
                {
                    return new SimpleTaskSettingsViewModel(simpleTaskSettings);
                }
                break;
            case TaskTypes.Automatic:
                if (taskSettings is AutomaticTaskSettings automaticTaskSettings)
                {
                    return new AutomaticTaskSettingsViewModel(automaticTaskSettings);
                }
                break;
            case TaskTypes.Adaptive:
                if (taskSettings is AdaptiveTaskSettings adaptiveTaskSettings)
                {
                    return new AdaptiveTaskSettingsViewModel(adaptiveTaskSettings);
                }
                break;
            case TaskTypes.SelfControl:
                if (taskSettings is SelfControlTaskSettings selfControlTaskSettings)
                {
                    return new SelfControlTaskSettingsViewModel(selfControlTaskSettings);
                }
                break;
        }
        return null;
    }
}
