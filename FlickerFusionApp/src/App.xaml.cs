namespace FlickerFusionApp;

public partial class App : Application
{
    public App()
    {
        InitializeComponent();
    }

    protected override Window CreateWindow(IActivationState activationState)
    {
        // The navigation page is the window's page, so Application.Current.MainPage reads it.
        return new Window(AppMainPageHelper.Instance.GetNavigationPage());
    }
}
