/*
 * Code-behind for a top bar with bindable flags that show or hide a hamburger button, a back arrow
 * and a manual-control item. Each setter raises a property change so the bound XAML updates. The
 * back arrow depends on the platform: on iOS it is shown unless hidden, and on Android the
 * constructor and the hide setter turn it off. The view model gets a reference to this view, and
 * callers pass it menu options later.
 */
using LorsaLio.Controls;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using Font = Microsoft.Maui.Font;

namespace FlickerFusionApp.UserControls.TopBar
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TopBarContentView : ContentView
    {

        private bool showHamburger = true;
        public bool ShowHamburger {
            get { return showHamburger; }
            set
            {
                showHamburger = value;
                OnPropertyChanged();
            }
        }

        private bool showManualControlItem = true;
        
        private bool hideBackArrowDisplay = false;
        public bool HideBackArrowDisplay
        {
            get { return hideBackArrowDisplay; }
            set { 
                hideBackArrowDisplay = value; 
                // On platforms other than iOS and Android, ShowBackArrow keeps its current value
                // and only the change notification fires.
                switch(Device.RuntimePlatform)
                {
                    case Device.iOS: ShowBackArrow = !HideBackArrowDisplay; break;
                    case Device.Android: ShowBackArrow = false; break;
                }
                OnPropertyChanged(nameof(ShowBackArrow)); 
            }
        }
        private bool showBackArrow;
        public bool ShowBackArrow
        {
            get { return showBackArrow; }
            set { showBackArrow = value; OnPropertyChanged(); }
        }
        public bool ShowManualControlItem
        {
            get { return showManualControlItem; }
            set { showManualControlItem = value; OnPropertyChanged(); }
        }
        public TopBarContentView()
        {
            BindingContext = new TopBarViewModel(this);
            InitializeComponent();
            // Sets the platform default. On any other platform ShowBackArrow stays false.
            if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
                ShowBackArrow = true;
            if (DeviceInfo.Current.Platform == DevicePlatform.Android)
                ShowBackArrow = false;
        }

        public void PassOnMenuOptionsViewModel(IHasMenuOptions menuOptionsViewModel) 
        {
            // Does nothing if the binding context has been replaced with something other than a
            // TopBarViewModel.
            if (BindingContext is TopBarViewModel viewModel)
                viewModel.MenuOptionsViewModel = menuOptionsViewModel;
        }
    }
}
