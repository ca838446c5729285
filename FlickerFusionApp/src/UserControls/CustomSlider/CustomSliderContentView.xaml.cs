/*
 * Lets the user pick a number between a minimum and a maximum with a slider and step buttons, and
 * shows the value, the minimum and the maximum in labels. DecimalPlaces sets the step size, the
 * tolerance and the display format used everywhere else. While the slider is dragged, only the
 * label follows it. When the drag ends, or a button is tapped, the value is rounded to the step
 * and written to the two-way CurrentValue, which pushes it back into the slider and label. An
 * optional throttle ignores button taps that come within 500 ms of the last accepted one.
 */
using System.Diagnostics.CodeAnalysis;
using LorsaLio.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;

namespace FlickerFusionApp.UserControls.CustomSlider;

public partial class CustomSliderContentView : ContentView
{
    /// <summary>
    /// Two-way with a default of 0.0; any change, whether from a binding or from the view itself,
    /// goes through CurrentValueChanged.
    /// </summary>
    public static readonly BindableProperty CurrentValueProperty = BindableProperty.Create(
        nameof(CurrentValue),
        typeof(double), typeof(CustomSliderContentView),
        0.0, BindingMode.TwoWay, null, CurrentValueChanged, null, null, null);

    public static readonly BindableProperty DisallowRapidButtonClicksProperty = BindableProperty.Create(
        nameof(DisallowRapidButtonClicks),
        typeof(bool), typeof(CustomSliderContentView),
        false, BindingMode.OneWay, null, null, null, null, null);

    private double maximumValue;
    private double minimumValue;

    private int decimalPlaces;
    private double stepSize;
    private double eps;
    private string decimalFormat;

    private DateTime? lastFrequencyClickTime;

    public CustomSliderContentView()
    {
        // Set before InitializeComponent so the step size and format string already exist when
        // values start being assigned and formatted.
        DecimalPlaces = 0;
        DisallowRapidButtonClicks = false;

        InitializeComponent();
    }

    public double CurrentValue
    {
        get => (double)GetValue(CurrentValueProperty);
        set => SetValue(CurrentValueProperty, value);
    }

    /// <summary>
    /// Keeps the slider position and the displayed text in step with the bound value, formatted to
    /// the current number of decimal places.
    /// </summary>
    static void CurrentValueChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var view = (CustomSliderContentView)bindable;
        view.MainSlider.Value = (double)newValue;
        view.CurrentValueLabel.Text = ((double)newValue).ToString(view.decimalFormat);
    }

    public bool DisallowRapidButtonClicks
    {
        get => (bool)GetValue(DisallowRapidButtonClicksProperty);
        set => SetValue(DisallowRapidButtonClicksProperty, value);
    }

    public double MaximumValue
    {
        get => maximumValue;
        set
        {
            maximumValue = value;
            MainSlider.Maximum = value;
            MaximumLabel.Text = value.ToString(decimalFormat);
        }
    }

    public double MinimumValue
    {
        get => minimumValue;
        set
        {
            minimumValue = value;
            MainSlider.Minimum = value;
            MinimumLabel.Text = value.ToString(decimalFormat);
        }
    }

    public int DecimalPlaces
    {
        get => decimalPlaces;
        set
        {
            decimalPlaces = value;
            // With DecimalPlaces = 2, the step is 0.01, the tolerance is 0.0001, and the format is
            // "F2", so 3.14159 is shown as "3.14".
            stepSize = Math.Pow(10, -value);
            eps = stepSize / 100;
            decimalFormat = "F" + value;
        }
    }

    /// <summary>
    /// A new binding context may bring a new CurrentValue, so the slider and label are refreshed
    /// from it.
    /// </summary>
    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();

        MainSlider.Value = CurrentValue;
        CurrentValueLabel.Text = CurrentValue.ToString(decimalFormat);
    }

    private void MainSliderOnValueChanged(object sender, ValueChangedEventArgs e)
    {
        // Only the label follows the thumb here; CurrentValue is not committed until the drag
        // completes.
        CurrentValueLabel.Text = e.NewValue.ToString(decimalFormat);
    }

    private void MainSliderOnDragCompleted(object sender, EventArgs e)
    {
        // Snaps the released position to the nearest step, so with one decimal place a release at
        // 0.37 commits 0.4.
        var valueToAssign = RoundValue(MainSlider.Value);

        // Don't update if the value hasn't actually changed.
        if (Math.Abs(valueToAssign - CurrentValue) < eps)
        {
            return;
        }

        CurrentValue = valueToAssign;
    }

    private void DownButtonOnClicked(object sender, EventArgs e)
    {
        if (!ShouldRespondToClick())
        {
            return;
        }

        // With DecimalPlaces = 0 and a value of 5, one tap down gives 4, and the result is kept at
        // or above MinimumValue.
        var valueToAssign = RoundValue(CurrentValue - stepSize);

        // Just in case something are rounding causes us to fall outside of the bounds, double-check and correct
        // it here before assigning it.
        if (valueToAssign < MinimumValue)
        {
            valueToAssign = MinimumValue;
        }

        CurrentValue = valueToAssign;
    }

    private void UpButtonOnClicked(object sender, EventArgs e)
    {
        if (!ShouldRespondToClick())
        {
            return;
        }

        var valueToAssign = RoundValue(CurrentValue + stepSize);

        // The same clamp as the down button, keeping the value at or below MaximumValue.
        if (valueToAssign > MaximumValue)
        {
            valueToAssign = MaximumValue;
        }

        CurrentValue = valueToAssign;
    }

    private bool ShouldRespondToClick()
    {
        // With the throttle off, every tap counts.
        if (!DisallowRapidButtonClicks)
        {
            return true;
        }

        if (lastFrequencyClickTime.HasValue)
        {
            // The timestamp only moves on accepted taps, so steady rapid tapping still lets one
            // tap through about every half second.
            if ((DateTime.Now - lastFrequencyClickTime.Value).TotalMilliseconds > 500)
            {
                lastFrequencyClickTime = DateTime.Now;
                return true;
            }

            return false;
        }

        lastFrequencyClickTime = DateTime.Now;
        return true;
    }

    private double RoundValue(double valueToRound)
    {
        // Divides by the step, rounds to the nearest whole number, and scales back: 2.346 with a
        // step of 0.01 becomes 234.6, then 235, then 2.35.
        return Math.Round(valueToRound / stepSize) * stepSize;
    }
}
