/*
 * Backs a page that shows one task result: either a fresh result from a task run, or a stored
 * result loaded from the database. The constructor used picks the mode. The first takes a live
 * task view model: with a subject it shows the subject plus Save and Cancel, and with a null
 * subject it becomes a preview with those hidden. The second rebuilds a task view model from a
 * stored result and offers only Delete.
 */
namespace FlickerFusionApp.Pages.TaskResultPage;

using System.Windows.Input;
using LorsaLio;
using LorsaLio.AppStructure;
using FlickerFusionApp.Database.Models;
using FlickerFusionApp.Database.Repositories;
using FlickerFusionApp.Pages.SubjectPage;
using FlickerFusionApp.Tasks;

public class TaskResultViewModel : VerifyBackPressBaseViewModel
{
    private SubjectViewModel subject;
    private bool subjectIsVisible;
    private bool saveButtonVisible;
    private bool cancelButtonVisible;
    private bool deleteButtonVisible;

    private TaskViewModelBase taskViewModel;
    private ContentView settingsContentView;

    /// <summary>
    /// The base receives true only when a subject is given; the second constructor always passes
    /// false.
    /// </summary>
    public TaskResultViewModel(TaskViewModelBase taskViewModel, SubjectViewModel subject) :
        base(subject != null, Colors.Purple, Colors.Green)
    {
        this.TaskViewModel = taskViewModel;
        this.Subject = subject;
        bool isPreviewResult = Subject == null;
        SubjectIsVisible = !isPreviewResult;
        SaveButtonVisible = !isPreviewResult;
        CancelButtonVisible = !isPreviewResult;
        SaveCommand = new Command(async (exec) =>
        {
            // All three commands share this key, so a rapid repeat press of any button on this
            // page is ignored.
            if (ApplicationHelpers.CheckForMultiplePresses("TaskResultPage")) return;
            // The page is popped only when the save actually stored something; otherwise it stays
            // open.
            if (SaveTaskResultToDatabase()) await Navigation.Pop();
        });
        CancelCommand = new Command((exec) =>
        {
            if (ApplicationHelpers.CheckForMultiplePresses("TaskResultPage")) return;
            // Cancel goes through the same back-press handling as the back button, so the base's
            // warning flow applies.
            this.BackButtonPressed(this, EventArgs.Empty);
        });
    }

    public TaskResultViewModel(SubjectViewModel subject, TaskResult taskResult) : base(false, Colors.Purple, Colors.Green)
    {
        this.Subject = subject;
        SubjectIsVisible = true;
        SaveButtonVisible = false;
        CancelButtonVisible = false;
        DeleteButtonVisible = true;
        this.TaskViewModel = TaskViewModelBase.CreateTaskViewModelForTaskResult(taskResult);
        this.DeleteCommand = new Command(async (exec) =>
        {
            if (ApplicationHelpers.CheckForMultiplePresses("TaskResultPage")) return;
            var confirmed = await Application.Current.MainPage.DisplayAlert("Confirm Delete", "Are you sure you wish to delete this result?", "Yes", "No");
            if (!confirmed) return;
            // Runs only after the user answers Yes, and removes the row by the Id of the result
            // captured by this closure.
            TaskResultRepository.Instance.RemoveById(taskResult.Id);
            await this.Navigation.Pop();
        });
    }

    /// <summary>
    /// With a subject this yields TaskTypeString plus " Task Result"; without one, plus " Preview
    /// Result".
    /// </summary>
    public string TaskTypeStringWithTrailer => TaskViewModel.TaskSettings.TaskTypeString + ((Subject == null) ? " Preview" : " Task") + " Result";

    public ICommand SaveCommand { get; }

    public ICommand CancelCommand { get; }
    
    public ICommand DeleteCommand { get; }

    public TaskViewModelBase TaskViewModel
    {
        get => this.taskViewModel;
        set
        {
            SetProperty(ref this.taskViewModel, value);
            // Runs on every assignment, including in both constructors, so the settings view
            // always matches the current task's settings.
            this.SettingsContentView = ViewFactory.CreateContentView(TaskSettingsBaseViewModel.CreateTaskSettingsViewModel(value.TaskSettings), Navigation);
        }
    }

    public ContentView SettingsContentView
    {
        get => this.settingsContentView;
        set => SetProperty(ref this.settingsContentView, value);
    }

    public SubjectViewModel Subject
    {
        get => this.subject;
        set => SetProperty(ref this.subject, value);
    }

    public bool SubjectIsVisible
    {
        get => this.subjectIsVisible;
        set => SetProperty(ref this.subjectIsVisible, value);
    }

    public bool SaveButtonVisible
    {
        get => this.saveButtonVisible;
        set => this.SetProperty(ref this.saveButtonVisible, value);
    }

    public bool CancelButtonVisible
    {
        get => this.cancelButtonVisible;
        set => this.SetProperty(ref this.cancelButtonVisible, value);
    }
    
    public bool DeleteButtonVisible
    {
        get => this.deleteButtonVisible;
        set => this.SetProperty(ref this.deleteButtonVisible, value);
    }

    public bool AreUnsavedChanges
    {
        // Write-only, so callers can set the base's unsaved-changes flag without reading it here.
        set => base.AreUnsavedChanges = value;
    }

    protected override String BackButtonWarningMessage =>
        "Result will not be saved. Proceed?";

    private bool SaveTaskResultToDatabase()
    {
        // Returns false when there is no subject or it has no id, so nothing is stored.
        if (Subject?.SubjectId != null)
        {
            TaskViewModel.StoreTaskResult(Subject.SubjectId.Value);
            return true;
        }
        return false;
    }
}
