/*
 * Backs a page that lists subjects, opens a subject's results when one is selected, and opens
 * pages for adding a subject or setting up a task. Both commands ignore repeated presses, push a
 * page built from a new view model, and subscribe to an event on that view model; each handler
 * unsubscribes from its sender before acting. When a new subject asks to run a task, its page is
 * popped and the results page is pushed with the task started. The list stays empty until
 * PopulateSubjects is called.
 */
using FlickerFusionApp.Database.Models;
using FlickerFusionApp.Database.Repositories;
using FlickerFusionApp.Pages.ManageSubjectsPage;
using FlickerFusionApp.Pages.SubjectPage;
using FlickerFusionApp.Pages.SubjectResultsPage;
using FlickerFusionApp.Pages.TaskSetupPage;
using FlickerFusionApp.Tasks;
using LorsaLio.AppStructure;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace FlickerFusionApp.Pages.ManageSubjectsPage
{
    public class ManageSubjectsViewModel : BaseViewModel
    {

        private Subject selectedSubject;

        public ICommand AddSubjectCommand { get; }
        public ICommand TaskSetupCommand { get; }

        ObservableCollection<Subject> subjects = new ObservableCollection<Subject>();
        public ObservableCollection<Subject> Subjects
        {
            get => subjects;
            set => SetProperty(ref subjects, value);
        }

        public Subject SelectedSubject
        {
            get => selectedSubject;
            set
            {
                SetProperty(ref selectedSubject, value);
                // Any non-null selection navigates at once, while setting null only clears the
                // selection.
                if (value != null)
                {
                    ShowSubjectResults(value);
                }
            }
        }

        public ManageSubjectsViewModel()
        {
            AddSubjectCommand = new Command(async (exec) =>
            {
                try
                {
                    // Both commands use the same key and a 1000 ms window, so a press on either
                    // one can block the other.
                    if (LorsaLio.ApplicationHelpers.CheckForMultiplePresses(nameof(ManageSubjectsPage), 1000))
                    {
                        return;
                    }

                    var vm = new SubjectViewModel();

                    // The handler removes itself when raised by a SubjectViewModel, so each page
                    // triggers at most one run.
                    vm.RunTaskRequested += RunTaskRequested;

                    await Navigation.Push(ViewFactory.CreatePage(vm));
                }
                catch (Exception exc)
                {
                    // A true result means the error was dealt with; otherwise the exception is
                    // rethrown with its original stack.
                    if (ApplicationHelpersLocal.HandleException(exc, true))
                        return;
                    throw;
                }
            });

            TaskSetupCommand = new Command(async (exec) =>
            {
                try
                {
                    if (LorsaLio.ApplicationHelpers.CheckForMultiplePresses(nameof(ManageSubjectsPage), 1000))
                    {
                        return;
                    }

                    var vm = new TaskSetupViewModel(null);

                    vm.SetupAccepted += TaskSetupAccepted;

                    await Navigation.Push(ViewFactory.CreatePage(vm));
                }
                catch (Exception exc)
                {
                    if (ApplicationHelpersLocal.HandleException(exc, true))
                        return;
                    throw;
                }
            });
        }

        public void PopulateSubjects()
        {
            try
            {
                Subjects = SubjectRepository.Instance.GetObservableCollection();
            }
            catch (Exception exc)
            {
                if (ApplicationHelpersLocal.HandleException(exc, true))
                    return;
                throw;
            }
        }

        async void ShowSubjectResults(Subject subject, bool runTask = false)
        {
            var vm = new SubjectResultsViewModel(subject);
            await Navigation.Push(ViewFactory.CreatePage(vm));

            // The task starts only after the results page has been pushed, so the task works from
            // the page the user sees.
            if (runTask)
            {
                await vm.ShowTaskViewModel();
            }
        }

        async void RunTaskRequested(object sender, int e)
        {
            if (sender is SubjectViewModel vm)
            {
                vm.RunTaskRequested -= RunTaskRequested;
            }

            // The event argument is the subject's id, which is looked up again here.
            var subject = SubjectRepository.Instance.GetById(e);

            // The subject page is popped first, so the results page takes its place rather than
            // stacking above it.
            await Navigation.Pop(false);

            ShowSubjectResults(subject, true);
        }

        async void TaskSetupAccepted(object sender, TaskSettingsBase e)
        {

            if (sender is TaskSetupViewModel vm)
            {
                vm.SetupAccepted -= TaskSetupAccepted;
            }

            // Accepting the setup only leaves the setup page; the settings passed in are not read
            // here.
            await Navigation.Pop(true);
        }
    }
}
