using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;

namespace LorsaLio.AppStructure
{
    /// <summary>
    /// Holds the app's single NavigationPage and decides what a back press does: pages that verify
    /// back presses listen to HardwareBackButtonPressed and navigate by themselves; otherwise the
    /// top page is popped.
    /// </summary>
    public class NavigationPageHelper
    {
        private static NavigationPageHelper instance;

        public static NavigationPageHelper Instance => instance ?? (instance = new NavigationPageHelper());

        /// <summary>
        /// Raised on a back press while a page listens; the listener then decides whether to pop.
        /// </summary>
        public event EventHandler HardwareBackButtonPressed;

        /// <summary>
        /// Null until GetNavigationPage has run.
        /// </summary>
        public NavigationPage MyNavigationPage { get; private set; }

        public NavigationPage GetNavigationPage(Page rootPage)
        {
            MyNavigationPage = new NavigationPage(rootPage);
            return MyNavigationPage;
        }

        /// <returns>true if the press was handled, false at the root, where the platform decides (Android leaves the app)</returns>
        public async Task<bool> HandleHardwareBackPress()
        {
            var handler = HardwareBackButtonPressed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
                return true;
            }

            if (MyNavigationPage != null && MyNavigationPage.Navigation.NavigationStack.Count > 1)
            {
                await MyNavigationPage.PopAsync(true);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The on-screen back arrow follows the same rules as the hardware back button.
        /// </summary>
        public Task<bool> HandleNavigationBackPress()
        {
            return HandleHardwareBackPress();
        }

        /// <summary>
        /// Checks the permission; when it is not granted, explains why it is needed, requests it, and
        /// on refusal tells the user to grant it in Settings.
        /// </summary>
        /// <returns>true if the permission is granted</returns>
        public async Task<bool> RequestPermission(Permissions.BasePermission permission, string androidAlertHeader = "", string androidAlertMessage = "", string iOSAlertHeader = "", string iOSAlertMessage = "", string settingsMessage = "")
        {
            if (await permission.CheckStatusAsync() == PermissionStatus.Granted)
            {
                return true;
            }

            var isIOS = DeviceInfo.Platform == DevicePlatform.iOS;
            var alertHeader = isIOS ? iOSAlertHeader : androidAlertHeader;
            var alertMessage = isIOS ? iOSAlertMessage : androidAlertMessage;

            if (!string.IsNullOrEmpty(alertMessage))
            {
                await MyNavigationPage.DisplayAlertAsync(alertHeader, alertMessage, "OK");
            }

            if (await permission.RequestAsync() == PermissionStatus.Granted)
            {
                return true;
            }

            if (!string.IsNullOrEmpty(settingsMessage))
            {
                await MyNavigationPage.DisplayAlertAsync(alertHeader, settingsMessage, "OK");
            }

            return false;
        }
    }
}
