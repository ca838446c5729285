/*
 * Estimates the flicker fusion rate with a modified binary search: the three most recent flicker
 * rates and fusion rates are kept, and the next rate is normally the midpoint of the newest of
 * each. Two identical responses in a row jump the rate to the newest opposite bound as a check,
 * and a response there that contradicts that bound drops it from its list. The search ends once
 * enough reversals have occurred and the next rate would be within 2 Hz of the last one.
 */
using FlickerFusionApp.Devices;

namespace FlickerFusionApp.Tasks.AdaptiveTask;

public class ModifiedBinaryHelper: IAdaptiveHelper
{
    private const double MaxFlickerLimit = 1;
    private const double MinFusionLimit = 100;
    private const double MaxAllowedRange = 2;

    private int requiredReversals;
    private double previousFlashRate;
    private int reversalCount;
    private ButtonPressEnum lastResponse;
    private int consecutiveResponseCounter;
    private bool boundaryCheckInProgress;

    // 0 is the most recent response
    private double[] maxFlickerArray = [10, 5, 1];
    /// <summary>
    /// The last seed entries are the 1 and 100 limits, which RegressArray also uses to refill the
    /// end of a list when its newest entry is dropped.
    /// </summary>
    private double[] minFusionArray = [60, 80, 100];

    public ModifiedBinaryHelper(double startingFrequency)
    {
        previousFlashRate = startingFrequency;
        requiredReversals = 4;
    }

    public double? NewRateForButtonPress(ButtonPressEnum buttonPressed, double unRoundedflashRate)
    {
        double flashRate = RoundFlashRate(unRoundedflashRate);
        
        if (buttonPressed == ButtonPressEnum.FusionOrIncrease)
        {
            AddToArray(minFusionArray, flashRate);
        }
        else if (buttonPressed == ButtonPressEnum.FlickerOrDecrease)
        {
            AddToArray(maxFlickerArray, flashRate);
        }

        // lastResponse starts at the enum's default value; every change of response counts as a
        // reversal and restarts the run count at 1.
        if (buttonPressed == lastResponse)
        {
            consecutiveResponseCounter++;
        }
        else
        {
            consecutiveResponseCounter = 1;
            reversalCount++;
        }

        lastResponse = buttonPressed;

        if (boundaryCheckInProgress)
        {
            boundaryCheckInProgress = false;
            // The rate just pushed went into the other list, so comparing it with the opposite
            // list's newest entry detects a response that contradicts a bound.
            if (buttonPressed == ButtonPressEnum.FusionOrIncrease)
            {
                if (Math.Abs(flashRate - maxFlickerArray[0]) < 0.0001)
                {
                    RegressArray(maxFlickerArray, MaxFlickerLimit);
                }
            }
            else if (buttonPressed == ButtonPressEnum.FlickerOrDecrease)
            {
                if (Math.Abs(flashRate - minFusionArray[0]) < 0.0001)
                {
                    RegressArray(minFusionArray, MinFusionLimit);
                }
            }
        }

        double? newFlashRate = null;
        if (consecutiveResponseCounter < 2)
        {
            // Example: start 20 with seeded lists, FlickerOrDecrease at 20 makes the flicker list
            // 20, 10, 5, so the next rate is (20 + 60) / 2 = 40.
            newFlashRate = RoundFlashRate((maxFlickerArray[0] + minFusionArray[0]) / 2d);
        }
        else
        {
            boundaryCheckInProgress = true;
            consecutiveResponseCounter = 0;

            if (buttonPressed == ButtonPressEnum.FusionOrIncrease)
            {
                newFlashRate = maxFlickerArray[0];
            }
            else if (buttonPressed == ButtonPressEnum.FlickerOrDecrease)
            {
                newFlashRate = minFusionArray[0];
            }
        }

        if (!newFlashRate.HasValue)
        {
            return newFlashRate;
        }

        // Example: with newest bounds 30 and 33 and a previous rate of 32, the proposed 31.5 is
        // within 2 Hz, so the result is 31.5; otherwise two more reversals are required.
        if (reversalCount >= requiredReversals)
        {
            if (Math.Abs(newFlashRate.Value - previousFlashRate) <= MaxAllowedRange)
            {
                double criticalFlicker =
                    (maxFlickerArray[0] + minFusionArray[0]) / 2;
                TaskCompleted?.Invoke(this, criticalFlicker);
                return null;
            }

            requiredReversals += 2;
        }

        previousFlashRate = newFlashRate.Value;

        return newFlashRate;
    }

    private void AddToArray(double[] array, double freq)
    {
        array[2] = array[1];
        array[1] = array[0];
        array[0] = freq;
    }

    private void RegressArray(double[] array, double freq)
    {
        array[0] = array[1];
        array[1] = array[2];
        array[2] = freq;
    }

    private double RoundFlashRate(double unroundedRate)
    {
        return Math.Round(unroundedRate, 1);
    }

    public event EventHandler<double> TaskCompleted;
}
