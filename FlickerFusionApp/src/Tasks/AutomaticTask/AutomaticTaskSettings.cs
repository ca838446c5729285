/*
 * Holds the automatic test's parameters: sweep rate, the starting frequencies of its flicker and
 * fusion sweeps, and the delay between them, on top of the stimulus and luminance passed to the
 * base class. Instances are built directly, read from a StoredTaskSetting record, or written back
 * into one by PopulateTaskSpecificTaskSetting. SweepRateEnumHelper converts between the enum and
 * its stored value in both directions. CreateDefaultValues fills a stored record with starting
 * values.
 */
using System.Text;
using FlickerFusionApp.Database.Models;
using FlickerFusionApp.Devices;

namespace FlickerFusionApp.Tasks.AutomaticTask
{
    public class AutomaticTaskSettings : TaskSettingsBase
    {
        /// <summary>
        /// Used by AutomaticTaskViewModel when it rebuilds settings from a saved detail row.
        /// </summary>
        public AutomaticTaskSettings(StimulusEnum stimulus, int luminance, SweepRateEnum sweepRate, double flickerStartingFrequency, double fusionStartingFrequency, double delaySeconds)
            : base(stimulus, luminance)
        {
            this.SweepRate = sweepRate;
            this.FlickerStartingFrequency = flickerStartingFrequency;
            this.FusionStartingFrequency = fusionStartingFrequency;
            this.DelaySeconds = delaySeconds;
        }

        public AutomaticTaskSettings(StoredTaskSetting storedTaskSetting)
            : base(storedTaskSetting)
        {
            // A null record leaves every automatic-specific property at its type default: the
            // enum's default sweep rate, and 0 for both frequencies and the delay.
            if (storedTaskSetting == null)
            {
                return;
            }

            this.SweepRate = SweepRateEnumHelper.GetSweepRateEnumForDatabaseValue(storedTaskSetting.SweepRate);

            // The stored frequencies and delay are nullable, and a missing value keeps 0 rather
            // than throwing.
            if (storedTaskSetting.StartingFlickerFrequency.HasValue)
            {
                this.FlickerStartingFrequency = storedTaskSetting.StartingFlickerFrequency.Value;
            }

            if (storedTaskSetting.StartingFusionFrequency.HasValue)
            {
                this.FusionStartingFrequency = storedTaskSetting.StartingFusionFrequency.Value;
            }

            if (storedTaskSetting.DelaySeconds.HasValue)
            {
                this.DelaySeconds = storedTaskSetting.DelaySeconds.Value;
            }
        }

        public AutomaticTaskSettings()
        {
        }

        public override TaskTypes TaskType => TaskTypes.Automatic;

        public SweepRateEnum SweepRate { get; set; }

        public double FlickerStartingFrequency { get; set; }

        public double FusionStartingFrequency { get; set; }

        public double DelaySeconds { get; set; }

        /// <summary>
        /// Builds four newline-terminated lines, and the delay has no unit, so a 1-second delay
        /// prints as "Delay: 1".
        /// </summary>
        protected override string TaskSpecificInfoString
        {
            get
            {
                var retVal = new StringBuilder();
                retVal.AppendLine($"Sweep Rate: {SweepRateEnumHelper.GetHumanReadableStringForSweepRate(this.SweepRate)}");
                retVal.AppendLine($"Starting Flicker Frequency: {this.FlickerStartingFrequency}");
                retVal.AppendLine($"Starting Fusion Frequency: {this.FusionStartingFrequency}");
                retVal.AppendLine($"Delay: {this.DelaySeconds}");
                return retVal.ToString();
            }
        }

        /// <summary>
        /// Overwrites six fields of an existing record: coincident stimulus, luminance 100, sweep
        /// rate One, flicker 20, fusion 40 and delay 1. A null record throws
        /// NullReferenceException.
        /// </summary>
        public static void CreateDefaultValues(StoredTaskSetting storedTaskSetting)
        {
            storedTaskSetting.Stimulus = StimulusEnumHelper.GetDatabaseStringForStimulus(StimulusEnum.Coincident);
            storedTaskSetting.Luminance = 100;
            storedTaskSetting.SweepRate = SweepRateEnumHelper.GetDatabaseValueForSweepRate(SweepRateEnum.One);
            storedTaskSetting.StartingFlickerFrequency = 20;
            storedTaskSetting.StartingFusionFrequency = 40;
            storedTaskSetting.DelaySeconds = 1;
        }

        /// <summary>
        /// Mirror of the stored-record constructor: each value written here is read back there
        /// under the same field.
        /// </summary>
        protected override void PopulateTaskSpecificTaskSetting(StoredTaskSetting taskSetting)
        {
            taskSetting.SweepRate = SweepRateEnumHelper.GetDatabaseValueForSweepRate(this.SweepRate);
            taskSetting.StartingFlickerFrequency = this.FlickerStartingFrequency;
            taskSetting.StartingFusionFrequency = this.FusionStartingFrequency;
            taskSetting.DelaySeconds = this.DelaySeconds;
        }
    }
}
