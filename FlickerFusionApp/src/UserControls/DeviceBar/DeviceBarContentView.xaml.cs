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
    /// The binding context is created when the bar joins its page, not in the constructor, so
    /// IsMainPage set in XAML is already known; a main page calls SetBindingContext itself.
    /// </summary>
    protected override void OnParentSet()
    {
        base.OnParentSet();
        if (isInitialAppearance && !IsMainPage)
        {
            SetBindingContext();
        }
        isInitialAppearance = false;
    }

}
