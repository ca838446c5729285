/*
 * Shows a row of tappable tiles and highlights the one the user picks. Each tile is a frame around
 * a bold centred label that shows black text on white, or white on black when selected; the two
 * subclasses also carry a stimulus or a task type and take their label text from helper lookups.
 * When CustomFrameList is set, the view rebuilds its grid with one equal-width column per entry
 * and gives each tile a tap recognizer. A tap writes the tile into the two-way SelectedCustomFrame
 * and repaints every tile, picking the highlighted one by comparing label text rather than object
 * identity.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using FlickerFusionApp.Devices;
using LorsaLio.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;

namespace FlickerFusionApp.UserControls.CustomSelector;

public abstract class CustomFrameWithLabelBase : Frame
{
    private readonly Label textLabel;

    protected CustomFrameWithLabelBase(string labelText)
    {
        // Square, flat, black-bordered box with no padding or margin, so tiles in the selector's
        // zero-spacing row meet edge to edge.
        BorderColor = Colors.Black;
        CornerRadius = 0f;
        Padding = 0;
        Margin = 0;
        HasShadow = false;

        // Kept apart from the label control because the selector compares this text to decide
        // which tile is highlighted.
        LabelText = labelText;

        textLabel = new CustomLabel
        {
            Padding = 0,
            Text = labelText,
            StandardizedFontSize = 18,
            FontAttributes = FontAttributes.Bold,
            RelativeMargin = new RelativeThickness(0.02, 0.01),
            HorizontalTextAlignment = TextAlignment.Center,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            VerticalTextAlignment = TextAlignment.Center
        };

        Content = textLabel;
    }

    public string LabelText { get; }

    /// <summary>
    /// Inverts the colours when selected; the label's text colour must change too or it would
    /// vanish into the background.
    /// </summary>
    public void SetSelectedState(bool isSelected)
    {
        if (isSelected)
        {
            BackgroundColor = Colors.Black;
            textLabel.TextColor = Colors.White;
        } else
        {
            BackgroundColor = Colors.White;
            textLabel.TextColor = Colors.Black;
        }
    }
}

public class StimulusCustomFrame : CustomFrameWithLabelBase
{
    public StimulusCustomFrame(StimulusEnum stimulus)
        : base(StimulusEnumHelper.GetHumanReadableStringForStimulus(stimulus))
    {
        Stimulus = stimulus;
    }

    public StimulusEnum Stimulus { get; }
}

public class TaskTypeCustomFrame : CustomFrameWithLabelBase
{
    public TaskTypeCustomFrame(TaskTypes taskType)
        : base(TaskTypesEnumHelper.GetHumanReadableStringForTaskType(taskType))
    {
        TaskType = taskType;
    }

    public TaskTypes TaskType { get; }
}

public partial class CustomSelectorContentView : ContentView
{
    /// <summary>
    /// Assigning a new list rebuilds the grid through CustomFrameListChanged; assigning null is
    /// ignored, so the old tiles stay on screen.
    /// </summary>
    public static readonly BindableProperty CustomFrameListProperty = BindableProperty.Create(
        nameof(CustomFrameList),
        typeof(List<CustomFrameWithLabelBase>),
        typeof(CustomSelectorContentView),
        null,
        BindingMode.OneWay,
        null,
        CustomFrameListChanged);

    /// <summary>
    /// Two-way so that a tap on a tile flows back to whatever the host page has bound here.
    /// </summary>
    public static readonly BindableProperty SelectedCustomFrameProperty = BindableProperty.Create(
        nameof(SelectedCustomFrame),
        typeof(CustomFrameWithLabelBase),
        typeof(CustomSelectorContentView),
        null,
        BindingMode.TwoWay,
        null,
        SelectedCustomFrameChanged);

    public CustomSelectorContentView()
    {
        InitializeComponent();
    }

    public List<CustomFrameWithLabelBase> CustomFrameList
    {
        get => (List<CustomFrameWithLabelBase>)GetValue(CustomFrameListProperty);
        set => SetValue(CustomFrameListProperty, value);
    }

    public CustomFrameWithLabelBase SelectedCustomFrame
    {
        get => (CustomFrameWithLabelBase)GetValue(SelectedCustomFrameProperty);
        set => SetValue(SelectedCustomFrameProperty, value);
    }

    private static void CustomFrameListChanged(BindableObject obj, object oldValue, object newValue)
    {
        if (newValue == null)
        {
            return;
        }

        if (obj is CustomSelectorContentView selectorContentView)
        {
            selectorContentView.PopulateGrid();
        }
    }

    private static void SelectedCustomFrameChanged(BindableObject obj, object oldValue, object newValue)
    {
        // Clearing the selection returns early, so the last highlighted tile stays highlighted.
        if (newValue == null)
        {
            return;
        }

        if (obj is CustomSelectorContentView selectorContentView)
        {
            selectorContentView.UpdateSelectedControl();
        }
    }

    private void PopulateGrid()
    {
        if (CustomFrameList == null)
        {
            return;
        }

        SelectorGrid.ColumnSpacing = 0;
        // A new list replaces the tiles and columns of the one before.
        SelectorGrid.Children.Clear();
        SelectorGrid.ColumnDefinitions.Clear();

        // One star column per entry gives each tile an equal share of the width; with three
        // entries, each column takes a third.
        for (int i = 0; i < CustomFrameList.Count; i++)
        {
            SelectorGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });
        }

        for (int i = 0; i < CustomFrameList.Count; i++)
        {
            // Each tile gets its own recognizer, and the sender of the Tapped event is the tile it
            // was attached to, which the handler relies on.
            var tgr = new TapGestureRecognizer();
            tgr.Tapped += TapGestureRecognizerTapped;

            var frame = CustomFrameList[i];

            // A null entry still has a column reserved, so that slot is left blank.
            if (frame == null)
            {
                continue;
            }

            // Clearing first means a frame reused in a later list keeps only one recognizer
            // instead of firing the handler once per rebuild.
            frame.GestureRecognizers.Clear();
            frame.GestureRecognizers.Add(tgr);
            SelectorGrid.Add(frame, i, 0);
        }
    }

    private void UpdateSelectedControl()
    {
        if (CustomFrameList != null && SelectedCustomFrame != null)
        {
            foreach (var frame in CustomFrameList)
            {
                // Matching by label text means any two tiles with the same text are highlighted
                // together, even if only one was tapped.
                frame.SetSelectedState(frame.LabelText == SelectedCustomFrame.LabelText);
            }
        }
    }

    private void TapGestureRecognizerTapped(object sender, EventArgs e)
    {
        var selectedFrame = sender as CustomFrameWithLabelBase;

        if (selectedFrame == null)
        {
            return;
        }

        // Reassigning the frame that is already selected raises no property change, so the
        // explicit repaint below is what refreshes the colours in that case.
        SelectedCustomFrame = selectedFrame;
        UpdateSelectedControl();
    }
}
