/*
 * Groups the stimulus, luminance and starting frequency given at construction into a read-only
 * IFlashSettings value.
 */
using FlickerFusionApp.Devices;

namespace FlickerFusionApp.Pages.ManualControlPage
{
	public class ManualControlFlashSettings : IFlashSettings
	{
		public ManualControlFlashSettings(StimulusEnum stimulus, int luminance, double startingFrequency)
		{
			Stimulus = stimulus;
			Luminance = luminance;
			StartingFrequency = startingFrequency;
		}

		public StimulusEnum Stimulus { get; }

		public int Luminance { get; }

		public double StartingFrequency { get; }
	}
}
