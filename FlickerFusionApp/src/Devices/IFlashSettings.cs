/*
 * Read-only flash settings: stimulus, luminance and starting frequency.
 */
namespace FlickerFusionApp.Devices
{
public interface IFlashSettings
{
    StimulusEnum Stimulus { get; }
    int Luminance { get; }
    double StartingFrequency { get; }
}
}
