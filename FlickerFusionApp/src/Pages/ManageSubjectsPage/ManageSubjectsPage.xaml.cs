/*
 * Refreshes the subject list through the view model each time the page appears, after a
 * first-appearance-only setup that creates the database if needed, preselects the stored device
 * and binds the device bar.
 */
using FlickerFusionApp.Database;
using FlickerFusionApp.Devices;
using FlickerFusionApp.UserControls.DeviceBar;
using FlickerFusionApp.UserControls.TopBar;

namespace FlickerFusionApp.Pages.ManageSubjectsPage;

public partial class ManageSubjectsPage : NoNavigationContentPage
{
    /// <summary>
    /// Cleared once setup finishes, so later appearances only refresh subjects.
    /// </summary>
    bool initialAppearance = true;

    public ManageSubjectsPage()
    {
        InitializeComponent();
    }

    protected override async void OnAppearing()
    {
        try
        {
            base.OnAppearing();

            if(initialAppearance)
            {
                // Awaited so device and bar setup run after database creation completes.
                await AppDatabaseHelper.CreateDatabaseIfNeeded();
                // Preselects the stored device without connecting to it.
                DeviceManager.Instance.FlickerFusionManager.SetToStoredDevice();
                MyDeviceBar.SetBindingContext();

                initialAppearance = false;
            }

            (BindingContext as ManageSubjectsViewModel)?.PopulateSubjects();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
            // Rethrown after logging, so the failure is not swallowed here.
            throw;
        }
    }
}
