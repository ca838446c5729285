/*
 * Builds the app's root navigation page and passes hardware back presses on to the shared
 * NavigationPageHelper. GetNavigationPage runs GetMyPage, which first registers each page and task
 * content view with its view model in ViewFactory, then creates the ManageSubjects view model and
 * asks ViewFactory for its page. That page is then wrapped by NavigationPageHelper.
 */
#region Prefix

using LorsaLio.AppStructure;

#endregion

namespace FlickerFusionApp;

public class AppMainPageHelper
{
    /// <summary>
    /// Created on the first read of Instance and reused after that.
    /// </summary>
    private static AppMainPageHelper instance;
    public static AppMainPageHelper Instance => instance ?? (instance = new AppMainPageHelper());

    // All your pages should follow the same pattern, using the classes below + ViewFactory for any page navigation.
    public Pages.ManageSubjectsPage.ManageSubjectsViewModel AppMainViewModelReference { get; private set; }

    /// <summary>
    /// Hands back the result of NavigationPageHelper unchanged; this class adds no back-press logic
    /// of its own.
    /// </summary>
    public async Task<bool> HandleHardwareBackPress()
    {
        return await NavigationPageHelper.Instance.HandleHardwareBackPress();
    }

    public Microsoft.Maui.Controls.NavigationPage GetNavigationPage()
    {
        // Each call runs GetMyPage again, so the registrations repeat and
        // AppMainViewModelReference is replaced with a new view model.
        return NavigationPageHelper.Instance.GetNavigationPage(GetMyPage());
    }

    private Microsoft.Maui.Controls.Page GetMyPage()
    {
        // Register pages, needed for ViewFactory to work.
        ViewFactory.RegisterPage<Pages.ManageSubjectsPage.ManageSubjectsPage, Pages.ManageSubjectsPage.ManageSubjectsViewModel>();
        ViewFactory.RegisterPage<Pages.SubjectPage.SubjectPage, Pages.SubjectPage.SubjectViewModel>();
        ViewFactory.RegisterPage<Pages.SubjectResultsPage.SubjectResultsPage, Pages.SubjectResultsPage.SubjectResultsViewModel>();
        ViewFactory.RegisterPage<Pages.TaskSetupPage.TaskSetupPage, Pages.TaskSetupPage.TaskSetupViewModel>();
        ViewFactory.RegisterPage<Pages.RunTaskPage.RunTaskPage, Pages.RunTaskPage.RunTaskViewModel>();
        ViewFactory.RegisterPage<Pages.TaskResultPage.TaskResultPage, Pages.TaskResultPage.TaskResultViewModel>();
        ViewFactory.RegisterPage<Pages.ManualControlPage.ManualControlPage, Pages.ManualControlPage.ManualControlViewModel>();
        // The device list page is paired with the device manager itself rather than with a view
        // model in the Pages namespace.
        ViewFactory.RegisterPage<Pages.DeviceListPage.DeviceListPage, Devices.FlickerFusionDeviceManager>();
        // One page class is registered twice, once per view model type, so the same
        // ContactSupportPage serves both exception reports and user requests.
        ViewFactory.RegisterPage<Pages.ContactSupportPage, LorsaLio.ContactSupport.ContactSupportViewModelException>();
        ViewFactory.RegisterPage<Pages.ContactSupportPage, LorsaLio.ContactSupport.ContactSupportViewModelUserRequest>();

        // Content views: the task editors of Task Setup and the settings shown with a run or result.
        ViewFactory.RegisterContentView<Tasks.SimpleTask.SimpleTaskEditorContentView, Tasks.SimpleTask.SimpleTaskEditorViewModel>();
        ViewFactory.RegisterContentView<Tasks.AutomaticTask.AutomaticTaskEditorContentView, Tasks.AutomaticTask.AutomaticTaskEditorViewModel>();
        ViewFactory.RegisterContentView<Tasks.AdaptiveTask.AdaptiveTaskEditorContentView, Tasks.AdaptiveTask.AdaptiveTaskEditorViewModel>();
        ViewFactory.RegisterContentView<Tasks.SelfControlTask.SelfControlTaskEditorContentView, Tasks.SelfControlTask.SelfControlTaskEditorViewModel>();
        ViewFactory.RegisterContentView<Tasks.SimpleTask.SimpleTaskSettingsContentView, Tasks.SimpleTask.SimpleTaskSettingsViewModel>();
        ViewFactory.RegisterContentView<Tasks.AutomaticTask.AutomaticTaskSettingsContentView, Tasks.AutomaticTask.AutomaticTaskSettingsViewModel>();
        ViewFactory.RegisterContentView<Tasks.AdaptiveTask.AdaptiveTaskSettingsContentView, Tasks.AdaptiveTask.AdaptiveTaskSettingsViewModel>();
        ViewFactory.RegisterContentView<Tasks.SelfControlTask.SelfControlTaskSettingsContentView, Tasks.SelfControlTask.SelfControlTaskSettingsViewModel>();

        // For this application initial page should be ManageSubjectsPage.
        AppMainViewModelReference = new Pages.ManageSubjectsPage.ManageSubjectsViewModel();

        // This must come after the registrations, because ViewFactory resolves the page from the
        // view model's type.
        return ViewFactory.CreatePage(AppMainViewModelReference);
    }
}
