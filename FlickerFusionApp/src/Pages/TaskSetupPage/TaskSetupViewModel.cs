/*
 * View model for the task setup page. It starts from the settings passed in, or, when none are
 * given, from the stored settings for the task type last run. It builds an editor view model and
 * content view to match that settings type. Picking another task-type frame swaps in that type's
 * stored settings and editor. Both commands take settings from the current editor and store them;
 * Accept then raises SetupAccepted, while Preview pushes the run-task page.
 */
using FlickerFusionApp.Database.Repositories;
using FlickerFusionApp.Tasks;
using FlickerFusionApp.Tasks.AdaptiveTask;
using FlickerFusionApp.Tasks.AutomaticTask;
using FlickerFusionApp.Tasks.SelfControlTask;
using FlickerFusionApp.Tasks.SimpleTask;
using FlickerFusionApp.UserControls.CustomSelector;
using LorsaLio;
using LorsaLio.AppStructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Color = System.Drawing.Color;
using Command = Microsoft.Maui.Controls.Command;
using CustomFrameWithLabelBase = FlickerFusionApp.UserControls.CustomSelector.CustomFrameWithLabelBase;


namespace FlickerFusionApp.Pages.TaskSetupPage
{
    /// <summary>
    /// Listeners get the settings object produced by the editor, after it has been written to both
    /// repositories.
    /// </summary>
    public class TaskSetupViewModel : BaseViewModel
    {
        public event EventHandler<TaskSettingsBase> SetupAccepted;

        public ICommand AcceptCommand { get; }
        public ICommand PreviewTaskCommand { get; }

        public TaskSetupViewModel(TaskSettingsBase taskSettings)
        {
            // With no settings passed in, the last-run task type picks which stored settings to
            // load, so the page reopens where the user left off.
            if (taskSettings == null)
            {
                // read the task type from saved app state
                var taskType = LastAppStateRepository.Instance.TaskTypeRun;

                // retrieve generic class of saved settings based on that task type
                taskSettings = TaskSettingsBase.RetrieveStoredTaskSettingForTaskType(taskType);
            }

            // update to be the correct ViewModel/View Content that matches the type of Task Setting selected
            UpdateTaskSpecificContent(taskSettings);

            // populate the list of items that user can run
            TaskTypeFrameItems = new List<CustomFrameWithLabelBase>
            {
                new TaskTypeCustomFrame(Devices.TaskTypes.SimpleFlicker),
                new TaskTypeCustomFrame(Devices.TaskTypes.SimpleFusion),
                new TaskTypeCustomFrame(Devices.TaskTypes.Automatic),
                new TaskTypeCustomFrame(Devices.TaskTypes.Adaptive),
                new TaskTypeCustomFrame(Devices.TaskTypes.SelfControl),
            };

            // select the menu selection item task type last ran by the user; set on the field so the
            // editor keeps the settings passed in
            selectedTaskTypeCustomFrame = TaskTypeFrameItems.First(item => item.LabelText == Devices.TaskTypesEnumHelper.GetHumanReadableStringForTaskType(taskSettings.TaskType));


            // Accept stores the task type and settings, then notifies listeners; it does not
            // navigate itself.
            AcceptCommand = new Command(
                (exec) =>
                {
                    // Returns early when the helper reports a repeated press for this key.
                    if (LorsaLio.ApplicationHelpers.CheckForMultiplePresses("TaskSetupPage", 1000))
                        return;

                    // A null result leaves both repositories untouched and raises no event.
                    var settings = TaskSpecificViewModel.TryGetSettings();
                    if (settings != null)
                    {
                        // save the task type
                        LastAppStateRepository.Instance.UpdateTaskTypeRun(settings.TaskType);

                        // save the settings
                        StoredTaskSettingRepository.Instance.UpdateStoredTaskSettings(settings);

                        // propagate these saved settings to any event listeners
                        SetupAccepted?.Invoke(this, settings);
                    }
                }
            );

            // Preview stores valid settings the same way as Accept but raises no event, then opens
            // the run page.
            PreviewTaskCommand = new Command(
                async (exec) =>
                {
                    if (LorsaLio.ApplicationHelpers.CheckForMultiplePresses("TaskSetupPage", 1000))
                        return;

                    // Unlike Accept, a null result here only skips the saving; navigation below
                    // still happens.
                    var settings = TaskSpecificViewModel.TryGetSettings();
                    if (settings != null)
                    {
                        // save the task type
                        LastAppStateRepository.Instance.UpdateTaskTypeRun(settings.TaskType);

                        // save the settings
                        StoredTaskSettingRepository.Instance.UpdateStoredTaskSettings(settings);
                    }

                    // go run task!  With the given settings
                    var viewModel = new RunTaskPage.RunTaskViewModel(null);
                    await Navigation.Push(ViewFactory.CreatePage(viewModel));
                }
            );
        }

