/*
 * Runs one adaptive flicker test: a ModifiedBinaryHelper built from the starting frequency turns
 * each device button press into the next flash rate. RunTest blocks its caller, polling every 50
 * ms until the helper reports a result or a cancel is requested, and both exits stop flashing and
 * detach the button handler.
 */
using FlickerFusionApp.Devices;

namespace FlickerFusionApp.Tasks.AdaptiveTask;

public class AdaptiveTaskRunner: TaskRunnerBase
{
    public AdaptiveTaskRunner(AdaptiveTaskViewModel taskViewModel) : base(taskViewModel)
    {
    }

    private bool testInProgress;
    private IAdaptiveHelper testHelper;
    
    public override void RunTest()
    {
        // Use the TaskViewModel.TaskSettings.StartingFrequency
        // to start the flicker
        if (TaskViewModel is not AdaptiveTaskViewModel adaptiveTaskViewModel)
        {
            return;
        }

        if (adaptiveTaskViewModel.TaskSettings is not AdaptiveTaskSettings adaptiveTaskSettings)
        {
            return;
        }

        // The helper is created and subscribed before the button handler is attached, so the first
        // press already reaches this run's helper.
        testHelper = new ModifiedBinaryHelper(adaptiveTaskSettings.StartingFrequency);
        testHelper.TaskCompleted += TestHelperTaskCompleted;

        CancelRequested = false;
        testInProgress = true;
        Device.ButtonPressed += HandleButtonPress;

        Device.StartFlashing(adaptiveTaskSettings);

        while (testInProgress)
        {
            if (CancelRequested)
            {
                testInProgress = false;
                TaskCleanup();
                return;
            }

            Thread.Sleep(50);
        }

        TaskCleanup();
    }

    private void HandleButtonPress(object? sender, ButtonPressedEventArgs e)
    {
        double? newFlashRate = testHelper.NewRateForButtonPress(e.ButtonPressed, e.FlickerRate);
        // A null rate leaves the flash frequency unchanged, including right after the helper has
        // raised TaskCompleted.
        if (newFlashRate.HasValue)
        {
            Device.ChangeFlashFrequency(newFlashRate.Value);
        }
    }
    
    /// <summary>
    /// Runs synchronously inside the helper's rate calculation; clearing testInProgress after
    /// storing the result lets the RunTest loop exit and clean up.
    /// </summary>
    private void TestHelperTaskCompleted(object? sender, double e)
    {
        TaskViewModel.ResultFrequency = e;
        RaiseTaskCompleted();
        testInProgress = false;
    }

    private void TaskCleanup()
    {
        Device.StopFlashing(false);
        Device.ButtonPressed -= HandleButtonPress;
    }
}
