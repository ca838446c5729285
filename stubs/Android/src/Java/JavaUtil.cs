// Stands in for the Android platform: Java.Util (Locale, UUID).
using System;
using System.Globalization;

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        private readonly CultureInfo culture;

        private Locale(CultureInfo culture)
        {
            this.culture = culture;
        }

        /// <summary>The phone's language; an invariant culture counts as US English.</summary>
        public static Locale Default => new Locale(
            string.IsNullOrEmpty(CultureInfo.CurrentCulture.Name) ? new CultureInfo("en-US") : CultureInfo.CurrentCulture);

        public override string ToString()
        {
            return culture.Name.Replace('-', '_');
        }
    }

    public sealed class UUID : Java.Lang.Object
    {
        private readonly Guid value;

        private UUID(Guid value)
        {
            this.value = value;
        }

        public static UUID FromString(string name)
        {
            // Only the padded 8-4-4-4-12 form parses in this stub, while Java's UUID.fromString
            // also accepts shorter hex groups.
            if (!Guid.TryParseExact(name, "D", out Guid parsed))
            {
                throw new Java.Lang.IllegalArgumentException("Invalid UUID string: " + name);
            }

            return new UUID(parsed);
        }

        public override bool Equals(object obj)
        {
            return obj is UUID other && other.value == value;
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }

        public override string ToString()
        {
            return value.ToString("D");
        }
    }
}
