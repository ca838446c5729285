namespace LorsaLio
{
    /// <summary>
    /// What the device framework needs from the app: runtime permissions before a scan, messages to
    /// the user, exception reporting, the end beep and the app's name for texts.
    /// </summary>
    public interface ICallbackMethods
    {
        /// <returns>true if the permission is granted</returns>
        Task<bool> RequestPermission(Permissions.BasePermission permissionToRequest, string androidAlertHeader = "", string androidAlertMessage = "", string iOSAlertHeader = "", string iOSAlertMessage = "");

        /// <returns>true if the exception was handled</returns>
        bool HandleException(Exception e, bool shouldCrashApp = true);

        /// <summary>
        /// May be called from any thread.
        /// </summary>
        void ShowUserMessage(UserMessage message);

        void PlayEndBeepSound();

        string AppName { get; }
    }
}
