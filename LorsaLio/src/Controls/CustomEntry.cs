namespace LorsaLio.Controls
{
    public class CustomEntry : Entry
    {
        /// <summary>
        /// Whether the platform draws the underline; the Android renderer hides it when false.
        /// </summary>
        public static readonly BindableProperty ShowLineProperty =
            BindableProperty.Create(nameof(ShowLine), typeof(bool), typeof(CustomEntry), true);

        public bool ShowLine
        {
            get => (bool)GetValue(ShowLineProperty);
            set => SetValue(ShowLineProperty, value);
        }
    }
}
