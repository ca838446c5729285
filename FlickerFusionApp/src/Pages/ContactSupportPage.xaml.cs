/*
 * Sets up the contact support page after its XAML loads: it hides the navigation bar, paints the
 * background white and, on iOS only, pads the top.
 */
using LorsaLio;
using LorsaLio.AppStructure;
using LorsaLio.Controls;
using LorsaLio.ContactSupport;
using FlickerFusionApp.UserControls.TopBar;

namespace FlickerFusionApp.Pages;

public partial class ContactSupportPage : ContactSupportPageBase
{
    public ContactSupportPage()
    {
        InitializeComponent();
        Microsoft.Maui.Controls.NavigationPage.SetHasNavigationBar(this, false);
        BackgroundColor = Microsoft.Maui.Graphics.Colors.White;

        if (Microsoft.Maui.Controls.Device.RuntimePlatform == Microsoft.Maui.Controls.Device.iOS)
        {
            // Only the top edge gets 30 units of padding; the left, right and bottom edges stay at
            // zero.
            Padding = new Microsoft.Maui.Thickness(0, 30, 0, 0);
        }
    }
}
