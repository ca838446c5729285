
/*
 * Code-behind for a page whose layout is declared in XAML.
 */
namespace FlickerFusionApp.Pages.SubjectPage;

public partial class SubjectPage : NoNavigationContentPageHandleBackPress
{
    public SubjectPage()
    {
        // Loads the controls declared in the XAML before the page is used.
        InitializeComponent();
    }
}
