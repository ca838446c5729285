/*
 * Page that, whenever it appears, asks its view model to repopulate the subject's tasks.
 */
namespace FlickerFusionApp.Pages.SubjectResultsPage;

public partial class SubjectResultsPage : NoNavigationContentPage
{
	public SubjectResultsPage()
	{
		InitializeComponent();
	}

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // With any other or null binding context, appearing loads nothing.
        if (BindingContext is SubjectResultsViewModel vm)
		{
            vm.PopulateTasksForSubject();
        }
    }
}
