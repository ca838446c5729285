/*
 * Backs a page that shows one subject and the task results stored for it, with commands to edit
 * the subject or run a new task. Edits go to a clone of the subject, and this class listens for
 * that clone's save, delete and run-task events to update or leave the page. Choosing a result or
 * finishing a task pushes a new page through Navigation. The results list starts empty and is
 * filled only when PopulateTasksForSubject is called.
 */
#nullable enable
using FlickerFusionApp.Pages.SubjectPage;
using FlickerFusionApp.Pages.RunTaskPage;
using FlickerFusionApp.Pages.TaskResultPage;
using FlickerFusionApp.Database.Repositories;
using FlickerFusionApp.Database.Models;
using LorsaLio.AppStructure;
using LorsaLio;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace FlickerFusionApp.Pages.SubjectResultsPage
{
    public class SubjectResultsViewModel : BaseViewModel
    {
        private SubjectViewModel subject;
        private TaskResult? selectedTaskResult;
        private ObservableCollection<TaskResult> taskResultsForSubject = new ObservableCollection<TaskResult>();

        public SubjectResultsViewModel(Subject subject)
        {
            Subject = new SubjectViewModel(subject);
            EditSubjectCommand = new Command(async exec =>
            {
                // Both commands check the same "SubjectResultsPage" key with a 1000 ms window, so
                // a press that CheckForMultiplePresses reports as a repeat does nothing instead of
                // pushing a second page.
                if (ApplicationHelpers.CheckForMultiplePresses("SubjectResultsPage", 1000))
                    return;

                // Editing a clone leaves the shown Subject unchanged until SubjectSaved or
                // SubjectRunTaskRequested swaps the clone in.
                var editingSubject = SubjectViewModel.CreateClone(Subject);
                editingSubject.SubjectSaved += SubjectSaved;
                editingSubject.RunTaskRequested += SubjectRunTaskRequested;
                editingSubject.SubjectDeleted += SubjectDeleted;


                await Navigation.Push(ViewFactory.CreatePage(editingSubject));
            });

            RunTaskCommand = new Command(async exec =>
            {
                if (ApplicationHelpers.CheckForMultiplePresses("SubjectResultsPage", 1000))
                    return;

                await ShowTaskViewModel();
            });
        }

        public ICommand EditSubjectCommand { get; }
        public ICommand RunTaskCommand { get; }

        public SubjectViewModel Subject
        {
            get => subject;
            set
            {
                SetProperty(ref subject, value);
            }
        }

        public ObservableCollection<TaskResult> TaskResultsForSubject
        {
            get => taskResultsForSubject;
            set
            {
                SetProperty(ref taskResultsForSubject, value);
            }
        }

        public TaskResult? SelectedTaskResult
        {
            get => selectedTaskResult;
            set
            {
                SetProperty(ref selectedTaskResult, value);
                // Only a non-null selection opens the detail page, so setting null just clears the
                // selection; the Push task is not awaited.
                if (SelectedTaskResult != null)
                {
                    var taskResultViewModel = new TaskResultViewModel(Subject, SelectedTaskResult);
                    Navigation.Push(ViewFactory.CreatePage(taskResultViewModel));
                }
            }
        }

        public void PopulateTasksForSubject()
        {
            // Clearing first leaves an empty list when the subject has no id yet; with an id, the
            // collection is replaced rather than filled, so the setter raises a change
            // notification for bindings.
            TaskResultsForSubject.Clear();
            if (Subject.SubjectId.HasValue)
            {
                var taskResults = TaskResultRepository.Instance.GetAllForSubject(Subject.SubjectId.Value);
                TaskResultsForSubject = new ObservableCollection<TaskResult>(taskResults);
            }
        }

        public async Task ShowTaskViewModel()
        {
            var runTaskViewModel = new RunTaskViewModel(Subject);
            // The run-task page raises this event with the finished result page, which the handler
            // below shows in its place.
            runTaskViewModel.ResultPageReadyToDisplay += ResultPageReadyToDisplay;
            await Navigation.Push(ViewFactory.CreatePage(runTaskViewModel));
        }

        private void SubjectSaved(object? sender, EventArgs e)
        {
            if (sender is SubjectViewModel subject)
            {
                // The handlers are detached from the clone so a later edit session's clone is the
                // only one still wired to this view model.
                subject.SubjectSaved -= SubjectSaved;
                subject.RunTaskRequested -= SubjectRunTaskRequested;
                subject.SubjectDeleted -= SubjectDeleted;
                // The saved clone becomes the displayed subject, so later commands and result
                // pages use the edited values.
                this.Subject = subject;
            }
        }

        private async void SubjectDeleted(object? sender, EventArgs e)
        {
            if (sender is SubjectViewModel subject)
            {
                subject.SubjectSaved -= SubjectSaved;
                subject.RunTaskRequested -= SubjectRunTaskRequested;
                subject.SubjectDeleted -= SubjectDeleted;
                await Navigation.Pop(true);
            }

        }

        private async void SubjectRunTaskRequested(object? sender, int e)
        {
            if (sender is SubjectViewModel subject)
            {
                subject.SubjectSaved -= SubjectSaved;
                subject.RunTaskRequested -= SubjectRunTaskRequested;
                // Subject is replaced before the edit page is popped, so the run-task page opened
                // next gets the edited clone.
                this.Subject = subject;
                await Navigation.Pop(false);
                await ShowTaskViewModel();
            }
        }

        private void ResultPageReadyToDisplay(object? sender, Page e)
        {
            // The pop and push run together on the main thread, so the run-task page is replaced
            // by the result page e.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.Pop(false);
                await Navigation.Push(e);
            });
        }
    }
}
