/*
 * Code-behind for a page that builds its XAML view and stops device discovery on the shared device
 * manager when the page leaves the screen.
 */
using FlickerFusionApp.Devices;
using LorsaLio;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Compatibility;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;

namespace FlickerFusionApp.Pages.DeviceListPage;

public partial class DeviceListPage : NoNavigationContentPage
{
    public DeviceListPage()
    {
        InitializeComponent();
    }
    protected override void OnDisappearing()
    {
        // Every exception is swallowed so leaving the page never throws, but if the base call
        // fails, the discovery cancel is skipped.
        try
        {
            base.OnDisappearing();
            DeviceManager.Instance.CommunicationManager.CancelDiscover();
        }
        catch { }
    }
}
