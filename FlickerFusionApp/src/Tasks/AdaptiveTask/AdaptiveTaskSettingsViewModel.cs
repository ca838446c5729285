/*
 * Presents an adaptive task's starting frequency as display text, so a value of 20 becomes "20
 * Hz".
 */
namespace FlickerFusionApp.Tasks.AdaptiveTask;

public class AdaptiveTaskSettingsViewModel : TaskSettingsBaseViewModel
{
    private readonly AdaptiveTaskSettings taskSettings;

    public AdaptiveTaskSettingsViewModel(AdaptiveTaskSettings taskSettings) : base(taskSettings)
    {
        this.taskSettings = taskSettings;
    }

    public string StartingFrequency => $"{taskSettings.StartingFrequency} Hz";
}
