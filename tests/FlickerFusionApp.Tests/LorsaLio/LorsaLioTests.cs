/*
 * Tests the LorsaLio app-structure and data layers on their own: ViewFactory pairing pages with
 * view models, navigation through the shared NavigationPageHelper, back presses with and without
 * listeners or unsaved changes, and a SQLite repository on a file. The app-structure tests
 * register their small page and view-model pairs in the constructor, which xUnit runs before each
 * test, and show a new root in a new window each time. The repository tests register an ISQLite
 * that opens a file connection, clear the shared connection before and after each test, and delete
 * the file on Dispose.
 */
using Xunit;
using LorsaLio.AppStructure;
using LorsaLio.Data;
using SQLite;

namespace FlickerFusionApp.Tests.LorsaLioTests;

/// <summary>
/// Runs in the LorsaLio collection with the other tests that touch MAUI's static state, so it never
/// runs in parallel with them.
/// </summary>
[Collection("LorsaLio")]
public class AppStructureTests
{
    public AppStructureTests()
    {
        // Init comes first so the dispatcher and services exist before any page is built; each
        // registration maps a view model type to its page type.
        TestPlatform.Init();
        ViewFactory.RegisterPage<PlainPage, PlainViewModel>();
        ViewFactory.RegisterPage<EditPage, EditViewModel>();
    }

    public class PlainPage : ContentPage
    {
    }

    public class PlainViewModel : BaseViewModel
    {
    }

    public class EditPage : VerifyBackPressContentPage
    {
    }

    public class EditViewModel() : VerifyBackPressBaseViewModel(true, Colors.White, Colors.Red)
    {
        private string name;

        public string Name
        {
            get => name;
            // Setting Name through SetProperty is the change after which the test below expects a
            // back press to ask first.
            set => SetProperty(ref name, value);
        }

        /// <summary>
        /// This is the text the unsaved-changes test looks for among the alerts.
        /// </summary>
        protected override string BackButtonWarningMessage => "Discard your changes?";
    }

    private static NavigationPage ShowRoot(out PlainViewModel rootViewModel)
    {
        // Creating by type lets ViewFactory build the view model too; it is read back from the
        // page's binding context.
        var rootPage = ViewFactory.CreatePage(typeof(PlainViewModel));
        rootViewModel = (PlainViewModel)rootPage.BindingContext;
        // The helper's shared instance wraps the root, so its back-press methods below act on this
        // navigation page.
        var navigationPage = NavigationPageHelper.Instance.GetNavigationPage(rootPage);
        // Showing the page in a new window makes pushes and pops complete at once.
        TestPlatform.Show(navigationPage);
        return navigationPage;
    }

    [Fact]
    public async Task ViewFactoryPageIsBoundAndNavigates()
    {
        var navigationPage = ShowRoot(out var rootViewModel);
        var next = new PlainViewModel();

        // Pushing through the root view model's Navigation puts the new page on the shared
        // navigation page, giving a stack of two.
        await rootViewModel.Navigation.Push(ViewFactory.CreatePage(next));

        Assert.Equal(2, navigationPage.Navigation.NavigationStack.Count);
        Assert.IsType<PlainPage>(navigationPage.CurrentPage);
        Assert.Same(next, navigationPage.CurrentPage.BindingContext);

        // Popping from the pushed view model returns to the root's view model.
        await next.Navigation.Pop();

        Assert.Same(rootViewModel, navigationPage.CurrentPage.BindingContext);
        Assert.Single(navigationPage.Navigation.NavigationStack);
    }

    [Fact]
    public async Task BackPressRaisesEventWhenListenedToElsePopsAndAtRootIsNotHandled()
    {
        var navigationPage = ShowRoot(out var rootViewModel);
        // At the root with no listener, nothing is popped and the press is reported as not
        // handled.
        Assert.False(await NavigationPageHelper.Instance.HandleHardwareBackPress());

        await rootViewModel.Navigation.Push(ViewFactory.CreatePage(new PlainViewModel()));
        var raised = 0;
        EventHandler listener = (sender, e) => raised++;
        // With a listener attached, the press is handled by raising the event once and not
        // popping; the stack stays at two.
        NavigationPageHelper.Instance.HardwareBackButtonPressed += listener;
        Assert.True(await NavigationPageHelper.Instance.HandleHardwareBackPress());
        // Removed again because the helper instance outlives this test.
        NavigationPageHelper.Instance.HardwareBackButtonPressed -= listener;

        Assert.Equal(1, raised);
        Assert.Equal(2, navigationPage.Navigation.NavigationStack.Count);

        // The navigation back press pops the page itself and reports it handled.
        Assert.True(await NavigationPageHelper.Instance.HandleNavigationBackPress());
        Assert.Single(navigationPage.Navigation.NavigationStack);
    }

