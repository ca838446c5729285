/*
 * Holds a four-part device version (micro id, year, month, day), built from ints, bytes or a
 * dotted string. ToString writes the same dotted form the string constructor reads back, and
 * equality and hashing compare all four parts.
 */
using System;

namespace ElroRia
{
    public class VersionInformation
    {
        public VersionInformation(int microId, int year, int month, int day)
        {
            this.MicroId = microId;
            this.Year = year;
            this.Month = month;
            this.Day = day;
        }

        public VersionInformation(byte microId, byte year, byte month, byte day)
        {
            MicroId = microId;
            Year = year;
            Month = month;
            Day = day;
        }

        /// <summary>
        /// Parts fill MicroId, Year, Month, Day in order. Missing parts stay 0, parts past the
        /// fourth are ignored, and a part that fails to convert becomes 0, so "3.x.7" gives
        /// 3.0.7.0.
        /// </summary>
        public VersionInformation(string versionString)
        {
            string[] parts = versionString.Split('.');
            for (int i = 0; i < parts.Length; i++)
            {
                int val;
                try
                {
                    val = Convert.ToInt32(parts[i]);
                }
                catch
                {
                    val = 0;
                }
                switch (i)
                {
                    case 0:
                        MicroId = val;
                        break;
                    case 1:
                        Year = val;
                        break;
                    case 2:
                        Month = val;
                        break;
                    case 3:
                        Day = val;
                        break;
                }
            }
        }

        public int MicroId { get; private set; }

        public int Year { get; private set; }

        public int Month { get; private set; }

        public int Day { get; private set; }

        public override int GetHashCode()
        {
            // Unchecked lets the multiply-and-xor wrap on overflow instead of throwing.
            unchecked
            {
                var hashCode = MicroId;
                hashCode = (hashCode * 397) ^ Year;
                hashCode = (hashCode * 397) ^ Month;
                hashCode = (hashCode * 397) ^ Day;
                return hashCode;
            }
        }
        public override string ToString()
        {
            return $"{MicroId}.{Year}.{Month}.{Day}";
        }
        public Tuple<int, int, int, int> ToTuple()
        {
            return new Tuple<int, int, int, int>(MicroId, Year, Month, Day);
        }
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact runtime type must match, so a derived instance never equals a base
            // instance with the same parts.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((VersionInformation)obj);
        }

        protected bool Equals(VersionInformation other)
        {
            return MicroId == other.MicroId && Year == other.Year && Month == other.Month && Day == other.Day;
        }
    }
}
