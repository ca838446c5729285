/*
 * View model for one automatic test, built either from settings before a run or from a saved
 * TaskResult. It holds the two sweep thresholds that AutomaticTaskRunner writes and renders them
 * as a two-line result. StoreTaskSpecificDetails saves the thresholds and settings as an
 * AutomaticTaskDetail row keyed by the base detail id. LoadTaskSpecificDetails reads that row back
 * and rebuilds the settings from it and from the base details.
 */
using System.Text;
using FlickerFusionApp.Database.Models;
using FlickerFusionApp.Database.Repositories;
using FlickerFusionApp.Devices;
using LorsaLio.Data;

namespace FlickerFusionApp.Tasks.AutomaticTask
{
    public class AutomaticTaskViewModel : TaskViewModelBase
    {
        private double? flickerTestResult;

        private double? fusionTestResult;

        public AutomaticTaskViewModel(AutomaticTaskSettings taskSettings)
            : base(taskSettings)
        {
        }

        public AutomaticTaskViewModel(TaskResult taskResult)
            : base(taskResult)
        {
        }

        public double? FlickerTestResult
        {
            get { return this.flickerTestResult; }
            set
            {
                // The formatted result depends on both thresholds, so it is re-announced on every
                // set, even when SetProperty leaves the value unchanged.
                this.SetProperty(ref this.flickerTestResult, value);
                this.OnPropertyChanged(nameof(FormattedTaskSpecificResult));
            }
        }

        public double? FusionTestResult
        {
            get { return this.fusionTestResult; }
            set
            {
                this.SetProperty(ref this.fusionTestResult, value);
                this.OnPropertyChanged(nameof(FormattedTaskSpecificResult));
            }
        }

        public override string FormattedTaskSpecificResult
        {
            get
            {
                var retVal = new StringBuilder();
                // A null threshold, such as one from a sweep that has not finished, is passed as
                // is to CreateFrequencyStringWithUnits.
                retVal.AppendLine($"Flicker Threshold: {FlickerFusionViewModel.CreateFrequencyStringWithUnits(FlickerTestResult)}");
                retVal.AppendLine($"Fusion Threshold: {FlickerFusionViewModel.CreateFrequencyStringWithUnits(FusionTestResult)}");
                return retVal.ToString();
            }
        }

        public override void StoreTaskSpecificDetails(int baseTaskDetailId)
        {
            // With settings of any other type, nothing is saved.
            var taskSettings = this.TaskSettings as AutomaticTaskSettings;
            if (taskSettings != null)
            {
                var details = new AutomaticTaskDetail()
                {
                    BaseTaskDetailId = baseTaskDetailId,
                    SweepRate = SweepRateEnumHelper.GetDatabaseValueForSweepRate(taskSettings.SweepRate).Value,
                    StartingFlickerRate = taskSettings.FlickerStartingFrequency,
                    FlickerResult = this.FlickerTestResult,
                    StartingFusionRate = taskSettings.FusionStartingFrequency,
                    FusionResult = this.FusionTestResult,
                    DelaySeconds = taskSettings.DelaySeconds,
                    Modified = DataHelpers.ConvertToUnixTimestamp(System.DateTime.Now),
                };

                AutomaticTaskDetailRepository.Instance.Save(details);
            }
        }

        public override void LoadTaskSpecificDetails(TaskResult taskResult, BaseTaskDetail baseDetails)
        {
            var details = AutomaticTaskDetailRepository.Instance.GetForBaseDetail(baseDetails.Id);
            this.FlickerTestResult = details.FlickerResult;
            this.FusionTestResult = details.FusionResult;
            // Settings are rebuilt from the stimulus and luminance on the base row and the
            // remaining values on the automatic row, replacing the settings the constructor set.
            this.TaskSettings = new AutomaticTaskSettings(
                StimulusEnumHelper.GetStimulusForDatabaseString(baseDetails.Stimulus),
                baseDetails.Luminance,
                SweepRateEnumHelper.GetSweepRateEnumForDatabaseValue(details.SweepRate),
                details.StartingFlickerRate,
                details.StartingFusionRate,
                details.DelaySeconds);
        }
    }
}
