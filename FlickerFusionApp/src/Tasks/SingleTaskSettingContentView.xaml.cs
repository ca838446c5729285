using LorsaLio.Controls;

namespace FlickerFusionApp.Tasks;

/// <summary>
/// Content view which is used to display a single task setting to the user. The header text gives
/// the name of the setting and the value text gives the display value of the selected value for
/// that setting.
/// </summary>
public partial class SingleTaskSettingContentView : ContentView
{
    /// <summary>
    /// Two-way by default, so a picker or editor bound to ValueText can both push and receive the
    /// value; each change is copied to the value label.
    /// </summary>
    public static readonly BindableProperty ValueTextProperty = BindableProperty.Create(
        nameof(ValueText),
        typeof(string),
        typeof(SingleTaskSettingContentView),
        defaultValue: "NA",
        defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: (bindable, oldValue, newValue) => ((SingleTaskSettingContentView)bindable).ValueLabel.Text = (string)newValue
    );

    private string headerText;
    private TextAlignment alignment;

    public SingleTaskSettingContentView()
    {
        InitializeComponent();
    }

    public TextAlignment Alignment
    {
        get => alignment;
        set
        {
            alignment = value;
            // Any alignment other than Start or End (e.g. Center) keeps Start layout options while
            // the text itself is still aligned by value.
            var layoutOptions = LayoutOptions.Start;
            switch (value)
            {
                case TextAlignment.Start:
                    layoutOptions = LayoutOptions.Start;
                    break;
                case TextAlignment.End:
                    // EndAndExpand pushes the labels to the right edge of the horizontal space,
                    // matching end-aligned text.
                    layoutOptions = LayoutOptions.EndAndExpand;
                    break;
            }
            HeaderLabel.HorizontalTextAlignment = value;
            HeaderLabel.HorizontalOptions = layoutOptions;
            ValueLabel.HorizontalTextAlignment = value;
            ValueLabel.HorizontalOptions = layoutOptions;
        }
    }

    public string HeaderText
    {
        get => headerText;
        set
        {
            headerText = value;
            HeaderLabel.Text = value;
        }
    }

    public string ValueText
    {
        get => (string)GetValue(ValueTextProperty);
        set => SetValue(ValueTextProperty, value);
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        // If the binding context changes, the the value label won't be updated.
        // Thus we force an update in that case.
        ValueLabel.Text = ValueText;
    }
}
