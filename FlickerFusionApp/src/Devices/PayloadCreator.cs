/*
 * Builds the byte payloads for device commands. A flash-settings payload is five bytes: a stimulus
 * code, the luminance byte, two frequency bytes in tenths of a hertz with the high byte first, and
 * a sweep-rate code. A frequency-change payload is just those two frequency bytes.
 */
using FlickerFusionApp.Tasks.SimpleTask;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace FlickerFusionApp.Devices
{
    public static class PayloadCreator
    {
        public static byte[] PayloadForSimpleTestSettings(SimpleTaskSettings simpleTaskSettings)
        {
            // The task's own sweep rate is used here; plain flashing defaults to NotSelected,
            // which encodes as 0.
            return PayloadForFlashSettings(simpleTaskSettings, simpleTaskSettings.SweepRate);
        }

        public static byte[] PayloadForFlashSettings(IFlashSettings flashSettings, SweepRateEnum sweepRateEnum = SweepRateEnum.NotSelected)
        {
            var payload = new List<byte>();

            payload.Add(ByteForStimulus(flashSettings.Stimulus));
            payload.Add((byte)flashSettings.Luminance);

            payload.AddRange(BytesForFrequency(flashSettings.StartingFrequency));

            payload.Add(ByteForSweepRate(sweepRateEnum));

            return payload.ToArray();
        }

        public static byte[] PayloadForFrequency(double frequency)
        {
            return BytesForFrequency(frequency).ToArray();
        }

        /// <summary>
        /// Left through Alternate map to codes 1 to 4; NotSelected and any other value encode as 0.
        /// </summary>
        private static byte ByteForStimulus(StimulusEnum stimulus)
        {
            switch (stimulus)
            {
                case StimulusEnum.Left:
                    return 1;
                case StimulusEnum.Right:
                    return 2;
                case StimulusEnum.Coincident:
                    return 3;
                case StimulusEnum.Alternate:
                    return 4;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Half, One, Two and Four map to codes 1 to 4; any other value encodes as 0.
        /// </summary>
        private static byte ByteForSweepRate(SweepRateEnum sweepRate)
        {
            switch (sweepRate)
            {
                case SweepRateEnum.Half:
                    return 1;
                case SweepRateEnum.One:
                    return 2;
                case SweepRateEnum.Two:
                    return 3;
                case SweepRateEnum.Four:
                    return 4;
                default:
                    return 0;
            }

        }

        private static IEnumerable<byte> BytesForFrequency(double frequency)
        {
            // So that a frequency of 31.2 will equal 312.
            frequency = 10.0 * Math.Round(frequency, 1);

            // BitConverter yields little-endian bytes on common platforms, so for 312 (0x0138) the
            // bytes are 0x38, 0x01, and reversing gives 0x01, 0x38. Only the low two bytes are
            // kept, so values must stay below 6553.6 Hz.
            return ReversePayload(BitConverter.GetBytes((int)frequency));
        }

        private static IEnumerable<byte> ReversePayload(byte[] payloadReversed)
        {
            // Takes bytes 1 and 0 of the little-endian int, putting the high byte first.
            return new List<byte> { payloadReversed[1], payloadReversed[0] };
        }
    }
}
