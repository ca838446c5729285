/*
 * Estimates a flicker fusion rate with a halving search: maxFlicker and minFusion bracket the
 * answer, starting at 1 and 100, and each button press moves the rate by half a gap, rounded to
 * 0.1 and capped at 10. Repeating the previous button narrows the bracket, while a different
 * button steps toward a bound. The result is the bracket midpoint, raised through TaskCompleted
 * alongside a null return.
 */
using FlickerFusionApp.Devices;

namespace FlickerFusionApp.Tasks.AdaptiveTask;

public class AdaptiveTestHelper: IAdaptiveHelper
{
    private const int MaxDwell = 5;
    private const double Precision = 0.5;
    
    public event EventHandler<double>? TaskCompleted;

    public AdaptiveTestHelper(double startingFrequency)
    {
        CriticalFlickerFusionRate = null;
        CurRate = startingFrequency;

        dwellAtValue = 1;
        maxFlicker = 1;
        minFusion = 100;

        // Seeds the repeat check: a start of 20 treats a first FusionOrIncrease press as a repeat,
        // while a start of 40 or more treats FlickerOrDecrease as one.
        lastButtonPress = startingFrequency < 40 ? ButtonPressEnum.FusionOrIncrease : ButtonPressEnum.FlickerOrDecrease;
    }

    private int dwellAtValue;
    private double maxFlicker;
    private double minFusion;
    private ButtonPressEnum lastButtonPress;

    public double? CriticalFlickerFusionRate { get; set; }

    public double CurRate { get; private set; }

    public double? NewRateForButtonPress(ButtonPressEnum buttonPressed, double flashRate)
    {
        CurRate = flashRate;

        double? newFlashRate = null;

        // Repeat branch, e.g. start 20 and FusionOrIncrease at 20: minFusion becomes 20, range 19,
        // change 9.5, next rate 10.5; resetting lastButtonPress to Unknown sends the next press to
        // the other branch.
        if (buttonPressed == lastButtonPress)
        {
            if (buttonPressed == ButtonPressEnum.FusionOrIncrease)
            {
                minFusion = CurRate;
            }
            else if (buttonPressed == ButtonPressEnum.FlickerOrDecrease)
            {
                maxFlicker = CurRate;
            }

            double range = minFusion - maxFlicker;
            if (range <= Precision)
            {
                CriticalFlickerFusionRate = (maxFlicker + minFusion) / 2;
            }
            else
            {
                double change = Math.Round(range / 2, 1);
                if (change > 10)
                {
                    change = 10;
                }

                if (buttonPressed == ButtonPressEnum.FusionOrIncrease)
                {
                    newFlashRate = CurRate - change;
                }
                else if (buttonPressed == ButtonPressEnum.FlickerOrDecrease)
                {
                    newFlashRate = CurRate + change;
                }

                dwellAtValue = 0;
                lastButtonPress = ButtonPressEnum.Unknown;
            }
        }
        else
        {
            // Once dwell reaches 5 the answer is the midpoint of the current bounds, 50.5 if
            // neither has moved.
            if (dwellAtValue >= MaxDwell)
            {
                CriticalFlickerFusionRate = (maxFlicker + minFusion) / 2;
            }
            else
            {
                // Example: start 50 and FusionOrIncrease at 50 gives change (100 - 50) / 2 = 25,
                // capped to 10, so the next rate is 60.
                lastButtonPress = buttonPressed;
                dwellAtValue++;

                double change = 0;
                if (buttonPressed == ButtonPressEnum.FusionOrIncrease)
                {
                    change = minFusion - CurRate;
                }
                else if (buttonPressed == ButtonPressEnum.FlickerOrDecrease)
                {
                    change = CurRate - maxFlicker;
                }

                change = Math.Round(change / 2, 1);
                if (change > 10)
                {
                    change = 10;
                }

                if (buttonPressed == ButtonPressEnum.FusionOrIncrease)
                {
                    newFlashRate = CurRate + change;
                }
                else if (buttonPressed == ButtonPressEnum.FlickerOrDecrease)
                {
                    newFlashRate = CurRate - change;
                }
            }
        }

        // A press that set neither a rate nor a result, such as one that is neither button,
        // returns null without raising the event.
        if (!newFlashRate.HasValue)
        {
            if (CriticalFlickerFusionRate.HasValue)
            {
                TaskCompleted?.Invoke(this, CriticalFlickerFusionRate.Value);
            }
        }

        return newFlashRate;
    }
}
