/*
 * Backs the top bar with a back command, a hamburger command and a button height that scales with
 * the screen. Both commands first call ApplicationHelpers.CheckForMultiplePresses and do nothing
 * when it returns true. The hamburger command builds its option list when it runs: the fixed
 * entries, a manual-control entry if the bound view enables it, and any options from
 * MenuOptionsViewModel. It then shows the list as an action sheet. The chosen label is matched
 * against the constants, and any label that matches none of them goes to MenuOptionsViewModel.
 */
using System.Windows.Input;
using FlickerFusionApp.Devices;
using FlickerFusionApp.Pages.ManualControlPage;
using LorsaLio;
using LorsaLio.AppStructure;
using LorsaLio.ContactSupport;
using LorsaLio.Controls;
using LorsaLio.FileOperations;
using Microsoft.Maui.ApplicationModel;
using Exception = System.Exception;

namespace FlickerFusionApp.UserControls.TopBar;

public class TopBarViewModel : BaseViewModel
{
    /// <summary>
    /// These labels are both the text shown and the switch keys in ShowHamburgerMenu. A
    /// page-specific option with the same text as one of them is taken by the fixed case and never
    /// reaches HandlePageSpecificOptions.
    /// </summary>
    private const string SelectDevice = "Select Device";
    private const string ManualControl = "Manual Control Panel";
    private const string ShowManual = "Show Manual";
    private const string ExportData = "Export Data";
    private const string ContactSupport = "Contact Support";
    private const string PrivacyPolicy = "Privacy Policy";
    
    private IScreenSize screenSizeHelper;
    private TopBarContentView BoundContentView { get; }
    
    public TopBarViewModel(TopBarContentView tbcv)
    {
        BoundContentView = tbcv;
        // This is fetched once here, and ButtonHeightRequest reads its Height on every get.
        screenSizeHelper = DependencyService.Get<IScreenSize>();
        BackCommand = new Command(exec =>
        {
            // HamburgerCommand passes the same "TopBar" key and 1000 value.
            if (ApplicationHelpers.CheckForMultiplePresses("TopBar", 1000))
            {
                return;
            }
            NavigationPageHelper.Instance.HandleNavigationBackPress();
        });
        
        HamburgerCommand = new Command(exec =>
        {
            if (ApplicationHelpers.CheckForMultiplePresses("TopBar", 1000))
            {
                return;
            }
            ShowHamburgerMenu();
        });
    }

    public ICommand BackCommand { get; }
    public ICommand HamburgerCommand { get; }
    public double ButtonHeightRequest
    {
        get
        {
            // Below 700 the height is fixed at 21, and from 700 up it is 3% of the height, so 700
            // gives 21 and 800 gives 24.
            return screenSizeHelper.Height < 700 ? 21 : .03 * screenSizeHelper.Height;
        }
    }

    /// <summary>
    /// Only other code can set this, and only this class reads it. While it is null, the menu shows
    /// just the built-in entries.
    /// </summary>
    public IHasMenuOptions? MenuOptionsViewModel { private get; set; }

    private List<string> HamburgerMenuOptions
    {
        get
        {
            // The list is rebuilt each time the menu opens, so later changes to
            // ShowManualControlItem or MenuOptionsViewModel are picked up.
            List<string> menuOptions = new()
            {
                SelectDevice,
            };
            if(BoundContentView.ShowManualControlItem)
                menuOptions.Add(ManualControl);
            menuOptions.Add(ShowManual);
            menuOptions.Add(ExportData);
            menuOptions.Add(ContactSupport);
            menuOptions.Add(PrivacyPolicy);
            //Many pages require a way to have options listed in the topbar's hamburger button.  The way this is handled is by allowing the BoundContentView to get a page-specific ViewModel command implementation, then the results are tacked onto the end of the list.
            var additionalOptionsInterface = MenuOptionsViewModel;
            if(additionalOptionsInterface != null)
                menuOptions.AddRange(additionalOptionsInterface.PageSpecificOptions);
            return menuOptions;
        }
    }

    async void ShowHamburgerMenu()
    {
        // The sheet has an empty title, "Cancel" as its cancel button and no destructive button.
        string result = await Application.Current!.MainPage!.DisplayActionSheet(String.Empty, "Cancel", null,
            HamburgerMenuOptions.ToArray());
        // A cancelled sheet returns "Cancel" or null, which is no option.
        if (result == null || result == "Cancel")
            return;
        switch (result)
        {
            case SelectDevice:
                DeviceManager.Instance.FlickerFusionManager.SelectAndConnect();
                break;
            case ManualControl:
                ManualControlViewModel mcvm = new ManualControlViewModel();
                await Application.Current!.MainPage!.Navigation.PushAsync(ViewFactory.CreatePage(mcvm));
                break;
            case ShowManual:
                var pdfShower = DependencyService.Get<IShowManual>();
                pdfShower.ShowManual();
                break;
            case ExportData:
                Database.Export.ExportHelper.EmailXml();
                break;
            case ContactSupport:
                var extraData = DeviceManager.Instance.CreateContactSupportApplicationMessage();
                var csvm = new ContactSupportViewModelUserRequest(extraData);
                await Application.Current!.MainPage!.Navigation.PushAsync(ViewFactory.CreatePage(csvm));
                break;
            case PrivacyPolicy:
                var uri = "https://vendor.example/pages/privacy-policy-flicker-fusion-app";
                // Catching here stops an exception from escaping this async void method. The
                // exception is passed on with false instead.
                try
                {
                    await Launcher.OpenAsync(uri);
                }
                catch (Exception ex)
                {
                    ApplicationHelpersLocal.HandleException(ex, false);
                }
                break;
            default:
                // The property is read once into a local, so the null check and the call use the
                // same value.
                var additionalOptionsInterface = MenuOptionsViewModel;
                if (additionalOptionsInterface != null)
                    additionalOptionsInterface.HandlePageSpecificOptions(result);
                break;
        }
    }

}
