/*
 * Runs a self-controlled flicker test in which the subject's button presses step the device's
 * flash frequency up or down, and the step shrinks whenever the direction reverses. RunTest resets
 * the search state, subscribes to device events, starts flashing and then polls every 50 ms until
 * EndTest clears the in-progress flag or a cancel is requested. HandleButtonPress shares the
 * current rate, step index and reversal bounds with RunTest's reset. TaskCleanup follows both
 * exits to stop flashing and detach the handlers.
 */
using FlickerFusionApp.Devices;

namespace FlickerFusionApp.Tasks.SelfControlTask;

public class SelfControlTaskRunner : TaskRunnerBase
{
    private double curRate;
    private int curIncrementIndex;
    private double lowerDirectionChange;
    private double upperDirectionChange;
    private ButtonPressEnum lastButtonPress;
    private bool testInProgress;

    /// <summary>
    /// Stages run from the largest step to the smallest. The index rises by one on each reversal,
    /// giving a smaller step, and falls by one when a press overshoots the last reversal point by
    /// that stage's wiggle.
    /// </summary>
    readonly SelfControlIncrementParameters[] incrementsArray =
    {
        new(10, 10), // 10s
        new(5, 5), // 5s
        new(2.5, 5), // 2.5s
        new(1, 5), // 1s
        new(0.5, 2.5), // .5s
        new(0.1, 0.5), // .1s
    };

    public SelfControlTaskRunner(SelfControlTaskViewModel taskViewModel) : base(taskViewModel)
    {
        
    }

    public override void RunTest()
    {
        if (TaskViewModel is not SelfControlTaskViewModel selfControlTaskViewModel)
        {
            return;
        }

        if (selfControlTaskViewModel.TaskSettings is not SelfControlTaskSettings taskSettings)
        {
            return;
        }

        curIncrementIndex = 0;
        TaskViewModel.ResultFrequency = null;
        // The bounds start wide at 0 and 100. Before a reversal records a real bound, a
        // same-direction press widens the step only at or above 100 plus wiggle, or at or below 0
        // minus wiggle.
        lowerDirectionChange = 0;
        upperDirectionChange = 100;
        lastButtonPress = ButtonPressEnum.Unknown;
        CancelRequested = false;
        
        curRate = taskSettings.StartingFrequency;

        // Handlers are attached before flashing starts, so presses that come once flashing begins
        // are handled.
        Device.ButtonPressed += HandleButtonPress;
        Device.FlashRateReceived += HandleFlashRateReceived;
        testInProgress = true;
        
        Device.StartFlashing(taskSettings);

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

    /// <summary>
    /// Takes the device's latest frequency as the result and raises completion, then clears the
    /// flag so RunTest's loop exits and runs TaskCleanup.
    /// </summary>
    public void EndTest()
    {
        TaskViewModel.ResultFrequency = Device.LatestFrequency;
        RaiseTaskCompleted();
        testInProgress = false;
    }

    private void HandleButtonPress(object? sender, ButtonPressedEventArgs e)
    {
        // The adjustment is based on the rate reported with the press.
        curRate = e.FlickerRate;

        // The first press has no previous direction, so it just applies the stage-0 step of 10.
        if (lastButtonPress is not ButtonPressEnum.Unknown)
        {
            if (e.ButtonPressed == lastButtonPress)
            {
                var decreaseIncrement = false;
                var curWiggle = incrementsArray[curIncrementIndex].Wiggle;

                switch (e.ButtonPressed)
                {
                    case ButtonPressEnum.FusionOrIncrease:
                        // A press that keeps going past the previous reversal point by the wiggle
                        // returns to a larger step. For example, at index 2 (step 2.5, wiggle 5)
                        // with an upper bound of 30, an increase at 35 or more goes back to index
                        // 1 (step 5).
                        if (e.FlickerRate >= upperDirectionChange + curWiggle)
                        {
                            decreaseIncrement = true;
                        }
                        break;
                    case ButtonPressEnum.FlickerOrDecrease:
                        if (e.FlickerRate <= lowerDirectionChange - curWiggle)
                        {
                            decreaseIncrement = true;
                        }
                        break;
                }

                if (decreaseIncrement)
                {
                    if (curIncrementIndex > 0)
                    {
                        curIncrementIndex--;
                    }
                }
            }
            else
            {
                // A reversal narrows the step, capped at the last stage, and records where the
                // direction flipped. For example, at 30 with step 10, a decrease press after
                // increases moves to index 1 and sets the upper bound to 30, so the new frequency
                // is 25.
                if (curIncrementIndex < incrementsArray.Length - 1)
                {
                    curIncrementIndex++;
                }
                
                switch (e.ButtonPressed)
                {
                    case ButtonPressEnum.FusionOrIncrease:
                        lowerDirectionChange = e.FlickerRate;
                        break;
                    case ButtonPressEnum.FlickerOrDecrease:
                        upperDirectionChange = e.FlickerRate;
                        break;
                }
            }
        }

        // The new frequency is the pressed rate plus or minus the current step; any other button
        // value leaves it null and sends nothing to the device.
        var adjustment = incrementsArray[curIncrementIndex].Increment;
        
        double? newFrequency = null;

        switch (e.ButtonPressed)
        {
            case ButtonPressEnum.FusionOrIncrease:
                newFrequency = curRate + adjustment;
                break;
            case ButtonPressEnum.FlickerOrDecrease:
                newFrequency = curRate - adjustment;
                break;
        }

        if (newFrequency is not null)
        {
            Device.ChangeFlashFrequency(newFrequency.Value);
        }

        lastButtonPress = e.ButtonPressed;
    }

    private void HandleFlashRateReceived(object? sender, double e)
    {
        curRate = e;
    }

    /// <summary>
    /// Detaching both handlers keeps a later run from subscribing them a second time.
    /// </summary>
    private void TaskCleanup()
    {
        Device.StopFlashing(false);
        Device.ButtonPressed -= HandleButtonPress;
        Device.FlashRateReceived -= HandleFlashRateReceived;
    }
}
