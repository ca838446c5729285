/*
 * Converts StimulusEnum values to and from their database strings, which are the enum member
 * names, and to display labels for the UI.
 */
using System.Collections.Generic;
using System.Linq;

namespace FlickerFusionApp.Devices
{
    public class StimulusEnumHelper
    {
        #region Private Static Members

        private static readonly Dictionary<StimulusEnum, string> StimulusDictionary = new Dictionary<StimulusEnum, string>
        {
            { StimulusEnum.Left, nameof(StimulusEnum.Left) },
            { StimulusEnum.Right, nameof(StimulusEnum.Right) },
            { StimulusEnum.Coincident, nameof(StimulusEnum.Coincident) },
            { StimulusEnum.Alternate, nameof(StimulusEnum.Alternate) },
            { StimulusEnum.NotSelected, nameof(StimulusEnum.NotSelected) }
        };

        #endregion

        #region Public Methods

        /// <summary>
        /// Throws KeyNotFoundException for any value missing from the dictionary.
        /// </summary>
        public static string GetDatabaseStringForStimulus(StimulusEnum stimulus)
        {
            return StimulusDictionary[stimulus];
        }

        public static StimulusEnum GetStimulusForDatabaseString(string stimulusString)
        {
            // An unmatched or null string finds no pair, so the result is default(StimulusEnum),
            // the member whose underlying value is zero.
            return StimulusDictionary.FirstOrDefault(x => x.Value == stimulusString).Key;
        }

        public static string GetHumanReadableStringForStimulus(StimulusEnum stimulus)
        {
            switch (stimulus)
            {
                case StimulusEnum.Left:
                    return "Left";
                case StimulusEnum.Right:
                    return "Right";
                case StimulusEnum.Coincident:
                    return "Coincident";
                case StimulusEnum.Alternate:
                    return "Alternate";
                default:
                    // NotSelected and any unmapped value show as "Not Selected", with a space,
                    // unlike the stored string "NotSelected".
                    return "Not Selected";
            }
        }

        #endregion
    }
}
