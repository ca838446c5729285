// Stands in for the phone's screen and touch input: prints the shown page as text (texts, entries,
// buttons and images by text or file name, list rows, pickers, sliders, tiles), the dialogs
// waiting for an answer and what else the phone showed (toasts, sounds, intents...), and takes
// typed commands that act through the same paths a touch would.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;

namespace StandInPhone
{
    public sealed class PhoneScreen
    {
        public const string Help =
            "commands: tap <text|image> | enter <placeholder|label> = <text> | choose <picker> = <item> | select <row> |" +
            " slide <name> = <value> | back | answer <button> | press <1|2> | wait <seconds> | quit";

        private static readonly MethodInfo SendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        private readonly TextWriter output;
        private readonly ConcurrentQueue<string> reports = new ConcurrentQueue<string>();
        private readonly ConditionalWeakTable<VisualElement, object> rendered = new ConditionalWeakTable<VisualElement, object>();
        private const int TouchInterval = 1100;

        private Dictionary<Type, bool> withRenderer;
        private long lastTouch = -TouchInterval;
        private int assemblyCount;

        public PhoneScreen(TextWriter output)
        {
            this.output = output;
            PhoneState.Reported += (kind, text) => reports.Enqueue("! " + kind + ": " + text);
        }

        /// <summary>What the device's buttons do ("press 1", "press 2"); null when no device is near.</summary>
        public Action<int> PressButton { get; set; }

        /// <summary>Reads commands until quit, the end of the input or the app closing.</summary>
        public void Run(TextReader input)
        {
            Show();
            string line;
            while (!PhoneLauncher.Closed && (line = input.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                {
                    continue;
                }

                output.WriteLine("> " + line.Trim());
                if (!Execute(line))
                {
                    break;
                }

                if (!PhoneLauncher.Closed)
                {
                    Show();
                }
            }

            if (PhoneLauncher.Closed)
            {
                while (reports.TryDequeue(out string report))
                {
                    output.WriteLine(report);
                }

                output.WriteLine("(the app has closed)");
            }
        }

        /// <summary>Prints the shown page, the dialogs waiting for an answer and the reports since the last print.</summary>
        public void Show()
        {
            PhoneDispatcher.Main.WaitUntilIdle();
            output.Write(Render());
        }

        public string Render()
        {
            var text = new System.Text.StringBuilder();
            List<Item> items = PhoneDispatcher.Main.Invoke(Items);
            text.AppendLine("== " + (PhoneDispatcher.Main.Invoke(() => PhoneWindow.ShownPage?.GetType().Name) ?? "(no page)") + " ==");
            foreach (Item item in items)
            {
                text.AppendLine(item.Line);
            }

            // A dialog still waiting for its answer is shown once, marked "?".
            var dialogs = PhoneDialogs.Shown.Select(d => d.ToString()).Concat(AndroidDialogs().Select(DialogText)).ToList();
            while (reports.TryDequeue(out string report))
            {
                if (!dialogs.Any(d => report == "! alert: " + d))
                {
                    text.AppendLine(report);
                }
            }

            foreach (string dialog in dialogs)
            {
                text.AppendLine("? " + dialog);
            }

            return text.ToString();
        }

        /// <summary>Runs one command line and waits until the app is idle; false for quit.</summary>
        public bool Execute(string line)
        {
            line = line.Trim();
            int space = line.IndexOf(' ');
            string verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            string name = rest, value = null;
            int equals = rest.IndexOf('=');
            if (equals >= 0)
            {
                name = rest.Substring(0, equals).Trim();
                value = rest.Substring(equals + 1).Trim();
            }

            try
            {
                switch (verb)
                {
                    case "quit":
                        return false;
                    case "back":
                        PhoneLauncher.Back();
                        break;
                    case "wait":
                        Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest, CultureInfo.InvariantCulture)));
                        break;
                    case "press":
                        if (PressButton == null)
                        {
                            throw new InvalidOperationException("no device is near the phone");
                        }

                        PressButton(int.Parse(rest, CultureInfo.InvariantCulture));
                        break;
                    case "answer":
                        Answer(rest);
                        break;
                    case "tap":
                    case "enter":
                    case "choose":
                    case "select":
                    case "slide":
                        if ((verb == "tap" || verb == "select") == (value != null))
                        {
                            throw new FormatException(Help);
                        }

                        if (verb == "tap" || verb == "select")
                        {
                            // A finger needs about a second between taps (the app ignores faster repeats).
                            long wait = lastTouch + TouchInterval - Environment.TickCount64;
                            if (wait > 0)
                            {
                                Thread.Sleep((int)wait);
                            }

                            lastTouch = Environment.TickCount64;
                        }

                        PhoneDispatcher.Main.Invoke(() => Act(verb, name, value));
                        break;
                    default:
                        throw new FormatException(Help);
                }
            }
            catch (Exception e) when (e is InvalidOperationException || e is FormatException || e is OverflowException)
            {
                output.WriteLine("(" + e.Message + ")");
            }

