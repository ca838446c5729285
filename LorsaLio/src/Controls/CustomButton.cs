/*
 * A button whose font size and margin can be given relative to the screen, which
 * RelativeControlHelper turns into the absolute FontSize and Margin when each value is set.
 */
namespace LorsaLio.Controls
{
    public class CustomButton : Button
    {
        /// <summary>
        /// Setting it to 0, the default, fires no change, so FontSize keeps its own value.
        /// </summary>
        public static readonly BindableProperty StandardizedFontSizeProperty = RelativeControlHelper.CreateStandardizedFontSizeProperty<CustomButton>(FontSizeProperty);

        public static readonly BindableProperty RelativeMarginProperty = RelativeControlHelper.CreateRelativeMarginProperty<CustomButton>();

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
    }
}
