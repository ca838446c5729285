/*
 * Code-behind that loads the adaptive task settings layout from its XAML.
 */
using LorsaLio.Controls;

namespace FlickerFusionApp.Tasks.AdaptiveTask;

public partial class AdaptiveTaskSettingsContentView : ContentView
{
	public AdaptiveTaskSettingsContentView()
	{
		InitializeComponent();
	}
}
