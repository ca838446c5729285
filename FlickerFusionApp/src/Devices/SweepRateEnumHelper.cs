/*
 * Converts SweepRateEnum to and from the numeric rate stored in the database, in Hz per second,
 * and to display labels. The database value is null when no rate is selected.
 */
using System;

namespace FlickerFusionApp.Devices
{
    public class SweepRateEnumHelper
    {
        #region Public Methods

        public static double? GetDatabaseValueForSweepRate(SweepRateEnum sweepRate)
        {
            switch (sweepRate)
            {
                case SweepRateEnum.Half:
                    return 0.5;
                case SweepRateEnum.One:
                    return 1;
                case SweepRateEnum.Two:
                    return 2;
                case SweepRateEnum.Four:
                    return 4;
                default:
                    // NotSelected and any unmapped value are stored as null.
                    return null;
            }

        }

        /// <summary>
        /// Matching allows a tolerance of 0.01: 0.505 maps to Half, while 1.02 or 3.0 fall through
        /// to NotSelected.
        /// </summary>
        public static SweepRateEnum GetSweepRateEnumForDatabaseValue(double? sweepRateValue)
        {
            if (sweepRateValue == null)
            {
                return SweepRateEnum.NotSelected;
            }

            if (Math.Abs((double)sweepRateValue - 0.5) < 0.01)
            {
                return SweepRateEnum.Half;
            }
            
            if (Math.Abs((double)sweepRateValue - 1.0) < 0.01)
            {
                return SweepRateEnum.One;
            }
            
            if (Math.Abs((double)sweepRateValue - 2.0) < 0.01)
            {
                return SweepRateEnum.Two;
            }
            
            if (Math.Abs((double)sweepRateValue - 4.0) < 0.01)
            {
                return SweepRateEnum.Four;
            }

            return SweepRateEnum.NotSelected;
        }

        /// <summary>
        /// These labels give the rate in Hz per second and appear in pickers through
        /// SweepRatePickerItem.ToString.
        /// </summary>
        public static string GetHumanReadableStringForSweepRate(SweepRateEnum sweepRate)
        {
            switch (sweepRate)
            {
                case SweepRateEnum.Half:
                    return "0.5 Hz / Sec";
                case SweepRateEnum.One:
                    return "1 Hz / Sec";
                case SweepRateEnum.Two:
                    return "2 Hz / Sec";
                case SweepRateEnum.Four:
                    return "4 Hz / Sec";
                default:
                    return "Not Selected";
            }
        }

        #endregion
    }
}
