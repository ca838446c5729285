/*
 * Picker entry for a sweep rate. The picker shows its human-readable label, and equality compares
 * placeholder status first and then the rate, with the hash code kept consistent with that
 * equality.
 */
using LorsaLio.Controls;

namespace FlickerFusionApp.Devices
{
    public class SweepRatePickerItem : PickerItemBase
    {
        #region Public Properties

        public SweepRateEnum SweepRate { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// isListPlaceholder marks the list's prompt entry; the sweepRate passed with it is ignored
        /// by equality.
        /// </summary>
        public SweepRatePickerItem(bool isListPlaceholder, SweepRateEnum sweepRate) : base(isListPlaceholder)
        {
            SweepRate = sweepRate;
        }

        #endregion

        #region Overridden Methods

        public override string ToString()
        {
            return SweepRateEnumHelper.GetHumanReadableStringForSweepRate(SweepRate);
        }

        /// <summary>
        /// Any two placeholders are equal regardless of sweep rate, and a placeholder never equals
        /// an item that is not one.
        /// </summary>
        public override bool Equals(object obj)
        {
            var incomingItem = obj as SweepRatePickerItem;

            if (incomingItem != null)
            {
                if (IsListPlaceholder || incomingItem.IsListPlaceholder)
                {
                    return IsListPlaceholder == incomingItem.IsListPlaceholder;
                }

                return this.SweepRate == incomingItem.SweepRate;
            }

            // An object that is null or of another type never counts as equal.
            return false;
        }

        public override int GetHashCode()
        {
            // All placeholders share the hash -1 because they compare equal; other items use the
            // enum's underlying value.
            return IsListPlaceholder ? -1 : (int)SweepRate;
        }

        #endregion
    }
}