            PhoneDispatcher.Main.WaitUntilIdle();
            return true;
        }

        private void Answer(string text)
        {
            PhoneDialog dialog = PhoneDialogs.Shown.LastOrDefault();
            if (dialog != null)
            {
                if (!dialog.Answer(text))
                {
                    throw new InvalidOperationException("the dialog has no button " + text);
                }

                return;
            }

            Android.App.AlertDialog alert = AndroidDialogs().LastOrDefault();
            Android.Widget.Button button = alert?.GetButton(Android.App.AlertDialog.ButtonPositive);
            if (button == null || !string.Equals(button.Text, text, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException(alert == null ? "no dialog is shown" : "the dialog has no button " + text);
            }

            // Only a native AlertDialog's positive button can be pressed this way; its negative
            // and neutral buttons cannot be reached by any command.
            PhoneDispatcher.Main.Invoke(() => button.PerformClick());
        }

        private static List<Android.App.AlertDialog> AndroidDialogs()
        {
            lock (PhoneState.ShownDialogs)
            {
                return new List<Android.App.AlertDialog>(PhoneState.ShownDialogs);
            }
        }

        private static string DialogText(Android.App.AlertDialog dialog)
        {
            string head = string.Join(": ", new[] { dialog.Title, dialog.Message }.Where(t => !string.IsNullOrEmpty(t)));
            return head + " [" + dialog.GetButton(Android.App.AlertDialog.ButtonPositive)?.Text + "]";
        }

        private void Act(string verb, string name, string value)
        {
            List<Item> items = Items();
            Item item = Find(items, name, verb);
            // A touch screen delivers no touch to a disabled view (MAUI's IsEnabled is also false
            // inside a disabled parent).
            if (item.Element is VisualElement { IsEnabled: false })
            {
                throw new InvalidOperationException(name + " is disabled");
            }

            switch (item.Element)
            {
                case IButtonController button when verb == "tap":
                    // Only the click is raised. A finger on an Android button also raises Pressed
                    // and Released.
                    button.SendClicked();
                    break;
                case Entry entry when verb == "enter":
                    // The whole text is set in one step and Completed is not raised, whereas
                    // typing on a phone changes the text key by key.
                    entry.Text = value;
                    break;
                case Editor editor when verb == "enter":
                    editor.Text = value;
                    break;
                case Picker picker when verb == "choose":
                    int index = Enumerable.Range(0, picker.Items.Count).FirstOrDefault(i => Same(picker.Items[i], value), -1);
                    if (index < 0)
                    {
                        throw new InvalidOperationException(name + " has no item " + value + " (items: " + string.Join(", ", picker.Items) + ")");
                    }

                    picker.SelectedIndex = index;
                    break;
                case Slider slider when verb == "slide":
                    // A finger drags the thumb: drag started, the value moves, drag completed.
                    ((ISliderController)slider).SendDragStarted();
                    slider.Value = double.Parse(value, CultureInfo.InvariantCulture);
                    ((ISliderController)slider).SendDragCompleted();
                    break;
                case ListView list when verb == "select" || verb == "tap":
                    list.NotifyRowTapped(item.Row, (Cell)item.RowContent);
                    break;
                case SelectableItemsView collection when verb == "select" || verb == "tap":
                    // SelectedItem is set whatever the view's SelectionMode is, whereas a touch
                    // selects nothing when selection is turned off.
                    collection.SelectedItem = item.RowItem;
                    break;
                case View view when verb == "tap" && Taps(view).Any():
                    foreach (TapGestureRecognizer tap in Taps(view))
                    {
                        // The recognizer's Tapped event is raised with no touch position, so a
                        // handler that asks for the tap's position gets none.
                        SendTapped.Invoke(tap, new object[] { view, null });
                    }

                    break;
                default:
                    throw new InvalidOperationException("cannot " + verb + " " + name);
            }
        }

        private static Item Find(List<Item> items, string name, string verb)
        {
            bool row = verb == "select";
            var candidates = items.Where(i => (i.RowItem != null) == row || (verb == "tap" && i.RowItem != null)).ToList();
            var found = candidates.Where(i => Same(i.Name, name) || Same(Path.GetFileNameWithoutExtension(i.Name ?? ""), name)).ToList();
            if (found.Count == 0)
            {
                found = candidates.Where(i => i.Name != null && i.Name.Contains(name, StringComparison.OrdinalIgnoreCase)).ToList();
            }

            if (found.Count == 0)
            {
                throw new InvalidOperationException("nothing to " + verb + " named " + name);
            }

            return found.FirstOrDefault(i => Accepts(i, verb)) ?? found[0];
        }

        private static bool Accepts(Item item, string verb)
        {
            switch (verb)
            {
                case "enter":
                    return item.Element is Entry || item.Element is Editor;
                case "choose":
                    return item.Element is Picker;
                case "slide":
                    return item.Element is Slider;
                default:
                    return item.Tappable;
            }
        }

        private static bool Same(string a, string b)
        {
            return a != null && b != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        private static IEnumerable<TapGestureRecognizer> Taps(View view)
        {
            // Recognizers that need two or more taps never fire, because no command can
            // double-tap.
            return view.GestureRecognizers.OfType<TapGestureRecognizer>().Where(t => t.NumberOfTapsRequired <= 1);
        }

        /// <summary>The shown page's controls in order (runs on the main thread).</summary>
        private List<Item> Items()
        {
            var items = new List<Item>();
            Page page = PhoneWindow.ShownPage;
            if (page != null)
            {
                string lastText = null;
                Walk(page, items, ref lastText);
            }

            return items;
        }

        private void Walk(Element element, List<Item> items, ref string lastText)
        {
            if (element is VisualElement visual)
            {
                if (!visual.IsVisible)
                {
                    return;
                }

                RunRenderer(visual);
            }

            switch (element)
            {
                case Label label:
                    string text = LabelText(label);
                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        items.Add(new Item(label, text, text, false));
                        // A bare number (a slider's end or value) names nothing; the heading before it does.
                        if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                        {
                            lastText = text;
                        }
                    }

                    return;
                case Entry entry:
                    string entryName = string.IsNullOrEmpty(entry.Placeholder) ? lastText : entry.Placeholder;
                    items.Add(new Item(entry, entryName, "[" + entryName + ": " + entry.Text + "]", false));
                    return;
                case Editor editor:
                    string editorName = string.IsNullOrEmpty(editor.Placeholder) ? lastText : editor.Placeholder;
                    items.Add(new Item(editor, editorName, "[" + editorName + ": " + editor.Text + "]", false));
                    return;
                case Button button:
                    string buttonName = !string.IsNullOrEmpty(button.Text) ? button.Text : FileName(button.ImageSource);
                    items.Add(new Item(button, buttonName, "(" + buttonName + ")", true));
                    return;
                case ImageButton imageButton:
                    string imageButtonName = FileName(imageButton.Source);
                    items.Add(new Item(imageButton, imageButtonName, "(" + imageButtonName + ")", true));
                    return;
                case Image image:
                    if (Taps(image).Any())
                    {
                        string imageName = FileName(image.Source);
                        items.Add(new Item(image, imageName, "(" + imageName + ")", true));
                    }

                    return;
                case Picker picker:
                    string pickerName = string.IsNullOrEmpty(picker.Title) ? lastText : picker.Title;
                    string chosen = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "";
                    items.Add(new Item(picker, pickerName, "{" + pickerName + ": " + chosen + "}", false));
                    return;
                case DatePicker datePicker:
                    // The date picker is only printed: no command changes its date.
                    items.Add(new Item(datePicker, lastText, "{" + lastText + ": " + datePicker.Date?.ToString(datePicker.Format ?? "d", CultureInfo.CurrentCulture) + "}", false));
                    return;
                case Slider slider:
                    string sliderName = slider.AutomationId ?? lastText;
                    items.Add(new Item(slider, sliderName, "<" + sliderName + ": " + slider.Value.ToString("0.##", CultureInfo.InvariantCulture)
                        + " (" + slider.Minimum.ToString(CultureInfo.InvariantCulture) + "-" + slider.Maximum.ToString(CultureInfo.InvariantCulture) + ")>", false));
                    return;
                case ListView list:
                    Rows(list, list.ItemsSource, list.ItemTemplate, items);
                    return;
                case ItemsView collection:
                    Rows(collection, collection.ItemsSource, collection.ItemTemplate, items);
                    return;
                case View view when Taps(view).Any():
                    var inner = new List<Item>();
                    string innerText = null;
                    WalkChildren(view, inner, ref innerText);
                    string tileName = string.Join(" ", inner.Select(i => i.Name));
                    bool highlighted = view.BackgroundColor != null && view.BackgroundColor.GetLuminosity() < 0.5f;
                    items.Add(new Item(view, tileName, (highlighted ? "*(" : "(") + tileName + ")", true));
                    return;
            }

            WalkChildren(element, items, ref lastText);
        }

        private void WalkChildren(Element element, List<Item> items, ref string lastText)
        {
            foreach (Element child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>())
            {
                Walk(child, items, ref lastText);
            }
        }

        /// <summary>Each row as the item template shows it, bound to its item.</summary>
        private void Rows(View list, IEnumerable source, DataTemplate template, List<Item> items)
        {
            int index = 0;
            foreach (object rowItem in source ?? Array.Empty<object>())
            {
                DataTemplate chosen = template is DataTemplateSelector selector ? selector.SelectTemplate(rowItem, list) : template;
                object content = chosen?.CreateContent();
                string rowText;
                var inner = new List<Item>();
                string innerText = null;
                switch (content)
                {
                    case TextCell textCell:
                        textCell.BindingContext = rowItem;
                        rowText = string.Join(" ", new[] { textCell.Text, textCell.Detail }.Where(t => !string.IsNullOrEmpty(t)));
                        break;
                    case ViewCell viewCell:
                        viewCell.BindingContext = rowItem;
                        viewCell.Parent = list;
                        Walk(viewCell.View, inner, ref innerText);
                        rowText = string.Join(" ", inner.Select(i => i.Name));
                        break;
                    case View view:
                        view.BindingContext = rowItem;
                        view.Parent = list;
                        Walk(view, inner, ref innerText);
                        rowText = string.Join(" ", inner.Select(i => i.Name));
                        break;
                    default:
                        rowText = rowItem?.ToString();
                        break;
                }

                bool selected = list is ListView listView ? Equals(listView.SelectedItem, rowItem)
                    : list is SelectableItemsView selectable && Equals(selectable.SelectedItem, rowItem);
                items.Add(new Item(list, rowText, (selected ? "* " : "- ") + rowText, true) { Row = index, RowItem = rowItem ?? "", RowContent = content });
                index++;
            }
        }

        private static string LabelText(Label label)
        {
            if (label.FormattedText != null && label.FormattedText.Spans.Count > 0)
            {
                return string.Concat(label.FormattedText.Spans.Select(s => s.Text));
            }

            return label.Text;
        }

        private static string FileName(ImageSource source)
        {
            return source is FileImageSource file ? Path.GetFileName(file.File) : source?.ToString() ?? "image";
        }

        /// <summary>Runs the registered Compatibility renderer of a control shown for the first time.</summary>
        private void RunRenderer(VisualElement element)
        {
            if (rendered.TryGetValue(element, out _))
            {
                return;
            }

            rendered.Add(element, null);
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (withRenderer == null || assemblies.Length != assemblyCount)
            {
                assemblyCount = assemblies.Length;
                withRenderer = new Dictionary<Type, bool>();
                foreach (Assembly assembly in assemblies)
                {
                    foreach (ExportRendererAttribute export in assembly.GetCustomAttributes<ExportRendererAttribute>())
                    {
                        withRenderer[export.Handler] = true;
                    }
                }
            }

            for (Type type = element.GetType(); type != null; type = type.BaseType)
            {
                if (withRenderer.ContainsKey(type))
                {
                    CompatibilityRenderers.Attach(element, PhoneLauncher.Activity);
                    return;
                }
            }
        }

        private sealed class Item
        {
            public Item(Element element, string name, string line, bool tappable)
            {
                Element = element;
                Name = name;
                Line = line;
                Tappable = tappable;
            }

            public Element Element { get; }

            public string Name { get; }

            public string Line { get; }

            public bool Tappable { get; }

            public int Row { get; set; }

            public object RowItem { get; set; }

            public object RowContent { get; set; }
        }
    }
}
