using LorsaLio.Controls;

namespace FlickerFusionApp.UserControls.BasicSettingsSelector;

public partial class BasicSettingsSelectorControl: StackLayout
{
    public static readonly BindableProperty BasicSettingsViewModelProperty = BindableProperty.Create(
        nameof(BasicSettingsViewModel), typeof(BasicSettingsSelectorViewModel), typeof(BasicSettingsSelectorControl), null,
        BindingMode.OneWay, propertyChanged: BasicSettingsChanged);


    public BasicSettingsSelectorControl()
	{
		InitializeComponent();
	}

    public BasicSettingsSelectorViewModel BasicSettingsViewModel
    {
        get => (BasicSettingsSelectorViewModel)GetValue(BasicSettingsViewModelProperty);
        set => SetValue(BasicSettingsViewModelProperty, value);
    }

    /// <summary>
    /// A null value leaves the previous BindingContext in place rather than clearing it.
    /// </summary>
    static void BasicSettingsChanged(BindableObject obj, object? oldValue, object? newValue)
    {
        if (newValue is null)
            return;

        // The view model becomes the inner layout's BindingContext, so the XAML bindings resolve
        // against it while the control's own binding keeps its outer context.
        if (obj is BasicSettingsSelectorControl control)
            control.SettingsLayout.BindingContext = (BasicSettingsSelectorViewModel)newValue;
    }
}
