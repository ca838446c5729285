/*
 * Drives the app's task setup page, device bar, task settings view, preview run and top-bar menu
 * from test code. The tests check that control input reaches the view models, that later
 * view-model changes reach the controls, and that accepted settings come back when the setup page
 * is reopened. Each test builds pages through ViewFactory from a view model and finds controls by
 * walking the visual tree. Taps are simulated by invoking the recognizer's SendTapped through
 * reflection, and slider and picker values are set directly. The preview test also uses the
 * platform's device hub to answer the app's messages.
 */
using System.Reflection;
using ElroRia;
using FlickerFusionApp.Devices;
using FlickerFusionApp.Pages.SubjectPage;
using FlickerFusionApp.Pages.TaskResultPage;
using FlickerFusionApp.Pages.TaskSetupPage;
using FlickerFusionApp.Tasks;
using FlickerFusionApp.Tasks.SimpleTask;
using FlickerFusionApp.Tests.AppTests;
using FlickerFusionApp.Tests.LorsaLioTests;
using FlickerFusionApp.UserControls.BasicSettingsSelector;
using FlickerFusionApp.UserControls.CustomSelector;
using FlickerFusionApp.UserControls.CustomSlider;
using FlickerFusionApp.UserControls.DeviceBar;
using FlickerFusionApp.UserControls.TopBar;
using LorsaLio;
using LorsaLio.AppStructure;
using LorsaLio.Controls;
using Microsoft.Maui.Controls.Internals;
using Xunit;

namespace FlickerFusionApp.Tests.InputTests;

