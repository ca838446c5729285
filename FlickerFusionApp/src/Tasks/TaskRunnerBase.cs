using FlickerFusionApp.Devices;
using FlickerFusionApp.Tasks.AdaptiveTask;
using FlickerFusionApp.Tasks.AutomaticTask;
using FlickerFusionApp.Tasks.SelfControlTask;
using FlickerFusionApp.Tasks.SimpleTask;
using LorsaLio.AppStructure;
using LorsaLio.Data;

namespace FlickerFusionApp.Tasks;

/// <summary>
/// Base class implementing a task runner. A task runner takes care of actually running the task on the device.
/// For this reason, each specific task will have an instance of the runner.
/// </summary>
public abstract class TaskRunnerBase : BaseViewModel
{
    private bool completedEventRaised = false;
    
    /// <summary>
    /// Creates the correct task runner for a specific task view model. The earn associated with the
    /// view model is for each task associated and set.
    /// </summary>
    /// <param name="taskViewModel">Task view model which is either directly from the view or restored
    /// from executed and saved tasks.</param>
    /// <returns>The runner associated with the task view model.</returns>
    public static TaskRunnerBase CreateTaskRunnerForTaskViewModel(TaskViewModelBase taskViewModel)
    {
        // The view model must be the subclass matching its task type; otherwise the "as" cast
        // hands the runner null.
        switch (taskViewModel.TaskSettings.TaskType)
        {
            case TaskTypes.SimpleFlicker:
            case TaskTypes.SimpleFusion:
                return new SimpleTaskRunner(taskViewModel as SimpleTaskViewModel);
            case TaskTypes.Automatic:
                return new AutomaticTaskRunner(taskViewModel as AutomaticTaskViewModel);
            case TaskTypes.Adaptive:
                return new AdaptiveTaskRunner(taskViewModel as AdaptiveTaskViewModel);
            case TaskTypes.SelfControl:
                return new SelfControlTaskRunner(taskViewModel as SelfControlTaskViewModel);
        }
        // An unhandled task type yields null, which callers must check.
        return null;
    }

    protected TaskRunnerBase(TaskViewModelBase taskViewModel)
    {
        TaskViewModel = taskViewModel;
    }
    
    /// <summary>
    /// Event to which an external party can subscribe to when the task runs into the
    /// task completed state. 
    /// </summary>
    public event EventHandler TaskCompleted;
    
    /// <summary>
    /// Event to which the outside can subscribe to the task timing out event from the device.
    /// It is for example raised when the time-out period from configuring the device on the
    /// phone and the device actually being used are not identical.
    /// </summary>
    public event EventHandler TaskTimedOut;

    /// <summary>
    /// Is set when the operator selects to manually terminate the task.
    /// Cancel only works if the device, when cancel is called, is still running on the device,
    /// i.e. canceling doesn't stop the device at all. This is a deliberate design decision.
    /// </summary>
    public bool CancelRequested { get; set; } = false;
    
    protected TaskViewModelBase TaskViewModel { get; set; }
    
    /// <summary>
    /// Read on each access, so a reconnected device is picked up rather than a stale one.
    /// </summary>
    protected FlickerFusionViewModel Device => DeviceManager.Instance.FlickerFusionDevice;

    /// <summary>
    /// Method which actually runs the task on the device.
    /// </summary>
    public abstract void RunTest();
    
    /// <summary>
    /// Used to signal the task has successfully completed.
    /// </summary>
    protected void RaiseTaskCompleted()
    {
        // Guards the event and the completion timestamp so a second completion signal from the
        // device cannot overwrite the time or notify twice.
        if (completedEventRaised)
        {
            // prevent multiple complete events being raised which calling this method.
            return;
        }
        // Set before the timestamp and dispatch so a re-entrant call returns early.
        completedEventRaised = true;
        // Timestamp when the task has been completed.
        TaskViewModel.CompletionTime = DataHelpers.ConvertToUnixTimestamp(DateTime.Now);
        // Signal task has been completed using the event.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            TaskCompleted?.Invoke(this, EventArgs.Empty);
        });
    }
    
    /// <summary>
    /// Used if the task specific runner timed out.
    /// </summary>
    protected void HandleTimeOutReceived(object sender, EventArgs e)
    {
        // Signal task timed out using the event.
        TaskTimedOut?.Invoke(this, EventArgs.Empty);
    }
}
