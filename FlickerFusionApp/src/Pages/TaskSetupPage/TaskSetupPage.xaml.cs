/*
 * Constructs a page whose layout is defined in its XAML markup.
 */
namespace FlickerFusionApp.Pages.TaskSetupPage;

public partial class TaskSetupPage : NoNavigationContentPage
{
	public TaskSetupPage()
	{
		InitializeComponent();
	}
}
