/*
 * Builds the app's main page and every registered view model's view on the test platform, using
 * the database, device manager and App that AppTestPlatform.Init makes current before each test.
 * The view models are made as the app makes them, some from settings stored in that database.
 */
using FlickerFusionApp.Devices;
using FlickerFusionApp.Pages.ManageSubjectsPage;
using FlickerFusionApp.Pages.ManualControlPage;
using FlickerFusionApp.Pages.RunTaskPage;
using FlickerFusionApp.Pages.SubjectPage;
using FlickerFusionApp.Pages.SubjectResultsPage;
using FlickerFusionApp.Pages.TaskResultPage;
using FlickerFusionApp.Pages.TaskSetupPage;
using FlickerFusionApp.Tasks;
using FlickerFusionApp.Tasks.AdaptiveTask;
using FlickerFusionApp.Tasks.AutomaticTask;
using FlickerFusionApp.Tasks.SelfControlTask;
using FlickerFusionApp.Tasks.SimpleTask;
using LorsaLio;
using LorsaLio.AppStructure;
using LorsaLio.ContactSupport;
using FlickerFusionApp.Tests.LorsaLioTests;
using Xunit;

namespace FlickerFusionApp.Tests.AppTests;

/// <summary>
/// Shares the collection with the Android tests, so xUnit runs them one after another and never in
/// parallel on the shared static state.
/// </summary>
[Collection("LorsaLio")]
public class AppTests
{
    public AppTests()
    {
        AppTestPlatform.Init();
    }

    [Fact]
    public void AppBuildsItsMainPage()
    {
        var navigationPage = AppTestPlatform.ShowApp();

#pragma warning disable CS0618 // MainPage is what the app's code reads
        Assert.Same(navigationPage, Application.Current.MainPage);
#pragma warning restore CS0618
        var root = Assert.IsType<Pages.ManageSubjectsPage.ManageSubjectsPage>(navigationPage.RootPage);
        Assert.IsType<ManageSubjectsViewModel>(root.BindingContext);
        // The root page's binding context must be the very view model that AppMainPageHelper
        // holds, not a copy of it.
        Assert.Same(AppMainPageHelper.Instance.AppMainViewModelReference, root.BindingContext);

        // Its first appearance made the database, restored the stored device and bound the device bar.
        TestPlatform.WaitUntil(() => root.FindByName<VisualElement>("MyDeviceBar").BindingContext is UserControls.DeviceBar.DeviceBarViewModel);
        Assert.IsType<UserControls.DeviceBar.DeviceBarViewModel>(root.FindByName<VisualElement>("MyDeviceBar").BindingContext);
    }

    /// <summary>Each registered view model, made as the app makes it.</summary>
    private static readonly Dictionary<string, Func<BaseViewModel>> ViewModels = new()
    {
        ["ManageSubjects"] = () => new ManageSubjectsViewModel(),
        ["Subject"] = () => new SubjectViewModel(),
        ["SubjectResults"] = () => new SubjectResultsViewModel(new Database.Models.Subject { LastName = "Doe", FirstName = "Jo", Identifier = "7" }),
        ["TaskSetup"] = () => new TaskSetupViewModel(null),
        ["RunTask"] = () => new RunTaskViewModel(null),
        ["TaskResult"] = () => new TaskResultViewModel(new SimpleTaskViewModel(Simple()), null),
        ["ManualControl"] = () => new ManualControlViewModel(),
        ["DeviceList"] = () => DeviceManager.Instance.FlickerFusionManager,
        ["ContactSupportException"] = () => new ContactSupportViewModelException("System.Exception: test", false, ""),
        ["ContactSupportUserRequest"] = () => new ContactSupportViewModelUserRequest(""),
        ["SimpleEditor"] = () => new SimpleTaskEditorViewModel((SimpleTaskSettings)Stored(TaskTypes.SimpleFusion)),
        ["AutomaticEditor"] = () => new AutomaticTaskEditorViewModel((AutomaticTaskSettings)Stored(TaskTypes.Automatic)),
        ["AdaptiveEditor"] = () => new AdaptiveTaskEditorViewModel((AdaptiveTaskSettings)Stored(TaskTypes.Adaptive)),
        ["SelfControlEditor"] = () => new SelfControlTaskEditorViewModel((SelfControlTaskSettings)Stored(TaskTypes.SelfControl)),
        ["SimpleSettings"] = () => TaskSettingsBaseViewModel.CreateTaskSettingsViewModel(Simple()),
        ["AutomaticSettings"] = () => TaskSettingsBaseViewModel.CreateTaskSettingsViewModel(Stored(TaskTypes.Automatic)),
        ["AdaptiveSettings"] = () => TaskSettingsBaseViewModel.CreateTaskSettingsViewModel(Stored(TaskTypes.Adaptive)),
        ["SelfControlSettings"] = () => TaskSettingsBaseViewModel.CreateTaskSettingsViewModel(Stored(TaskTypes.SelfControl)),
    };

    /// <summary>
    /// Each dictionary key becomes one theory case.
    /// </summary>
    public static TheoryData<string> Registrations => new(ViewModels.Keys);

    /// <summary>
    /// Reads the settings stored in the run's database, which Init created when it was missing.
    /// </summary>
    private static TaskSettingsBase Stored(TaskTypes type) => TaskSettingsBase.RetrieveStoredTaskSettingForTaskType(type);

    private static SimpleTaskSettings Simple() => new(TaskTypes.SimpleFlicker, StimulusEnum.Coincident, 50, SweepRateEnum.Half, 31.2);

    [Theory]
    [MemberData(nameof(Registrations))]
    public void EveryRegisteredViewModelGetsItsViewLoadedWithTheAppResources(string name)
    {
        // A new App and window for each case means the app's resources are loaded when the view is
        // built.
        AppTestPlatform.ShowApp();
        var viewModel = ViewModels[name]();

        // Editor and settings view models get a content view. Device manager view models build
        // their page through their own page properties. Every other view model gets a page from
        // ViewFactory.
        VisualElement view = viewModel is TaskEditorViewModelBase or TaskSettingsBaseViewModel
            ? ViewFactory.CreateContentView(viewModel, null)
            : viewModel is SpecificDeviceManagerBaseViewModel manager ? manager.CreatePageProperties().CreatePage(manager) : ViewFactory.CreatePage(viewModel);

        Assert.Same(viewModel, view.BindingContext);
        // The view type must come from the app, not from a LorsaLio fallback.
        Assert.StartsWith("FlickerFusionApp.", view.GetType().FullName);
        // Skip(1) leaves out the view itself, so the view must have at least one child, which
        // shows that its content was loaded.
        Assert.NotEmpty(view.GetVisualTreeDescendants().Skip(1));
    }
}
