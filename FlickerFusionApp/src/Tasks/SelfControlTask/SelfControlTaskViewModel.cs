/*
 * Saves and restores the task-specific part of a self-control task. Storing writes the starting
 * frequency to a detail row linked to a base detail id. Loading reads that row back and joins it
 * with the base record's stimulus and luminance to rebuild TaskSettings.
 */
using FlickerFusionApp.Database.Models;
using FlickerFusionApp.Database.Repositories;
using FlickerFusionApp.Devices;
using LorsaLio.Data;

namespace FlickerFusionApp.Tasks.SelfControlTask
{
    public class SelfControlTaskViewModel : TaskViewModelBase
    {
        public SelfControlTaskViewModel(SelfControlTaskSettings taskSettings) : base(taskSettings)
        {
        }

        public SelfControlTaskViewModel(TaskResult taskResult) : base(taskResult)
        {
        }

        public override void StoreTaskSpecificDetails(int baseTaskDetailId)
        {
            // When TaskSettings is any other type, nothing is saved.
            if (TaskSettings is SelfControlTaskSettings settings)
            {
                SelfControlTaskDetail detail = new SelfControlTaskDetail
                {
                    BaseTaskDetailId = baseTaskDetailId,
                    StartingFrequency = settings.StartingFrequency,
                    Modified = DataHelpers.ConvertToUnixTimestamp(DateTime.Now)
                };

                SelfControlTaskDetailRepository.Instance.Save(detail);
            }
        }

        public override void LoadTaskSpecificDetails(TaskResult taskResult, BaseTaskDetail baseDetails)
        {
            // The detail row is found through the base detail's Id, so it must have been stored
            // under that same id.
            SelfControlTaskDetail taskDetail = SelfControlTaskDetailRepository.Instance.GetForBaseDetail(
                baseDetails.Id);

            // The stored stimulus string is mapped back to its stimulus value before the settings
            // are rebuilt.
            TaskSettings = new SelfControlTaskSettings(
                StimulusEnumHelper.GetStimulusForDatabaseString(
                    baseDetails.Stimulus),
                baseDetails.Luminance,
                taskDetail.StartingFrequency);
        }
    }
}
