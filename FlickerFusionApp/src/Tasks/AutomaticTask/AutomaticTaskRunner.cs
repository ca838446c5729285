/*
 * Runs an automatic test as two simple sweeps in sequence, a flicker sweep and then a fusion
 * sweep, each on its own child runner started on a background task. RunTest blocks and polls every
 * 50 ms until the parent view model's FlickerTestResult, then its FusionTestResult, is filled.
 * CurTaskRunnerTaskCompleted fills those slots when a child reports, using the shared
 * curTaskViewModel field to tell which sweep finished. Between the sweeps RunTest waits
 * DelaySeconds, and after both it averages the two thresholds and raises its own completion.
 * CancelRequested is checked in every wait loop.
 */
using FlickerFusionApp.Devices;
using FlickerFusionApp.Tasks.SimpleTask;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace FlickerFusionApp.Tasks.AutomaticTask
{
    public class AutomaticTaskRunner : TaskRunnerBase
    {
        /// <summary>
        /// Child view model of the sweep now running. It is set before each child starts and read
        /// by the completion handler to pick the result slot, and is null once that sweep has
        /// reported or been cancelled.
        /// </summary>
        private SimpleTaskViewModel curTaskViewModel;

        public AutomaticTaskRunner(AutomaticTaskViewModel taskViewModel)
            : base(taskViewModel)
        {
        }

        public override void RunTest()
        {
            // Both casts return silently on a mismatch, so no sweep runs and no event is raised.
            var curViewModel = this.TaskViewModel as AutomaticTaskViewModel;
            if (curViewModel == null)
            {
                return;
            }

            var taskSettings = curViewModel.TaskSettings as AutomaticTaskSettings;
            if (taskSettings == null)
            {
                return;
            }

            // Reset so a cancel left over from an earlier run does not stop this one at its first
            // poll.
            CancelRequested = false;

            // Cleared so the wait loops below block until the new children report, instead of
            // exiting at once on values from a previous run.
            curViewModel.FlickerTestResult = null;
            curViewModel.FusionTestResult = null;
            curViewModel.ResultFrequency = null;

            var flickerTaskSettings = new SimpleTaskSettings(TaskTypes.SimpleFlicker, taskSettings.Stimulus, taskSettings.Luminance, taskSettings.SweepRate, taskSettings.FusionStartingFrequency);
            this.curTaskViewModel = new SimpleTaskViewModel(flickerTaskSettings);
            // Handlers are attached before StartNew, so a child that finishes quickly cannot
            // report before anyone is listening.
            var curTaskRunner = CreateTaskRunnerForTaskViewModel(this.curTaskViewModel);
            curTaskRunner.TaskCompleted += this.CurTaskRunnerTaskCompleted;
            curTaskRunner.TaskTimedOut += this.CurTaskRunnerTaskTimedOut;
            // The child runs on a thread-pool task while this method holds the calling thread and
            // polls.
            Task.Factory.StartNew(curTaskRunner.RunTest);

            // The loop ends only when the completion handler writes a non-null FlickerTestResult.
            // A child whose ResultFrequency is null leaves the slot empty, so polling goes on
            // until a cancel.
            while (!curViewModel.FlickerTestResult.HasValue)
            {
                if (CancelRequested)
                {
                    // Cancellation is passed to the child, and its completion handler is detached
                    // so a late report cannot write into the parent.
                    curTaskRunner.CancelRequested = true;
                    curTaskRunner.TaskCompleted -= this.CurTaskRunnerTaskCompleted;
                    this.TaskCleanup();
                    return;
                }

                Thread.Sleep(50);
            }

            // The pause between sweeps is measured by wall clock. For example, DelaySeconds 1.5
            // gives about thirty 50 ms polls, and a zero or negative delay skips the loop.
            var waitTilTime = DateTime.Now.AddSeconds(taskSettings.DelaySeconds);
            while (DateTime.Now < waitTilTime)
            {
                if (CancelRequested)
                {
                    return;
                }

                Thread.Sleep(50);
            }

            // The second sweep reuses the same handlers, and curTaskViewModel now points at the
            // fusion child, so its report lands in FusionTestResult.
            var fusionTaskSettings = new SimpleTaskSettings(TaskTypes.SimpleFusion, taskSettings.Stimulus, taskSettings.Luminance, taskSettings.SweepRate, taskSettings.FlickerStartingFrequency);
            this.curTaskViewModel = new SimpleTaskViewModel(fusionTaskSettings);
            curTaskRunner = CreateTaskRunnerForTaskViewModel(this.curTaskViewModel);
            curTaskRunner.TaskCompleted += this.CurTaskRunnerTaskCompleted;
            curTaskRunner.TaskTimedOut += this.CurTaskRunnerTaskTimedOut;
            Task.Factory.StartNew(curTaskRunner.RunTest);

            while (!curViewModel.FusionTestResult.HasValue)
            {
                if (CancelRequested)
                {
                    curTaskRunner.CancelRequested = true;
                    curTaskRunner.TaskCompleted -= this.CurTaskRunnerTaskCompleted;
                    this.TaskCleanup();
                    return;
                }

                Thread.Sleep(50);
            }

            // The final threshold is the mean of both sweeps, so flicker 30 Hz and fusion 36 Hz
            // give 33 Hz, and completion is raised only after it is set.
            if (curViewModel.FlickerTestResult.HasValue)
            {
                curViewModel.ResultFrequency = (curViewModel.FlickerTestResult.Value + curViewModel.FusionTestResult.Value) / 2;

                this.RaiseTaskCompleted();
            }
        }

        /// <summary>
        /// Called on the main thread. It unsubscribes so each runner reports only once,
        /// then copies the result into the matching slot by task type.
        /// </summary>
        private void CurTaskRunnerTaskCompleted(object sender, EventArgs e)
        {
            // If the sender is not a TaskRunnerBase, nothing is unsubscribed, but the result is
            // still copied.
            var taskRunner = sender as TaskRunnerBase;
            if (taskRunner != null)
            {
                taskRunner.TaskCompleted -= this.CurTaskRunnerTaskCompleted;
            }

            // Null here means this sweep's result was already taken or the run was cancelled, so a
            // stray report is ignored.
            if (this.curTaskViewModel == null)
            {
                return;
            }

            var curViewModel = this.TaskViewModel as AutomaticTaskViewModel;
            if (curViewModel == null)
            {
                return;
            }

            // Cleared before the copy: the copy lets RunTest start the fusion sweep, whose view
            // model must not be cleared here.
            var finishedTaskViewModel = this.curTaskViewModel;
            this.TaskCleanup();
            // Task types other than SimpleFlicker and SimpleFusion fall through and leave both
            // slots untouched.
            switch (finishedTaskViewModel.TaskSettings.TaskType)
            {
                case TaskTypes.SimpleFlicker:
                    curViewModel.FlickerTestResult = finishedTaskViewModel.ResultFrequency;
                    break;
                case TaskTypes.SimpleFusion:
                    curViewModel.FusionTestResult = finishedTaskViewModel.ResultFrequency;
                    break;
            }
        }

        /// <summary>
        /// Detaches itself so each child's timeout is handled at most once, then forwards the
        /// sender and args to HandleTimeOutReceived.
        /// </summary>
        private void CurTaskRunnerTaskTimedOut(object sender, EventArgs e)
        {
            var taskRunner = sender as TaskRunnerBase;
            if (taskRunner != null)
            {
                taskRunner.TaskTimedOut -= this.CurTaskRunnerTaskTimedOut;
            }

            this.HandleTimeOutReceived(sender, e);
        }
        /// <summary>
        /// Clearing this field makes later completion reports from a finished or cancelled child
        /// into no-ops.
        /// </summary>
        private void TaskCleanup()
        {
            this.curTaskViewModel = null;
        }
    }


}
