/*
 * Code-behind that loads the adaptive task editor layout from its XAML.
 */
using LorsaLio.Controls;

namespace FlickerFusionApp.Tasks.AdaptiveTask;

public partial class AdaptiveTaskEditorContentView : ContentView
{
	public AdaptiveTaskEditorContentView()
	{
		InitializeComponent();
	}
}