/// <summary>The task setup, device bar, settings and menu controls read and write their view models.</summary>
[Collection("LorsaLio")]
public class InputTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test starts with the app shown afresh;
    /// the preview and menu tests work on this navigation page.
    /// </summary>
    private readonly NavigationPage navigationPage = AppTestPlatform.ShowApp();

    /// <summary>
    /// Looked up with both public and non-public flags, so it is found whichever its visibility;
    /// Tap invokes it with the view as sender and a null parameter.
    /// </summary>
    private static readonly MethodInfo SendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

    /// <summary>
    /// Collects every descendant of root of type T in the order the tree walk yields them, which
    /// the helpers below index into.
    /// </summary>
    private static T[] All<T>(Element root) => root.GetVisualTreeDescendants().OfType<T>().ToArray();

    /// <summary>
    /// Single throws when no tile or more than one tile carries the text, so a renamed or
    /// duplicated label fails the test here.
    /// </summary>
    private static CustomFrameWithLabelBase Tile(Element root, string text) => All<CustomFrameWithLabelBase>(root).Single(tile => tile.LabelText == text);

    /// <summary>
    /// The view must carry exactly one TapGestureRecognizer, or Single throws.
    /// </summary>
    private static void Tap(View view) => SendTapped.Invoke(view.GestureRecognizers.OfType<TapGestureRecognizer>().Single(), new object[] { view, null });

    /// <summary>
    /// A tile counts as highlighted only when its background is exactly Colors.Black.
    /// </summary>
    private static bool Highlighted(CustomFrameWithLabelBase tile) => tile.BackgroundColor == Colors.Black;

    private static (TaskSetupViewModel ViewModel, Page Page) OpenTaskSetup()
    {
        // Each call builds a new view model and page, so the reopen test sees only what
        // AcceptCommand stored, not state held by the first pair.
        var viewModel = new TaskSetupViewModel(null);
        return (viewModel, ViewFactory.CreatePage(viewModel));
    }

    /// <summary>
    /// The first slider control in the tree is taken as luminance, and its inner Slider is found by
    /// the name MainSlider.
    /// </summary>
    private static Slider Luminance(Element root) => All<CustomSliderContentView>(root)[0].FindByName<Slider>("MainSlider");

    /// <summary>
    /// The sweep-rate picker is told apart from other pickers by an items source of
    /// SweepRatePickerItem values.
    /// </summary>
    private static Picker SweepRate(Element root) => All<Picker>(root).Single(picker => picker.ItemsSource is IEnumerable<SweepRatePickerItem>);

    [Fact]
    public void TilesSliderAndSweepRateChosenInTaskSetupAreStoredAndShownWhenReopened()
    {
        var (viewModel, page) = OpenTaskSetup();
        // Tapping the Simple Fusion tile must both select that task type and put a
        // SimpleTaskEditorViewModel in TaskSpecificViewModel.
        Tap(Tile(page, "Simple Fusion"));
        Assert.Equal(TaskTypes.SimpleFusion, ((TaskTypeCustomFrame)viewModel.SelectedTaskTypeFrame).TaskType);
        var editor = Assert.IsType<SimpleTaskEditorViewModel>(viewModel.TaskSpecificViewModel);

        Tap(Tile(page, "Left"));
        var slider = Luminance(page);
        ((ISliderController)slider).SendDragStarted();
        // The value is set inside a drag start and completion pair, as a finger drag would, and
        // the view model must then hold 55.
        slider.Value = 55;
        ((ISliderController)slider).SendDragCompleted();
        // Index 3 of the picker's items is expected to be SweepRateEnum.Four, checked in the view
        // model and again as text on the reopened page.
        SweepRate(page).SelectedIndex = 3;

        Assert.Equal(StimulusEnum.Left, editor.BasicSettings.SelectedStimulus);
        Assert.Equal(55, editor.BasicSettings.Luminance);
        Assert.Equal(SweepRateEnum.Four, editor.BasicSettings.SelectedSweepRatePickerItem.SweepRate);

        ApplicationHelpers.CheckForMultiplePresses(nameof(InputTests));
        // Accepting stores the selections; the page opened next comes from a new view model and
        // must show them.
        viewModel.AcceptCommand.Execute(null);
        var (_, reopened) = OpenTaskSetup();

        Assert.True(Highlighted(Tile(reopened, "Simple Fusion")));
        Assert.True(Highlighted(Tile(reopened, "Left")));
        // Coincident must no longer be highlighted, so only the tapped stimulus tile stays
        // selected.
        Assert.False(Highlighted(Tile(reopened, "Coincident")));
        Assert.Equal(55, Luminance(reopened).Value);
        Assert.Equal("4 Hz / Sec", SweepRate(reopened).SelectedItem.ToString());
    }

    [Fact]
    public void EditorControlsFollowLaterViewModelChanges()
    {
        var (viewModel, page) = OpenTaskSetup();
        // Selecting in code rather than by tap must still highlight the tile, so index 1 of
        // TaskTypeFrameItems is the Simple Fusion tile.
        viewModel.SelectedTaskTypeFrame = viewModel.TaskTypeFrameItems[1];
        Assert.True(Highlighted(Tile(page, "Simple Fusion")));
        // Read only after the type is chosen, so these are the settings of the editor that choice
        // put in place.
        var settings = viewModel.TaskSpecificViewModel.BasicSettings;

        settings.Luminance = 31;
        settings.SelectedSweepRatePickerItem = settings.SweepRatePickerItems[0];
        settings.SelectedStimulusCustomFrame = settings.StimulusFrameItems[1];

        Assert.Equal(31, Luminance(page).Value);
        // Besides the slider's value, the label beside it must show the new value as text, "31"
        // here.
        Assert.Equal("31", All<CustomSliderContentView>(page)[0].FindByName<Label>("CurrentValueLabel").Text);
        Assert.Same(settings.SweepRatePickerItems[0], SweepRate(page).SelectedItem);
        // StimulusFrameItems[1] is the Right tile, so selecting it must move the highlight there.
        Assert.True(Highlighted(Tile(page, "Right")));
    }

    [Fact]
    public void BasicSettingsControlKeepsTheEditorsBindingAndFollowsANewBasicSettings()
    {
        var (viewModel, page) = OpenTaskSetup();
        var editor = viewModel.TaskSpecificViewModel;
        // The page must hold exactly one settings selector control.
        var control = All<BasicSettingsSelectorControl>(page).Single();
        Assert.Same(editor.BasicSettings, control.BasicSettingsViewModel);

        // The whole BasicSettings object is replaced, not its members, to check that the control
        // rebinds: Alternate stimulus, luminance 42, SweepRateEnum.Two.
        editor.BasicSettings = new BasicSettingsSelectorViewModel(StimulusEnum.Alternate, 42, SweepRateEnum.Two);

        // The control's property must follow the editor's to the new object, not keep the old one.
        Assert.Same(editor.BasicSettings, control.BasicSettingsViewModel);
        Assert.Equal(42, Luminance(page).Value);
        var alternate = editor.BasicSettings.StimulusFrameItems[3];
        // Index 3 is the Alternate tile; the new object's own tile instance must be in the page
        // and highlighted.
        Assert.Contains(alternate, All<CustomFrameWithLabelBase>(page));
        Assert.True(Highlighted(alternate));
    }

    [Fact]
    public void DeviceBarOnTheSubjectPageShowsTheSelectedDeviceOrNone()
    {
        var page = ViewFactory.CreatePage(new SubjectViewModel());
        var bar = All<DeviceBarContentView>(page).Single();
        // The bar is checked against whatever the shared manager holds, so the test holds with or
        // without a selected device.
        var manager = DeviceManager.Instance.FlickerFusionManager;

        Assert.IsType<DeviceBarViewModel>(bar.BindingContext);
        var grids = All<CustomGrid>(bar);
        // The bar has exactly two CustomGrids in tree order: the first is visible only with a
        // device selected, the second only without one.
        Assert.Equal(new[] { manager.IsDeviceSelected, !manager.IsDeviceSelected }, grids.Select(grid => grid.IsVisible));
        var shown = All<Label>(grids.Single(grid => grid.IsVisible))[0];
        // The first label of the visible grid may use formatted spans instead of plain text, so
        // its spans are joined before comparing.
        Assert.Equal(manager.IsDeviceSelected ? "Serial: " + manager.CurrentSelectedDevice.SerialString : "Device Not Selected",
            shown.FormattedText == null ? shown.Text : string.Concat(shown.FormattedText.Spans.Select(span => span.Text)));
    }

    [Fact]
    public void SettingValueTextFollowsItsSource()
    {
        // Luminance 50 is the value the view must show first.
        var taskSettings = new SimpleTaskSettings(TaskTypes.SimpleFlicker, StimulusEnum.Coincident, 50, SweepRateEnum.Half, 31.2);
        var settingsViewModel = TaskSettingsBaseViewModel.CreateTaskSettingsViewModel(taskSettings);
        var view = ViewFactory.CreateContentView(settingsViewModel, null);
        var luminance = All<SingleTaskSettingContentView>(view).Single(setting => setting.HeaderText == "Luminance");
        Assert.Equal("50", luminance.FindByName<Label>("ValueLabel").Text);

        taskSettings.Luminance = 80;
        // The settings object is changed directly, then the view model's protected
        // OnPropertyChanged is invoked for Luminance so the label's binding rereads it and shows
        // 80.
        typeof(BaseViewModel).GetMethod("OnPropertyChanged", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(settingsViewModel, new object[] { "Luminance" });

        Assert.Equal("80", luminance.FindByName<Label>("ValueLabel").Text);
    }

    /// <summary>
    /// Counts constructions so the preview test can tell how many result pages the app built; the
    /// count is static, so that test resets it before use.
    /// </summary>
    private sealed class CountedResultPage : TaskResultPage
    {
        public static int Made;

        public CountedResultPage() => Made++;
    }

    [Fact]
    public void PreviewPushesTheOneResultPageItBuilt()
    {
        // Essentials' main thread has no platform here: the runner's completion then runs inline (unless the phone's tests set theirs).
        var mainThread = typeof(MainThread);
        if (mainThread.GetField("s_mainThreadImplementation", BindingFlags.Static | BindingFlags.NonPublic)?.GetValue(null) == null)
        {
            mainThread.GetMethod("SetCustomImplementation", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                .Invoke(null, new object[] { (Func<bool>)(() => true), (Action<Action>)(action => action()) });
        }
        var devices = AppTestPlatform.Devices;
        devices.DropAll();
        var manager = DeviceManager.Instance.FlickerFusionManager;
        manager.SelectAndConnect();
        // The first paired device becomes the newly selected one; after the discovery notice for
        // its key, the wait expects the stack to be back to one page.
        manager.NewlySelectedDevice = manager.PairedDevices[0];
        var key = devices.KeyOf(manager.PairedDevices[0].BluetoothDevice.Address);
        devices.Raise(DevComPassthroughStatusNotification.GetDiscovered(key, "12022ABC", "12022ABC"));
        TestPlatform.WaitUntil(() => navigationPage.Navigation.NavigationStack.Count == 1);
        // Records Simple Fusion as the last task type run, so the preview sends the fusion start
        // message the test waits for below.
        Database.Repositories.LastAppStateRepository.Instance.UpdateTaskTypeRun(TaskTypes.SimpleFusion);
        // ViewFactory now builds the counting subclass for TaskResultViewModel; the finally block
        // registers the usual page again so later tests are unaffected.
        ViewFactory.RegisterPage<CountedResultPage, TaskResultViewModel>();
        CountedResultPage.Made = 0;
        try
        {
            var (setup, setupPage) = OpenTaskSetup();
            navigationPage.PushAsync(setupPage).Wait();
            ApplicationHelpers.CheckForMultiplePresses(nameof(InputTests));
            setup.PreviewTaskCommand.Execute(null);
            // Commands finish their work on other threads, so each step waits on a condition for
            // up to five seconds instead of asserting at once.
            TestPlatform.WaitUntil(() => navigationPage.CurrentPage is Pages.RunTaskPage.RunTaskPage);
            var run = (Pages.RunTaskPage.RunTaskViewModel)navigationPage.CurrentPage.BindingContext;
            run.RunTaskCommand.Execute(null);
            // Waits until the last message the app sent is the fusion start, so the device's
            // answer below arrives during the run.
            TestPlatform.WaitUntil(() => devices.Sent.Count > 0 && devices.Sent[^1].Id == (int)DevComPassMessages.StartFusionTask);

            // The device answers with a button press, after which the app is expected to show a
            // result page.
            devices.Receive(key, (int)DevComPassMessages.ButtonPress, 2, 0x08, 0x34);
            TestPlatform.WaitUntil(() => navigationPage.CurrentPage is TaskResultPage);

            Assert.IsType<CountedResultPage>(navigationPage.CurrentPage);
            // Made equal to 1 shows the page shown is the one page the app built, not a second
            // copy.
            Assert.Equal(1, CountedResultPage.Made);
            // Four pages: the root, the setup page, the run page and the result page.
            Assert.Equal(4, navigationPage.Navigation.NavigationStack.Count);
        }
        finally
        {
            ViewFactory.RegisterPage<TaskResultPage, TaskResultViewModel>();
        }
    }

    /// <summary>
    /// Offers one page-specific option, Extra, and records each option the page is asked to handle.
    /// </summary>
    private sealed class Options : IHasMenuOptions
    {
        public List<string> Handled { get; } = new();

        public List<string> PageSpecificOptions => new() { "Extra" };

        public void HandlePageSpecificOptions(string action) => Handled.Add(action);
    }

    /// <summary>
    /// Cancel must reach the page as nothing; Extra must be passed on exactly once.
    /// </summary>
    [Theory]
    [InlineData("Cancel", null)]
    [InlineData("Extra", "Extra")]
    public void MenuPassesOnlyAChosenOptionToThePage(string answer, string handled)
    {
        var services = new ServiceCollection();
        // The action sheet is answered through MAUI's keyed DisplayActionSheet delegate, which
        // returns this row's answer at once without showing a sheet.
        services.AddKeyedSingleton<Func<Page, ActionSheetArguments, Task<string>>>("Microsoft.Maui.Controls.DisplayActionSheet", (provider, key) => (sender, arguments) => Task.FromResult(answer));
        var context = new MauiContext(services.BuildServiceProvider());
        // The window's and the page's handlers both get the new context, so dialogs use this
        // delegate rather than an earlier one.
        navigationPage.Window.Handler = new TestHandler(context);
        navigationPage.Handler = new TestHandler(context); // the window subscribes its dialogs anew
        var topBar = navigationPage.CurrentPage.FindByName<TopBarContentView>("TopBarView");
        var options = new Options();
        // Gives the top bar this options provider; the hamburger command must pass on only an
        // option actually chosen.
        topBar.PassOnMenuOptionsViewModel(options);

        ApplicationHelpers.CheckForMultiplePresses(nameof(InputTests));
        ((TopBarViewModel)topBar.BindingContext).HamburgerCommand.Execute(null);

        Assert.Equal(handled == null ? Array.Empty<string>() : new[] { handled }, options.Handled);
    }
}