        /// <summary>
        /// Replaced by UpdateTaskSpecificContent whenever the task type changes; null until a
        /// settings object matches its task type's case.
        /// </summary>
        private TaskEditorViewModelBase taskSpecificViewModel = default;
        public TaskEditorViewModelBase TaskSpecificViewModel
        {
            get => taskSpecificViewModel;
            set => SetProperty(ref taskSpecificViewModel, value);
        }
        /// <summary>
        /// Built from TaskSpecificViewModel by ViewFactory, so the two change together.
        /// </summary>
        private Microsoft.Maui.Controls.ContentView taskSpecificContentView = default;
        public Microsoft.Maui.Controls.ContentView TaskSpecificContentView
        {
            get => taskSpecificContentView;
            set => SetProperty(ref taskSpecificContentView, value);
        }

        /// <summary>
        /// Filled once in the constructor with one frame for each of the five task types.
        /// </summary>
        public List<CustomFrameWithLabelBase> TaskTypeFrameItems { get; }
        private CustomFrameWithLabelBase selectedTaskTypeCustomFrame;
        public CustomFrameWithLabelBase SelectedTaskTypeFrame
        {
            get => selectedTaskTypeCustomFrame;
            set
            {
                // Choosing another frame reloads stored settings for that type. Unsaved edits in the
                // current editor are dropped. The same frame again (as the two-way binding writes
                // it back when the page is built) keeps the editor.
                if (!SetProperty(ref selectedTaskTypeCustomFrame, value))
                {
                    return;
                }

                // Setting the selection to null leaves the current editor and content view in
                // place.
                if (SelectedTaskTypeFrame != null)
                {
                    // Only TaskTypeCustomFrame carries a task type, so other frame kinds change
                    // the selection but not the editor.
                    if (SelectedTaskTypeFrame is TaskTypeCustomFrame taskTypeFrame)
                    {
                        var settings = TaskSettingsBase.RetrieveStoredTaskSettingForTaskType(taskTypeFrame.TaskType);

                        UpdateTaskSpecificContent(settings);
                    }
                }
            }

        }
        /// <summary>
        /// Chooses the editor by TaskType, then by the settings' runtime class; SimpleFlicker and
        /// SimpleFusion share the simple editor.
        /// </summary>
        private void UpdateTaskSpecificContent(TaskSettingsBase taskSettings)
        {
            switch (taskSettings.TaskType)
            {
                case Devices.TaskTypes.SimpleFlicker:
                case Devices.TaskTypes.SimpleFusion:
                {
                    // If the class does not match the task type, the editor is not replaced: the
                    // previous one stays, or none on first load.
                    if (taskSettings is SimpleTaskSettings settings)
                        TaskSpecificViewModel = new SimpleTaskEditorViewModel(settings);
                    break;
                }
                case Devices.TaskTypes.Automatic:
                {
                    if (taskSettings is AutomaticTaskSettings settings)
                        TaskSpecificViewModel = new AutomaticTaskEditorViewModel(settings);
                    break;
                }
                case Devices.TaskTypes.Adaptive:
                {
                    if (taskSettings is AdaptiveTaskSettings settings)
                        TaskSpecificViewModel = new AdaptiveTaskEditorViewModel(settings);
                    break;
                }
                case Devices.TaskTypes.SelfControl:
                {
                    if (taskSettings is SelfControlTaskSettings settings)
                        TaskSpecificViewModel = new SelfControlTaskEditorViewModel(settings);
                    break;
                }
            }

            // On a class mismatch after an earlier load, the content view is rebuilt from the
            // previous editor.
            if (TaskSpecificViewModel != null)
            {
                TaskSpecificContentView = ViewFactory.CreateContentView(TaskSpecificViewModel, null);
            }
        }
    }

}
