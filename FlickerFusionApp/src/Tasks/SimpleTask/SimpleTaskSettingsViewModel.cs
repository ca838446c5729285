/*
 * Read-only display view model for simple task settings. It turns the sweep rate into readable
 * text and the starting frequency into a string such as "40 Hz".
 */
using FlickerFusionApp.Devices;

namespace FlickerFusionApp.Tasks.SimpleTask;

public class SimpleTaskSettingsViewModel : TaskSettingsBaseViewModel
{
    private readonly SimpleTaskSettings taskSettings;

    public SimpleTaskSettingsViewModel(SimpleTaskSettings taskSettings) : base(taskSettings)
    {
        this.taskSettings = taskSettings;
    }

    public string SweepRate => SweepRateEnumHelper.GetHumanReadableStringForSweepRate(taskSettings.SweepRate);
    public string StartingFrequency => taskSettings.StartingFrequency + " Hz";
}
