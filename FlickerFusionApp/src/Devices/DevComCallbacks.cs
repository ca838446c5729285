/*
 * Implements the device library's ICallbackMethods so it can reach app services. Permission
 * requests go to NavigationPageHelper, exceptions go to ApplicationHelpersLocal, and user messages
 * become a toast or a main-page alert. The end beep goes to the shared sound player. Every member
 * forwards its work, and none keeps state.
 */
using Microsoft.Maui.ApplicationModel;
using System;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using LorsaLio;
using LorsaLio.AppStructure;
using ElroRia;

namespace FlickerFusionApp.Devices
{
    public class DevComCallbacks : ICallbackMethods
    {
        #region ICallbackMethods Members

        public async Task<bool> RequestPermission(Permissions.BasePermission permissionToRequest, string androidAlertHeader = "", string androidAlertMessage = "", string iOSAlertHeader = "", string iOSAlertMessage = "")
        {
            // Whatever permission is requested, the same location-access settings message is
            // passed as the final argument.
            return await NavigationPageHelper.Instance.RequestPermission(permissionToRequest, androidAlertHeader, androidAlertMessage, iOSAlertHeader, iOSAlertMessage, Constants.ERR_MSG_NO_LOCATION_ACCESS_ALERT_IN_SETTINGS);
        }

        public bool HandleException(Exception e, bool shouldCrashApp = true)
        {
            // The handler's result is passed back unchanged; callers elsewhere rethrow when it
            // returns false.
            return ApplicationHelpersLocal.HandleException(e, shouldCrashApp);
        }

        public void ShowUserMessage(UserMessage message)
        {
#pragma warning disable CS0618 // Type or member is obsolete
            Device.BeginInvokeOnMainThread(() =>
            {
                if (message.ShowAsToastIfAvailable)
                {
                    ApplicationHelpers.NotifyUser(message.Message, message.ShowLongToast);
                }
                else
                {
                    var currentPage = Microsoft.Maui.Controls.Application.Current.MainPage;
                    // The message text becomes the alert title with an empty body, and the alert
                    // task is not awaited.
                    currentPage.DisplayAlert(message.Message, string.Empty, "OK");
                }
            });
#pragma warning restore CS0618 // Type or member is obsolete
        }

        public void PlayEndBeepSound()
        {
            ApplicationHelpers.PlaySound(LorsaLio.SoundPlayer.SoundType.EndBeep);
        }

        public string AppName => "Flicker Fusion App";

        #endregion
    }
}
