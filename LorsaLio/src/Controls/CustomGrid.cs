/*
 * A grid whose RelativeMargin, given as screen fractions, becomes its absolute Margin whenever the
 * value changes.
 */
namespace LorsaLio.Controls
{
    public class CustomGrid : Grid
    {
        public static readonly BindableProperty RelativeMarginProperty = RelativeControlHelper.CreateRelativeMarginProperty<CustomGrid>();

        public RelativeThickness RelativeMargin
        {
            get => (RelativeThickness)GetValue(RelativeMarginProperty);
            set => SetValue(RelativeMarginProperty, value);
        }
    }
}
