/*
 * Exposes read-only display strings for the automatic test's settings. Each string is formatted
 * from the wrapped AutomaticTaskSettings on every read and gets a unit suffix, so DelaySeconds 1
 * shows "1 s" and a starting flicker of 20 shows "20 Hz".
 */
using System.Dynamic;
using FlickerFusionApp.Devices;
using FlickerFusionApp.Tasks.SimpleTask;

namespace FlickerFusionApp.Tasks.AutomaticTask
{
    public class AutomaticTaskSettingsViewModel : TaskSettingsBaseViewModel
    {
        /// <summary>
        /// Kept as the concrete type so the automatic-only properties can be read without a cast.
        /// </summary>
        private readonly AutomaticTaskSettings taskSettings;

        public AutomaticTaskSettingsViewModel(AutomaticTaskSettings taskSettings)
                : base(taskSettings)
        {
            this.taskSettings = taskSettings;
        }

        public string SweepRate => SweepRateEnumHelper.GetHumanReadableStringForSweepRate(this.taskSettings.SweepRate);

        public string Delay => this.taskSettings.DelaySeconds.ToString() + " s";

        public string StartingFlicker => this.taskSettings.FlickerStartingFrequency.ToString() + " Hz";

        public string StartingFusion => this.taskSettings.FusionStartingFrequency.ToString() + " Hz";
    }
}
