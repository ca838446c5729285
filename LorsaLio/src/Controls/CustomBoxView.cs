namespace LorsaLio.Controls
{
    public class CustomBoxView : BoxView
    {
        /// <summary>
        /// The height as a fraction of the screen height.
        /// </summary>
        public static readonly BindableProperty RelativeHeightProperty = RelativeControlHelper.CreateRelativeHeightProperty<CustomBoxView>();

        public double RelativeHeight
        {
            get => (double)GetValue(RelativeHeightProperty);
            set => SetValue(RelativeHeightProperty, value);
        }
    }
}
