/*
 * Task view model for simple flicker and fusion results. It saves the simple-task detail row
 * linked to a base detail id. It also rebuilds SimpleTaskSettings from a stored result, its base
 * detail and that linked row.
 */
using FlickerFusionApp.Database.Repositories;
using FlickerFusionApp.Devices;
using LorsaLio.Data;

namespace FlickerFusionApp.Tasks.SimpleTask;

public class SimpleTaskViewModel : TaskViewModelBase
{
    public SimpleTaskViewModel(SimpleTaskSettings taskSettings) : base(taskSettings)
    {
    }

    public SimpleTaskViewModel(Database.Models.TaskResult taskResult) : base(taskResult)
    {
    }

    public override void StoreTaskSpecificDetails(int baseTaskDetailId)
    {
        // Settings of any other type store nothing.
        if (TaskSettings is SimpleTaskSettings simpleTaskSettings)
        {
            // The non-null assertion on the sweep rate's database value throws if it has none.
            // Modified is local time converted to a Unix timestamp.
            Database.Models.SimpleTaskDetail simpleTaskDetail = new()
            {
                BaseTaskDetailId = baseTaskDetailId,
                StartingFrequency = simpleTaskSettings.StartingFrequency,
                SweepRate = SweepRateEnumHelper.GetDatabaseValueForSweepRate(simpleTaskSettings.SweepRate)!.Value,
                Modified = DataHelpers.ConvertToUnixTimestamp(DateTime.Now)
            };
            
            SimpleTaskDetailRepository.Instance.Save(simpleTaskDetail);
        }
    }

    public override void LoadTaskSpecificDetails(Database.Models.TaskResult taskResult, Database.Models.BaseTaskDetail baseDetails)
    {
        // Stimulus and luminance come from the base detail, and sweep rate and starting frequency
        // come from the linked simple detail.
        var simpleTaskDetail = SimpleTaskDetailRepository.Instance.GetForBaseDetail(baseDetails.Id);

        TaskSettings = new SimpleTaskSettings(
            TaskTypesEnumHelper.GetTaskTypeForDatabaseString(taskResult.TaskType),
            StimulusEnumHelper.GetStimulusForDatabaseString(baseDetails.Stimulus),
            baseDetails.Luminance,
            SweepRateEnumHelper.GetSweepRateEnumForDatabaseValue(simpleTaskDetail.SweepRate),
            simpleTaskDetail.StartingFrequency);
    }
}
