/*
 * Two page base classes share one setup: each hides the navigation bar, sets a white background
 * and adds 30 units of top padding on iOS. One derives from the plain content page and the other
 * from VerifyBackPressContentPage, and the two test the platform through different APIs.
 */
using LorsaLio;
using LorsaLio.AppStructure;
using LorsaLio.Controls;
using LorsaLio.ContactSupport;
using FlickerFusionApp.UserControls.TopBar;

namespace FlickerFusionApp.Pages
{
    public class NoNavigationContentPage : Microsoft.Maui.Controls.ContentPage
    {
        public NoNavigationContentPage()
        {
            Microsoft.Maui.Controls.NavigationPage.SetHasNavigationBar(this, false);
            BackgroundColor = Microsoft.Maui.Graphics.Colors.White;

            if (Microsoft.Maui.Controls.Device.RuntimePlatform == Microsoft.Maui.Controls.Device.iOS)
            {
                Padding = new Microsoft.Maui.Thickness(0, 30, 0, 0);
            }
        }
    }

    public class NoNavigationContentPageHandleBackPress : VerifyBackPressContentPage
    {
        public NoNavigationContentPageHandleBackPress()
        {
            Microsoft.Maui.Controls.NavigationPage.SetHasNavigationBar(this, false);
            BackgroundColor = Microsoft.Maui.Graphics.Colors.White;

            // Tests the platform through DeviceInfo rather than Device.RuntimePlatform, but the
            // resulting top inset is the same 30 units.
            if (Microsoft.Maui.Devices.DeviceInfo.Platform == Microsoft.Maui.Devices.DevicePlatform.iOS)
            {
                Padding = new Microsoft.Maui.Thickness(0, 30, 0, 0);
            }
        }
    }
}
