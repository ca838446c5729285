#region Prefix

using LorsaLio.AppStructure;
using LorsaLio.Helpers;

#endregion

namespace FlickerFusionApp;

public class AppMainPageHelper
{
    private static AppMainPageHelper instance;
    public static AppMainPageHelper Instance => instance ?? (instance = new AppMainPageHelper());

    // All your pages should follow the same pattern, using the classes below + ViewFactory for any page navigation.
    public Pages.ManageSubjectsPage.ManageSubjectsViewModel AppMainViewModelReference { get; private set; }

    /// <summary>
    /// Back handling is delegated to the shared navigation handler; its result is returned
    /// unchanged.
    /// </summary>
    public async Task<bool> HandleHardwareBackPress()
    {
        return await NavigationPageHelper.Instance.HandleHardwareBackPress();
    }

    public Microsoft.Maui.Controls.NavigationPage GetNavigationPage()
    {
        // Each call re-registers the page and creates a new view model, so
        // AppMainViewModelReference tracks the most recently built navigation page.
        return NavigationPageHelper.Instance.GetNavigationPage(GetMyPage());
    }

    private Microsoft.Maui.Controls.Page GetMyPage()
    {
        // Register pages, needed for ViewFactory to work.
        ViewFactory.RegisterPage<Pages.ManageSubjectsPage.ManageSubjectsPage, Pages.ManageSubjectsPage.ManageSubjectsViewModel>();

        // For this application initial page should be ManageSubjectsPage.
        AppMainViewModelReference = new Pages.ManageSubjectsPage.ManageSubjectsViewModel();

        return ViewFactory.CreatePage(AppMainViewModelReference);
    }
}
