/*
 * A label whose font size, margin and width can be given relative to the screen; each value's
 * change callback in RelativeControlHelper writes the absolute FontSize, Margin or WidthRequest.
 */
namespace LorsaLio.Controls
{
    public class CustomLabel : Label
    {
        /// <summary>
        /// Scales with screen height: 14 stays 14 on a 700-high screen.
        /// </summary>
        public static readonly BindableProperty StandardizedFontSizeProperty = RelativeControlHelper.CreateStandardizedFontSizeProperty<CustomLabel>(FontSizeProperty);

        public static readonly BindableProperty RelativeMarginProperty = RelativeControlHelper.CreateRelativeMarginProperty<CustomLabel>();

        /// <summary>
        /// A value of 0.5 on a 400-wide screen requests a width of 200.
        /// </summary>
        public static readonly BindableProperty RelativeWidthProperty = RelativeControlHelper.CreateRelativeWidthProperty<CustomLabel>();

        public double StandardizedFontSize
        {
            get => (double)GetValue(StandardizedFontSizeProperty);
            set => SetValue(StandardizedFontSizeProperty, value);
        }

        public RelativeThickness RelativeMargin
        {
            get => (RelativeThickness)GetValue(RelativeMarginProperty);
            set => SetValue(RelativeMarginProperty, value);
        }

        public double RelativeWidth
        {
            get => (double)GetValue(RelativeWidthProperty);
            set => SetValue(RelativeWidthProperty, value);
        }
    }
}
