namespace FlickerFusionApp.UserControls.DeviceBar;

public partial class DeviceBarContentView
{
    private bool isInitialAppearance = true;

    public DeviceBarContentView()
	{
		InitializeComponent();
	}

    public bool IsMainPage { get; set; }

    public void SetBindingContext()
    {
        BindingContext = new DeviceBarViewModel();
    }

    /// <summary>
    /// The binding context is created on the first measure, not in the constructor, so IsMainPage
    /// set in XAML is already known; a main page calls SetBindingContext itself.
    /// </summary>
    protected override Microsoft.Maui.SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
    {
        if (isInitialAppearance && !IsMainPage)
        {
            SetBindingContext();
        }
        isInitialAppearance = false;
        // Measure the size of the ContentView
        return base.OnMeasure(widthConstraint, heightConstraint);
    }

}
