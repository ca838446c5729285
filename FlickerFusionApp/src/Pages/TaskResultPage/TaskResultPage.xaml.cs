using FlickerFusionApp.UserControls.TwoToneThickLine;
using FlickerFusionApp.UserControls.TopBar;
using LorsaLio;
using LorsaLio.Controls;
using Microsoft.Maui.Controls.Shapes;


namespace FlickerFusionApp.Pages.TaskResultPage;

public partial class TaskResultPage :NoNavigationContentPageHandleBackPress
{
    public TaskResultPage()
    {
		InitializeComponent();
    }

    protected override void OnAppearing()
    {
		base.OnAppearing();

		//for the time being, merely assume that the results have not been saved, and those changes have not been undone
		if (BindingContext is TaskResultViewModel vm)
		{
			// Runs on every appearance, so coming back to this page flags the result unsaved
			// again, even after a save.
			vm.AreUnsavedChanges = true;
		}

	}


}
