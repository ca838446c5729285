namespace LorsaLio.Controls
{
    public class CustomEditor : Editor
    {
        /// <summary>
        /// Whether the platform draws the underline; the Android renderer hides it when false.
        /// </summary>
        public static readonly BindableProperty ShowLineProperty =
            BindableProperty.Create(nameof(ShowLine), typeof(bool), typeof(CustomEditor), true);

        public bool ShowLine
        {
            get => (bool)GetValue(ShowLineProperty);
            set => SetValue(ShowLineProperty, value);
        }
    }
}
