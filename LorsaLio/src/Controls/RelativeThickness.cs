using System.ComponentModel;
using System.Globalization;

namespace LorsaLio.Controls
{
    /// <summary>
    /// A margin given as fractions of the screen: left and right of its width, top and bottom of
    /// its height. In XAML it is written like a Thickness: "0.03", "0.02,0.01" or "0.03,0,0.03,0".
    /// </summary>
    [TypeConverter(typeof(RelativeThicknessTypeConverter))]
    public struct RelativeThickness
    {
        public RelativeThickness(double uniformSize) : this(uniformSize, uniformSize)
        {
        }

        public RelativeThickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize)
        {
        }

        public RelativeThickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; }

        public double Top { get; }

        public double Right { get; }

        public double Bottom { get; }
    }

    /// <summary>
    /// Reads the XAML string forms of RelativeThickness (one, two or four comma-separated numbers).
    /// </summary>
    public class RelativeThicknessTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is not string text)
            {
                return base.ConvertFrom(context, culture, value);
            }

            var parts = text.Split(',').Select(part => double.Parse(part.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture)).ToArray();
            switch (parts.Length)
            {
                case 1:
                    return new RelativeThickness(parts[0]);
                case 2:
                    return new RelativeThickness(parts[0], parts[1]);
                case 4:
                    return new RelativeThickness(parts[0], parts[1], parts[2], parts[3]);
                default:
                    throw new FormatException($"Cannot convert \"{text}\" into {nameof(RelativeThickness)}");
            }
        }
    }
}
