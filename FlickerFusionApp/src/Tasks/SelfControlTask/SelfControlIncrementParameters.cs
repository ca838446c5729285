/*
 * Immutable pair of a step size and a tolerance for one stage of self-controlled frequency
 * adjustment.
 */
namespace FlickerFusionApp.Tasks.SelfControlTask;

public class SelfControlIncrementParameters
{
    public SelfControlIncrementParameters(double increment, double wiggle)
    {
        Increment = increment;
        Wiggle = wiggle;
    }

    public double Increment { get; }
    public double Wiggle { get; }
}
