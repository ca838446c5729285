using FlickerFusionApp.UserControls.BasicSettingsSelector;

namespace FlickerFusionApp.Tasks.SimpleTask;

/// <summary>
/// Content view for editing the settings of a simple task.
/// </summary>
public partial class SimpleTaskEditorContentView : ContentView
{
    public SimpleTaskEditorContentView()
    {
        InitializeComponent();
    }
}
