/*
 * The settings view only loads its XAML, and its view model keeps the given settings to show the
 * starting frequency as text followed by " Hz".
 */
using LorsaLio.Controls;

namespace FlickerFusionApp.Tasks.SelfControlTask;

public partial class SelfControlTaskSettingsContentView : ContentView
{
    public SelfControlTaskSettingsContentView()
    {
        InitializeComponent();
    }
}


public class SelfControlTaskSettingsViewModel : TaskSettingsBaseViewModel
{
    private readonly SelfControlTaskSettings taskSettings;

    public SelfControlTaskSettingsViewModel(SelfControlTaskSettings taskSettings) : base(taskSettings)
    {
        this.taskSettings = taskSettings;
    }

    public string StartingFrequency => this.taskSettings.StartingFrequency + " Hz";
}
