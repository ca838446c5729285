/*
 * A boot step that waits a set number of milliseconds, measured from SetStart, and reports
 * progress as the share of that time that has passed.
 */
using System;


namespace ElroRia
{
    public class DevComBootOperationWait : DevComBootOperation
    {
        /// <summary>
        /// Leaves Duration at 0, so the wait counts as over once any time has passed.
        /// </summary>
        public DevComBootOperationWait(string deviceSerial)
            : base(deviceSerial)
        {
        }

        public DevComBootOperationWait(string deviceSerial, int duration)
            : base(deviceSerial)
        {
            Duration = duration;
        }

        public int Duration { get; set; }

        public bool IsElapsed => (TimeElapsed > Duration);

        public DateTime StartTime { get; protected set; }

        /// <summary>
        /// Before SetStart, StartTime is the default DateTime, so elapsed is huge (held at
        /// Int32.MaxValue) and the step reads as finished.
        /// </summary>
        private int TimeElapsed => Convert.ToInt32(Math.Min((DateTime.UtcNow - StartTime).TotalMilliseconds, Int32.MaxValue));



        public void SetStart()
        {
            StartTime = DateTime.UtcNow;
        }

        public override int GetPercentDone()
        {
            Int32 elapsed = TimeElapsed;

            if (elapsed > Duration)
            {
                return 100;
            }
            if (Duration > 0)
            {
                // Example: 500 ms into a 2000 ms wait gives 25; past the duration the result is
                // 100.
                return Convert.ToInt32(Math.Floor((Double)elapsed / (Double)Duration * (Double)100));
            }
            return 0;
        }
    }
}
