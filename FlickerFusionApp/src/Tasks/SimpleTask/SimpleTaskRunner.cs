/*
 * Runs a simple flicker or fusion test. It subscribes to device events and starts the device-side
 * test for the task type. It then blocks, polling every 50 ms, until a button press supplies the
 * result frequency or a cancel is requested, and detaches the handlers on either exit.
 */
using FlickerFusionApp.Devices;

namespace FlickerFusionApp.Tasks.SimpleTask;

public class SimpleTaskRunner : TaskRunnerBase
{
    public TaskTypes TestType { get; }

    public SimpleTaskRunner(SimpleTaskViewModel taskViewModel) : base(taskViewModel)
    {
        TestType = taskViewModel.TaskSettings.TaskType;
    }

    public override void RunTest()
    {
        if (TaskViewModel is not SimpleTaskViewModel simpleTaskViewModel)
        {
            return;
        }

        if (simpleTaskViewModel.TaskSettings is not SimpleTaskSettings taskSettings)
        {
            return;
        }

        CancelRequested = false;
        TaskViewModel.ResultFrequency = null;

        Device.ButtonPressed += HandleButtonPressed;
        Device.TimeOutReceived += HandleTimeOutReceived;

        switch (TestType)
        {
            case TaskTypes.SimpleFlicker:
                Device.RunFlickerTest(taskSettings);
                break;
            case TaskTypes.SimpleFusion:
                Device.RunFusionTest(taskSettings);
                break;
        }

        // ResultFrequency is cleared before the loop and set by the button handler. A task type
        // other than flicker or fusion starts no device test, so only a cancel ends the loop.
        while (TaskViewModel.ResultFrequency is null)
        {
            if (CancelRequested)
            {
                // Only the cancel path stops flashing here before detaching the handlers.
                Device.StopFlashing(false);
                TaskCleanup();
                return;
            }
            
            Thread.Sleep(50);
        }

        // Clears the device's stored frequency once the result has been taken, then raises
        // completion.
        Device.LatestFrequency = null;
        RaiseTaskCompleted();
        TaskCleanup();
    }

    private void HandleButtonPressed(object? sender, ButtonPressedEventArgs e)
    {
        TaskViewModel.ResultFrequency = e.FlickerRate;
    }

    private void TaskCleanup()
    {
        Device.ButtonPressed -= HandleButtonPressed;
        Device.TimeOutReceived -= HandleTimeOutReceived;
    }
}
