/*
 * A stack layout whose RelativeMargin, given as screen fractions, becomes its absolute Margin
 * through RelativeControlHelper when the value changes.
 */
namespace LorsaLio.Controls
{
    public class CustomStackLayout : StackLayout
    {
        public static readonly BindableProperty RelativeMarginProperty = RelativeControlHelper.CreateRelativeMarginProperty<CustomStackLayout>();

        public RelativeThickness RelativeMargin
        {
            get => (RelativeThickness)GetValue(RelativeMarginProperty);
            set => SetValue(RelativeMarginProperty, value);
        }
    }
}
