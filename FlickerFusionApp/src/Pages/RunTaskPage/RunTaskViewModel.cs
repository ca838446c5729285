/*
 * Runs one flicker-fusion task on a page. It loads the stored settings of the last run task type
 * into a task view model and a settings view, and lets the user change them on a setup page. It
 * also starts, cancels and accepts runs. Each run gets a new runner, started on a background task,
 * whose completed or timed-out event hands control back here. The private TaskInProgress flag
 * gates every command and the four buttons' enabled state. With no subject the page acts as a
 * preview and pushes the result page itself; otherwise it hands that page to
 * ResultPageReadyToDisplay listeners.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using FlickerFusionApp.Database.Repositories;
using FlickerFusionApp.Devices;
using FlickerFusionApp.Pages.TaskSetupPage;
using FlickerFusionApp.Pages.SubjectPage;
using FlickerFusionApp.Tasks;
using FlickerFusionApp.Tasks.SelfControlTask;
using LorsaLio;
using LorsaLio.AppStructure;
using FlickerFusionApp.Tasks.AutomaticTask;
using FlickerFusionApp.Tasks.AdaptiveTask;
using FlickerFusionApp.Tasks.SimpleTask;
using FlickerFusionApp.Pages.TaskResultPage;

namespace FlickerFusionApp.Pages.RunTaskPage
{
	public class RunTaskViewModel : VerifyBackPressBaseViewModel
	{
		SubjectViewModel subject;
		bool subjectIsVisible;
		bool setupButtonVisible;
		TaskViewModelBase taskViewModel;
		ContentView settingsContentView;
		TaskRunnerBase taskRunner;
		bool taskInProgress = false;

		public event EventHandler<Page> ResultPageReadyToDisplay;

		public RunTaskViewModel(SubjectViewModel subject = null)
			: base(false, Colors.Purple, Colors.Orange)
		{
			// The static property always points at the most recently constructed instance.
			CurrentTaskViewModel = this;

			// A given subject shows both the subject area and the setup button; without one, both
			// stay hidden.
			if (subject == null)
			{
				Subject = null;
				SubjectIsVisible = false;
				SetupButtonVisible = false;
			}
			else
			{
				Subject = subject;
				SubjectIsVisible = true;
				SetupButtonVisible = true;
			}

			InitializeTasksViewModel();

			TaskSetupCommand = new Command(async exec =>
			{
				// All four commands pass the same key and interval, and a true result ends the
				// command before any other check.
				if (ApplicationHelpers.CheckForMultiplePresses("RunTaskPage", 1000))
				{
					return;
				}

				if (TaskInProgress)
				{
					ApplicationHelpers.NotifyUser("Unable to change settings while task is running");
					return;
				}

				// The handler is attached before the push so that accepting the setup reaches
				// TaskSetupAccepted, which detaches it again.
				var viewModel = new TaskSetupViewModel(TaskViewModel.TaskSettings);
				viewModel.SetupAccepted += TaskSetupAccepted;
				await Navigation.Push(ViewFactory.CreatePage(viewModel));
			});

			RunTaskCommand = new Command(exec =>
			{
				if (ApplicationHelpers.CheckForMultiplePresses("RunTaskPage", 1000))
				{
					return;
				}

				if (TaskInProgress)
				{
					ApplicationHelpers.NotifyUser("Task is already running.");
					return;
				}

				// Short-circuiting means CurrentSelectedDevice is only read once a device is
				// selected.
				if (!FlickerFusionManager.IsDeviceSelected || !FlickerFusionManager.CurrentSelectedDevice.IsConnected)
				{
					ApplicationHelpers.NotifyUser("Connect device and try again");
					return;
				}

				// The flag is set before the runner starts, so a second press in the meantime hits
				// the already-running check.
				TaskInProgress = true;

				taskRunner = TaskRunnerBase.CreateTaskRunnerForTaskViewModel(TaskViewModel);
				taskRunner.TaskCompleted += TaskRunnerTaskCompleted;
				taskRunner.TaskTimedOut += TaskRunnerTaskTimedOut;
				// RunTest runs off the UI thread, so the runner's events may arrive on a
				// background thread.
				System.Threading.Tasks.Task.Factory.StartNew(taskRunner.RunTest);
			});

			CancelTaskCommand = new Command(exec =>
			{
				if (ApplicationHelpers.CheckForMultiplePresses("RunTaskPage", 1000))
				{
					return;
				}
				CancelTask();
			});
			
			AcceptTaskCommand = new Command(exec =>
			{
				if (ApplicationHelpers.CheckForMultiplePresses("RunTaskPage", 1000))
				{
					return;
				}

				// Only a self-control test is ended by Accept; the other task types keep their
				// running state until their runner ends.
				var selfControlRunner = taskRunner as SelfControlTaskRunner;
				if (selfControlRunner == null)
				{
					return;
				}

				TaskInProgress = false;
				selfControlRunner.EndTest();
			});
		}
		
		public static RunTaskViewModel CurrentTaskViewModel { get; set; }

		public ICommand TaskSetupCommand { get; }

		public ICommand RunTaskCommand { get; }

		public ICommand CancelTaskCommand { get; }

		public ICommand AcceptTaskCommand { get; }

		public FlickerFusionDeviceManager FlickerFusionManager => DeviceManager.Instance.FlickerFusionManager;

		public SubjectViewModel Subject
		{
			get
			{
				return subject;
			}
			set
			{
				SetProperty(ref subject, value);
			}
		}

		/// <summary>
		/// Appends " Preview" when Subject is null, so a run with no subject is labelled as a
		/// preview.
		/// </summary>
		public string TaskTypeStringWithPreview => TaskViewModel.TaskSettings.TaskTypeString + (Subject == null ? " Preview" : string.Empty);

		public bool SubjectIsVisible
		{
			get
			{
				return subjectIsVisible;
			}
			set
			{
				SetProperty(ref subjectIsVisible, value);
			}
		}

		public bool SetupButtonVisible
		{
			get
			{
				return setupButtonVisible;
			}
			set
			{
				SetProperty(ref setupButtonVisible, value);
			}
		}

		public TaskViewModelBase TaskViewModel
		{
			get
			{
				return taskViewModel;
			}
			set
			{
				// TaskTypeStringWithPreview has no backing field, so its change is raised by hand
				// whenever the task view model is replaced.
				SetProperty(ref taskViewModel, value);
				OnPropertyChanged("TaskTypeStringWithPreview");
			}
		}

		public ContentView SettingsContentView
		{
			get
			{
				return settingsContentView;
			}
			set
			{
				SetProperty(ref settingsContentView, value);
			}
		}

		bool TaskInProgress
		{
			get
			{
				return taskInProgress;
			}
			set
			{
				// Uses no SetProperty, so the four button properties are notified on every
				// assignment, even when the value is unchanged.
				taskInProgress = value;
				OnPropertyChanged("RunButtonEnabled");
				OnPropertyChanged("SetupButtonEnabled");
				OnPropertyChanged("AcceptButtonEnabled");
				OnPropertyChanged("CancelButtonEnabled");
			}
		}

		public bool RunButtonEnabled => !TaskInProgress;

		public bool SetupButtonEnabled => !TaskInProgress;

		public bool AcceptButtonEnabled => TaskInProgress;

		public bool CancelButtonEnabled => TaskInProgress;

		public void CancelTask()
		{
			// The flag is cleared before the null check, so the buttons reset even when no runner
			// has been created yet.
			TaskInProgress = false;
			if (taskRunner == null)
			{
				return;
			}

			// Cancellation only raises a flag on the runner; the runner is not stopped here.
			taskRunner.CancelRequested = true;
		}

		protected override void BackButtonPressed(object sender, EventArgs e)
		{
			// While a task runs, the back press is swallowed.
			if (TaskInProgress == false)
			{
				base.BackButtonPressed(sender, e);
			}
		}

		void InitializeTasksViewModel()
		{
			TaskTypes taskType = LastAppStateRepository.Instance.TaskTypeRun;
			UpdateTasksViewModel(TaskSettingsBase.RetrieveStoredTaskSettingForTaskType(taskType));
		}

		async void TaskSetupAccepted(object sender, TaskSettingsBase e)
		{
			if (sender is TaskSetupViewModel viewModel)
			{
				viewModel.SetupAccepted -= TaskSetupAccepted;
			}

			UpdateTasksViewModel(e);
			await Navigation.Pop(true);
		}

		/// <summary>
		/// For example, TaskType SimpleFusion with SimpleTaskSettings yields a SimpleTaskViewModel.
		/// If the settings object does not match its TaskType, TaskViewModel keeps its previous
		/// value, but the settings view is still rebuilt.
		/// </summary>
		void UpdateTasksViewModel(TaskSettingsBase taskSettings)
		{
			switch (taskSettings.TaskType)
			{
				case TaskTypes.SimpleFlicker:
				case TaskTypes.SimpleFusion:
					if (taskSettings is SimpleTaskSettings simpleTaskSettings)
					{
						TaskViewModel = new SimpleTaskViewModel(simpleTaskSettings);
					}
					break;
				
				case TaskTypes.Automatic:
					if (taskSettings is AutomaticTaskSettings automaticTaskSettings)
					{
						TaskViewModel = new AutomaticTaskViewModel(automaticTaskSettings);
					}
					break;
				
				case TaskTypes.Adaptive:
					if (taskSettings is AdaptiveTaskSettings adaptiveTaskSettings)
					{
						TaskViewModel = new AdaptiveTaskViewModel(adaptiveTaskSettings);
					}
					break;
				
				case TaskTypes.SelfControl:
					if (taskSettings is SelfControlTaskSettings selfControlTaskSettings)
					{
						TaskViewModel = new SelfControlTaskViewModel(selfControlTaskSettings);
					}
					break;
			}

			TaskSettingsBaseViewModel taskSettingsViewModel = TaskSettingsBaseViewModel.CreateTaskSettingsViewModel(taskSettings);

			if (taskSettingsViewModel != null)
			{
				SettingsContentView = ViewFactory.CreateContentView(taskSettingsViewModel, Navigation);
			}
		}

		void TaskRunnerTaskCompleted(object sender, EventArgs e)
		{
			try
			{
				TaskInProgress = false;
				// The runner is replaced on every run, so each handler detaches itself from the
				// runner that fired it.
				taskRunner.TaskCompleted -= TaskRunnerTaskCompleted;

				var viewModel = new TaskResultViewModel(TaskViewModel, Subject);
				var page = ViewFactory.CreatePage(viewModel);

				if (Subject == null)
				{
					// Navigation here is marshalled to the main thread because the event can come
					// from the runner's background task.
					Device.BeginInvokeOnMainThread(async () =>
					{
						await Navigation.Push(page);
					});
				}
				else
				{
					ResultPageReadyToDisplay?.Invoke(this, page);
				}
			}
			catch (Exception exception)
			{
				// Exceptions the helper does not report as handled are rethrown to the runner's
				// thread.
				if (!ApplicationHelpersLocal.HandleException(exception))
				{
					throw;
				}
			}
		}

		void TaskRunnerTaskTimedOut(object sender, EventArgs e)
		{
			taskRunner.TaskTimedOut -= TaskRunnerTaskTimedOut;

			// A timeout is treated like a user cancel, clearing the flag and raising the runner's
			// cancel request.
			CancelTask();
		}
	}
}
