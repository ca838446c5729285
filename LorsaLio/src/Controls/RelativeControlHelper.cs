/*
 * Each bindable property built here has a change callback that reads the screen size through
 * DependencyService and writes the control's own FontSize, Margin, WidthRequest or HeightRequest.
 * The absolute size is therefore fixed when the value is set and is not recomputed if the screen
 * size later changes.
 */
namespace LorsaLio.Controls
{
    /// <summary>
    /// Turns sizes given relative to the screen into absolute sizes, using the platform's
    /// IScreenSize. A "standardized" font size is the absolute size on a screen
    /// StandardScreenHeight units high and scales with the screen height.
    /// </summary>
    public static class RelativeControlHelper
    {
        /// <summary>
        /// Also the height used without an IScreenSize, so font sizes then stay as given.
        /// </summary>
        private const double StandardScreenHeight = 700;

        /// <summary>
        /// Used when the platform has registered no IScreenSize.
        /// </summary>
        private const double StandardScreenWidth = 400;

        private const string FractionFontSizePrefix = "Fraction";

        /// <summary>
        /// Looked up on every read, so each size uses the screen known at that moment.
        /// </summary>
        private static double ScreenWidth => DependencyService.Get<IScreenSize>()?.Width ?? StandardScreenWidth;

        private static double ScreenHeight => DependencyService.Get<IScreenSize>()?.Height ?? StandardScreenHeight;

        public static double GetAbsoluteFontSize(double standardizedFontSize)
        {
            // Example: size 20 on a screen 875 high gives 20 * 875 / 700 = 25.
            return standardizedFontSize * ScreenHeight / StandardScreenHeight;
        }

        /// <summary>
        /// Named font sizes: "Fraction30" is the standardized font size 30.
        /// </summary>
        public static double GetValueForCustomFontSize(string name)
        {
            // The prefix check and the number parse are culture-independent; "Fraction12.5" works,
            // while "fraction30", "Fraction" alone or a null name reaches the exception.
            if (name != null && name.StartsWith(FractionFontSizePrefix, StringComparison.Ordinal)
                && double.TryParse(name.Substring(FractionFontSizePrefix.Length), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var standardizedFontSize))
            {
                return GetAbsoluteFontSize(standardizedFontSize);
            }

            throw new ArgumentException($"Unknown custom font size \"{name}\"", nameof(name));
        }

        #region Bindable properties shared by the custom controls

        internal static BindableProperty CreateStandardizedFontSizeProperty<TControl>(BindableProperty fontSizeProperty) where TControl : View
        {
            // Writes the scaled size into the font-size property passed in, so FontSize follows
            // each change; setting the current value again fires no callback.
            return BindableProperty.Create("StandardizedFontSize", typeof(double), typeof(TControl), 0d,
                propertyChanged: (bindable, oldValue, newValue) => bindable.SetValue(fontSizeProperty, GetAbsoluteFontSize((double)newValue)));
        }

        internal static BindableProperty CreateRelativeMarginProperty<TControl>() where TControl : View
        {
            return BindableProperty.Create("RelativeMargin", typeof(RelativeThickness), typeof(TControl), default(RelativeThickness),
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    // Left and right scale by width, top and bottom by height: 0.05 on a 400 by
                    // 700 screen gives 20 sideways and 35 vertically.
                    var margin = (RelativeThickness)newValue;
                    ((View)bindable).Margin = new Thickness(margin.Left * ScreenWidth, margin.Top * ScreenHeight, margin.Right * ScreenWidth, margin.Bottom * ScreenHeight);
                });
        }

        internal static BindableProperty CreateRelativeWidthProperty<TControl>() where TControl : VisualElement
        {
            return BindableProperty.Create("RelativeWidth", typeof(double), typeof(TControl), 0d,
                propertyChanged: (bindable, oldValue, newValue) => ((VisualElement)bindable).WidthRequest = (double)newValue * ScreenWidth);
        }

        internal static BindableProperty CreateRelativeHeightProperty<TControl>() where TControl : VisualElement
        {
            return BindableProperty.Create("RelativeHeight", typeof(double), typeof(TControl), 0d,
                propertyChanged: (bindable, oldValue, newValue) => ((VisualElement)bindable).HeightRequest = (double)newValue * ScreenHeight);
        }

        #endregion
    }
}
