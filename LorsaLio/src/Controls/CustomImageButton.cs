/*
 * An image that acts as a button: one tap recognizer, added in the constructor and kept for the
 * control's life, runs whatever command TapCommand holds, and RelativeHeight sets HeightRequest
 * from the screen height.
 */
using System.Windows.Input;

namespace LorsaLio.Controls
{
    /// <summary>
    /// An image that runs TapCommand when it is tapped.
    /// </summary>
    public class CustomImageButton : Image
    {
        /// <summary>
        /// The change callback hands each new command straight to the recognizer, so setting
        /// TapCommand to null leaves taps without a command.
        /// </summary>
        public static readonly BindableProperty TapCommandProperty =
            BindableProperty.Create(nameof(TapCommand), typeof(ICommand), typeof(CustomImageButton), null,
                propertyChanged: (bindable, oldValue, newValue) => ((CustomImageButton)bindable).tapGestureRecognizer.Command = (ICommand)newValue);

        /// <summary>
        /// The height as a fraction of the screen height.
        /// </summary>
        public static readonly BindableProperty RelativeHeightProperty = RelativeControlHelper.CreateRelativeHeightProperty<CustomImageButton>();

        /// <summary>
        /// Created with the instance, so it exists before any TapCommand change reaches it.
        /// </summary>
        private readonly TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();

        public CustomImageButton()
        {
            GestureRecognizers.Add(tapGestureRecognizer);
        }

        public ICommand TapCommand
        {
            get => (ICommand)GetValue(TapCommandProperty);
            set => SetValue(TapCommandProperty, value);
        }

        public double RelativeHeight
        {
            get => (double)GetValue(RelativeHeightProperty);
            set => SetValue(RelativeHeightProperty, value);
        }
    }
}