    [Fact]
    public async Task UnsavedChangesAskBeforeLeaving()
    {
        var navigationPage = ShowRoot(out var rootViewModel);
        var edit = new EditViewModel();
        await rootViewModel.Navigation.Push(ViewFactory.CreatePage(edit));
        edit.Name = "Changed";

        // The queued false cancels the unsaved-changes alert, so the edit page stays.
        TestPlatform.AlertAnswers.Enqueue(false);
        await NavigationPageHelper.Instance.HandleHardwareBackPress();
        // The alert may be answered on another thread; an empty queue shows the answer was taken.
        TestPlatform.WaitUntil(() => TestPlatform.AlertAnswers.IsEmpty);
        Assert.Contains("Discard your changes?", TestPlatform.Alerts);
        Assert.Same(edit, navigationPage.CurrentPage.BindingContext);

        // Accepting the second alert discards the changes and pops back to the root.
        TestPlatform.AlertAnswers.Enqueue(true);
        await NavigationPageHelper.Instance.HandleHardwareBackPress();
        TestPlatform.WaitUntil(() => navigationPage.Navigation.NavigationStack.Count == 1);
        Assert.Same(rootViewModel, navigationPage.CurrentPage.BindingContext);
    }
}

[Collection("LorsaLio")]
public class DataRepositoryBaseTests : IDisposable
{
    /// <summary>
    /// A new file name per instance, so per test, keeps tests from sharing a database.
    /// </summary>
    private readonly string path = Path.Combine(Path.GetTempPath(), $"lorsalio-{Guid.NewGuid():N}.db3");

    public class Note : IDataModel
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string Text { get; set; }
    }

    public class NoteRepository : DataRepositoryBase<Note>
    {
        /// <summary>
        /// Exposes the protected check-digit helpers so the test can call them.
        /// </summary>
        public long WithCheckDigit(long value) => AddCheckSum(value);

        public long? WithoutCheckDigit(long value) => RemoveCheckSum(value);
    }

    private sealed class FileSQLite(string path) : ISQLite
    {
        private SQLiteConnection connection;

        public string DatabaseFullPath => path;

        /// <summary>
        /// Opens one connection on first request and returns that same one until ClearConnection
        /// disposes it.
        /// </summary>
        public Task<SQLiteConnection> GetConnection() => Task.FromResult(connection ??= new SQLiteConnection(path));

        public Task<SQLiteConnection> GetExternalConnectionIfPresent() => Task.FromResult<SQLiteConnection>(null);

        public Task<List<string>> CopyForEmailing(string tabletAndDateString) => throw new NotSupportedException();

        public Task RestoreBackupDatabase(List<string> backupFileFullPath) => throw new NotSupportedException();

        public void ClearConnection()
        {
            connection?.Dispose();
            connection = null;
        }

        public int DeleteExternalDatabaseCopies() => throw new NotSupportedException();

        public void DeleteDatabase() => throw new NotSupportedException();
    }

    public DataRepositoryBaseTests()
    {
        TestPlatform.Init();
        // Registered before the shared connection is cleared, so the next ConnectionAsync starts
        // fresh on this file.
        DependencyService.RegisterSingleton<ISQLite>(new FileSQLite(path));
        DataHelpers.ClearConnection();
    }

    public void Dispose()
    {
        DataHelpers.ClearConnection();
        // The connection is cleared before the delete, so no open connection holds the file.
        File.Delete(path);
    }

    [Fact]
    public async Task SaveGetAndRemoveOnASQLiteFile()
    {
        await DataHelpers.ConnectionAsync();
        var repository = new NoteRepository();
        repository.CreateTable();

        var note = new Note { Text = "first" };
        // Saving a new note returns an id above zero; saving the same note again returns that id,
        // updating instead of adding.
        var id = repository.Save(note);
        Assert.True(id > 0);
        note.Text = "edited";
        Assert.Equal(id, repository.Save(note));
        repository.Save(new Note { Text = "second" });

        Assert.Equal("edited", repository.GetById(id).Text);
        repository.RemoveById(id);
        // After the first note is removed, only "second" is left.
        Assert.Equal(new[] { "second" }, repository.GetAll().Select(n => n.Text));
    }

    [Fact]
    public async Task LuhnCheckDigitIsAddedAndChecked()
    {
        await DataHelpers.ConnectionAsync();
        var repository = new NoteRepository();

        // Luhn on 7992739871: doubling every other digit from the right gives a digit sum of 67,
        // so 3 is appended; stripping it gives the number back, and 79927398714, whose last digit
        // does not match, gives null.
        Assert.Equal(79927398713L, repository.WithCheckDigit(7992739871L));
        Assert.Equal(7992739871L, repository.WithoutCheckDigit(79927398713L));
        Assert.Null(repository.WithoutCheckDigit(79927398714L));
    }
}
