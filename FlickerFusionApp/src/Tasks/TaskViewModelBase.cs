using FlickerFusionApp.Database.Models;
using FlickerFusionApp.Database.Repositories;
using FlickerFusionApp.Devices;
using LorsaLio.AppStructure;
using LorsaLio.Data;

namespace FlickerFusionApp.Tasks;

/// <summary>
/// Description of base class for tasks.
/// </summary>
public abstract class TaskViewModelBase : BaseViewModel
{
    private double? resultFrequency;
    
    /// <summary>
    /// Used for a new run; the other constructor rebuilds a finished task from the database.
    /// </summary>
    protected TaskViewModelBase(TaskSettingsBase taskSettings)
    {
        TaskSettings = taskSettings;
    }

    protected TaskViewModelBase(TaskResult taskResult)
    {
        // Calls abstract LoadTaskSpecificDetails from the constructor, so derived overrides run
        // before their own constructor bodies and field initializers.
        LoadFromResult(taskResult);
    }
    
    public TaskSettingsBase TaskSettings { get; protected set; }

    /// <summary>
    /// Contains the text in a readable form for all settings in this task.
    /// </summary>
    public string TaskSettingsInfo => TaskSettings.InfoString;

    /// <summary>
    /// Indicates if an accept button is required to manually accept a result.
    /// Required for the self-control task, not required for all other tasks.
    /// </summary>
    public bool AcceptButtonVisible 
        => TaskSettings.TaskType is TaskTypes.SelfControl;
    
    /// <summary>
    /// Contains the result of the task.
    /// </summary>
    public double? ResultFrequency
    {
        get => resultFrequency;
        set => SetProperty(ref resultFrequency, value);
    }
    
    /// <summary>
    /// Returns a formatted string of the ResultFrequency properly escaped. Allows
    /// to use different sized text for the integer and decimal places of a number.
    /// </summary>
    public FormattedString FormattedResultFrequencyString =>
        FlickerFusionViewModel.CreateFormattedString(ResultFrequency, 42, 24);

    /// <summary>
    /// Result string which allows to display task specific information in a readable
    /// format. E.g. in automatic tasks, the string returns the test-frequencies which
    /// were recorded. Should return the empty string AND NOT NULL by default.
    /// </summary>
    public virtual string FormattedTaskSpecificResult => string.Empty;

    /// <summary>
    /// Timestamp of the task-completion as unix-timestamp in seconds.
    /// </summary>
    public int CompletionTime { get; set; }

    /// <summary>
    /// Gets the time the completion time of the task. Displayed on the phone
    /// as the current date and the current time.
    /// </summary>
    public string CompletionDateAndTimeString
    {
        get
        {
            var convertedDateTimeValue = DataHelpers.ConvertFromUnixTimestamp(CompletionTime);
            // Uses the current culture's short date and time formats.
            return convertedDateTimeValue.ToShortDateString() + " " + 
                   convertedDateTimeValue.ToShortTimeString();
        }
    }

    /// <summary>
    /// Factory method which creates a task view model based on specific stored tasks.
    /// </summary>
    /// <param name="taskResult">Task result used for the factory.</param>
    /// <returns>A new, initialized view model.</returns>
    public static TaskViewModelBase CreateTaskViewModelForTaskResult(
        TaskResult taskResult)
    {
        var taskType = TaskTypesEnumHelper.GetTaskTypeForDatabaseString(
            taskResult.TaskType);
        switch (taskType)
        {
            case TaskTypes.SimpleFlicker:
            case TaskTypes.SimpleFusion:
                return new SimpleTask.SimpleTaskViewModel(taskResult);
            case TaskTypes.Automatic:
                return new AutomaticTask.AutomaticTaskViewModel(taskResult);
            case TaskTypes.Adaptive:
                return new AdaptiveTask.AdaptiveTaskViewModel(taskResult);
            case TaskTypes.SelfControl:
                return new SelfControlTask.SelfControlTaskViewModel(taskResult);
        }
        return null;
    }
    
    /// <summary>
    /// Stores the result including all task specific settings in the database
    /// for a specific subject.
    /// </summary>
    /// <param name="subjectId">Subject id to which to store the result.</param>
    public void StoreTaskResult(int subjectId)
    {
        // Saved first because its id is the foreign key for the base detail row, which in turn
        // keys the task-specific details; the order cannot change.
        TaskResult taskResult = new TaskResult
        {
            SubjectId = subjectId,
            TaskType = TaskTypesEnumHelper.GetDatabaseStringForTaskType(
                TaskSettings.TaskType),
            ResultFrequency = ResultFrequency,
            CompletionTime = CompletionTime,
            Modified = DataHelpers.ConvertToUnixTimestamp(DateTime.Now)
        };
        var taskResultId = TaskResultRepository.Instance.Save(taskResult);
        
        BaseTaskDetail baseTaskDetail = new BaseTaskDetail
        {
            TaskResultId = taskResultId,
            Stimulus = StimulusEnumHelper.GetDatabaseStringForStimulus(TaskSettings.Stimulus),
            Luminance = TaskSettings.Luminance,
            Modified = DataHelpers.ConvertToUnixTimestamp(DateTime.Now)
        };
        int baseTaskDetailId = BaseTaskDetailRepository.Instance.Save(baseTaskDetail);
        
        StoreTaskSpecificDetails(baseTaskDetailId);
    }
    
    public abstract void StoreTaskSpecificDetails(int baseTaskDetailId);
    
    private void LoadFromResult(TaskResult taskResult)
    {
        ResultFrequency = taskResult.ResultFrequency;
        CompletionTime = taskResult.CompletionTime;
        BaseTaskDetail baseTaskDetail = 
            BaseTaskDetailRepository.Instance.GetForTask(taskResult.Id);
        LoadTaskSpecificDetails(taskResult, baseTaskDetail);
    }

    public abstract void LoadTaskSpecificDetails(TaskResult taskResult, BaseTaskDetail baseDetails);
}
