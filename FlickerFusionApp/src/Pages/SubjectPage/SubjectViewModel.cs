/*
 * Lets the user create or edit a subject record and then save it, save it and start a task, or
 * delete it. The constructor taking a Subject copies that record's values, including its Id, into
 * the bindable properties. Each of the three commands first passes a shared multiple-press guard.
 * Both save commands go through SaveSubjectToDatabase, which writes the record and stores the
 * resulting id in SubjectId. Listeners learn the outcome only through the SubjectSaved,
 * RunTaskRequested and SubjectDeleted events.
 */
using FlickerFusionApp.Database.Models;
using FlickerFusionApp.Database.Repositories;
using LorsaLio;
using LorsaLio.AppStructure;
using LorsaLio.Data;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;
using System.Windows.Input;

namespace FlickerFusionApp.Pages.SubjectPage
{
    public class SubjectViewModel : VerifyBackPressBaseViewModel
    {
        private string lastName;
        private string firstName;
        private string identifier;

        public event EventHandler SubjectSaved;
        public event EventHandler<int> RunTaskRequested;
        public event EventHandler SubjectDeleted;

        public ICommand SaveSubjectCommand { get; }

        public ICommand SaveSubjectAndRunCommand { get; }

        public ICommand DeleteSubjectCommand { get; }

        public bool ShowDeleteButton
        {
            // True once the subject has a database id, either from the loaded record or from a
            // first save; SaveSubjectToDatabase raises the change notification for it.
            get { return this.SubjectId.HasValue; }
        }

        /// <summary>
        /// Null marks a subject that has never been saved.
        /// </summary>
        public int? SubjectId { get; private set; } = null;

        public string LastName
        {
            get { return lastName; }
            set { SetProperty(ref lastName, value); }
        }

        public string FirstName
        {
            get { return firstName; }
            set { SetProperty(ref firstName, value); }
        }

        public string Identifier
        {
            get { return identifier; }
            set { SetProperty(ref identifier, value); }
        }

        public string NameForDisplay
        {
            get
            {
                // Not backed by a field, so edits to the three name fields do not notify it; it is
                // refreshed only after a save.
                return Subject.CreateDisplayName(LastName, FirstName, Identifier);
            }
        }

        protected override string BackButtonWarningMessage => "Going back will lose any unsaved changes to Subject. Proceed?";

        public SubjectViewModel(Subject subject) :
            this()
        {
            SubjectId = subject.Id;
            LastName = subject.LastName;
            FirstName = subject.FirstName;
            Identifier = subject.Identifier;
        }

        public SubjectViewModel() :
            base(true, Colors.Purple, Colors.Orange)
        {
            SaveSubjectCommand = new Command(async exec =>
            {
                try
                {
                    // All three commands share the "SubjectPage" key, so a press of one can block
                    // another.
                    if (ApplicationHelpers.CheckForMultiplePresses("SubjectPage"))
                        return;

                    if (!SaveSubjectToDatabase())
                        return;

                    // Raised before the page is popped.
                    SubjectSaved?.Invoke(this, EventArgs.Empty);

                    await Navigation.Pop(true);
                }
                catch (Exception ex)
                {
                    // Exceptions the helper does not handle are rethrown.
                    if (!ApplicationHelpersLocal.HandleException(ex))
                        throw;
                }
            });

            SaveSubjectAndRunCommand = new Command(exec =>
            {
                if (ApplicationHelpers.CheckForMultiplePresses("SubjectPage"))
                    return;

                if (!SaveSubjectToDatabase())
                    return;

                // Navigation is left to the RunTaskRequested listener; this command does not pop
                // the page.
                if (SubjectId.HasValue)
                    RunTaskRequested?.Invoke(this, SubjectId.Value);
            });

            this.DeleteSubjectCommand = new Command(async exec =>
            {
                if (ApplicationHelpers.CheckForMultiplePresses("SubjectPage"))
                    return;

                if (!SubjectId.HasValue)
                    return;

                if (!await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("Confirm Delete", "Are you sure you wish to delete this subject and all associated results?", "Yes", "No"))
                    return;

                // The HasValue check above means the cast always has a value.
                SubjectRepository.Instance.RemoveById((int)SubjectId);

                await this.Navigation.Pop(true);

                // Unlike SubjectSaved, this event fires only after the page has been popped.
                this.SubjectDeleted?.Invoke(this, EventArgs.Empty);
            });
        }

        /// <summary>
        /// Copies values only: the new instance builds its own commands, and no event handlers
        /// carry over.
        /// </summary>
        public static SubjectViewModel CreateClone(SubjectViewModel svm)
        {
            return new SubjectViewModel()
            {
                SubjectId = svm.SubjectId,
                LastName = svm.LastName,
                FirstName = svm.FirstName,
                Identifier = svm.Identifier
            };
        }

        private bool SaveSubjectToDatabase()
        {
            // Rejects only when all three fields are empty; with LastName "", FirstName null and
            // Identifier "A1", the save goes ahead.
            if (string.IsNullOrEmpty(this.LastName) && string.IsNullOrEmpty(this.FirstName) && string.IsNullOrEmpty(this.Identifier))
            {
                ApplicationHelpers.NotifyUser("Enter subject information and try again");
                return false;
            }

            Subject subject = new Subject
            {
                LastName = LastName,
                FirstName = FirstName,
                Identifier = Identifier,
                Modified = DataHelpers.ConvertToUnixTimestamp(DateTime.Now)
            };

            // Setting the Id ties this write to the record already held; without it, the Subject
            // keeps its default Id.
            if (SubjectId.HasValue)
                subject.Id = SubjectId.Value;

            // Storing the returned id means later saves reuse it and the delete button appears.
            SubjectId = SubjectRepository.Instance.Save(subject);
            this.OnPropertyChanged(nameof(ShowDeleteButton));

            this.OnPropertyChanged(nameof(NameForDisplay));

            return true;
        }
    }
}
