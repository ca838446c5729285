/*
 * Saves and restores the adaptive-specific part of a task result, the starting frequency, kept in
 * its own detail record keyed by the base task detail's id.
 */
using FlickerFusionApp.Database.Models;
using FlickerFusionApp.Database.Repositories;
using FlickerFusionApp.Devices;
using LorsaLio.Data;

namespace FlickerFusionApp.Tasks.AdaptiveTask;

public class AdaptiveTaskViewModel : TaskViewModelBase
{
    public AdaptiveTaskViewModel(AdaptiveTaskSettings taskSettings) : base(taskSettings)
    {
    }
    
    public AdaptiveTaskViewModel(TaskResult taskResult) : base(taskResult)
    {
    }

    public override void StoreTaskSpecificDetails(int baseTaskDetailId)
    {
        // Settings of any other type are skipped without saving anything; Modified records the
        // local time as a Unix timestamp.
        var adaptiveTaskSettings = TaskSettings as AdaptiveTaskSettings;
        if (adaptiveTaskSettings is null)
        {
            return;
        }
        
        AdaptiveTaskDetail taskDetail = new AdaptiveTaskDetail
        {
            BaseTaskDetailId = baseTaskDetailId,
            StartingFrequency = adaptiveTaskSettings.StartingFrequency,
            Modified = DataHelpers.ConvertToUnixTimestamp(DateTime.Now)
        };

        AdaptiveTaskDetailRepository.Instance.Save(taskDetail);
    }

    public override void LoadTaskSpecificDetails(TaskResult taskResult, BaseTaskDetail baseDetails)
    {
        // Rebuilds TaskSettings from the base record's stimulus and luminance plus the starting
        // frequency from the linked adaptive detail record.
        var adaptiveDetails = AdaptiveTaskDetailRepository.Instance.GetForBaseDetail(baseDetails.Id);
        
        TaskSettings = new AdaptiveTaskSettings(StimulusEnumHelper.GetStimulusForDatabaseString(baseDetails.Stimulus),
            baseDetails.Luminance, adaptiveDetails.StartingFrequency);
    }
}
