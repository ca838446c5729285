namespace LorsaLio
{
    /// <summary>
    /// A message for <see cref="ICallbackMethods.ShowUserMessage"/>: a toast where the platform has
    /// one and the message asks for it, otherwise an alert.
    /// </summary>
    public class UserMessage
    {
        public UserMessage(string message, bool showAsToastIfAvailable = true, bool showLongToast = false)
        {
            Message = message;
            ShowAsToastIfAvailable = showAsToastIfAvailable;
            ShowLongToast = showLongToast;
        }

        public string Message { get; }

        public bool ShowAsToastIfAvailable { get; }

        public bool ShowLongToast { get; }
    }
}
