// Stands in for the Android platform: MAUI's Compatibility renderers for Android (the package is
// not served here) and ExportRenderer, which registers a renderer for a control.
using System;
using System.Collections.Generic;
using System.Reflection;
using Android.Content;
using AndroidX.AppCompat.Widget;
using Microsoft.Maui.Controls.Platform;
using AndroidColor = Android.Graphics.Color;
using AndroidEditText = Android.Widget.EditText;
using AndroidFrameLayout = Android.Widget.FrameLayout;
using AndroidView = Android.Views.View;

namespace Microsoft.Maui.Controls
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
            Handler = handler;
            Target = target;
        }

        /// <summary>The control type (the first argument).</summary>
        public Type Handler { get; }

        /// <summary>The renderer type.</summary>
        public Type Target { get; }
    }
}

namespace StandInPhone
{
    public static class CompatibilityRenderers
    {
        /// <summary>
        /// Runs the renderer registered with ExportRenderer for the element's type (or its nearest
        /// base type) on a new stand-in widget: constructs it with the context and gives it the
        /// element, so its OnElementChanged runs. Null when no renderer is registered.
        /// </summary>
        public static object Attach(Microsoft.Maui.Controls.VisualElement element, Context context)
        {
            var registered = new Dictionary<Type, Type>();
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (Microsoft.Maui.Controls.ExportRendererAttribute export in
                    assembly.GetCustomAttributes<Microsoft.Maui.Controls.ExportRendererAttribute>())
                {
                    registered[export.Handler] = export.Target;
                }
            }

            for (Type type = element.GetType(); type != null; type = type.BaseType)
            {
                if (registered.TryGetValue(type, out Type rendererType))
                {
                    object renderer = Activator.CreateInstance(rendererType, context);
                    rendererType.GetMethod("SetElement").Invoke(renderer, new object[] { element });
                    return renderer;
                }
            }

            return null;
        }
    }
}

namespace Microsoft.Maui.Controls.Compatibility.Platform.Android
{
    public static class ColorExtensions
    {
        /// <summary>A colour the control leaves unset (null) converts as the default text colour, black.</summary>
        public static AndroidColor ToAndroid(this Microsoft.Maui.Graphics.Color self)
        {
            self ??= Microsoft.Maui.Graphics.Colors.Black;
            return new AndroidColor((int)(self.Red * 255), (int)(self.Green * 255), (int)(self.Blue * 255), (int)(self.Alpha * 255));
        }
    }

    /// <summary>
    /// A renderer: SetElement gives it its control, and its first OnElementChanged creates the
    /// native Control and fills it from the element.
    /// </summary>
    public abstract class ViewRenderer<TView, TNativeView> : AndroidFrameLayout
        where TView : View
        where TNativeView : AndroidView
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TView Element { get; private set; }

        public TNativeView Control { get; private set; }

        /// <summary>
        /// The stub does not watch the element's PropertyChanged, so later changes do not reach
        /// Control, unlike the MAUI renderers, which update it.
        /// </summary>
        public void SetElement(VisualElement element)
        {
            TView oldElement = Element;
            // A wrong element type throws InvalidCastException in this stub, where the MAUI
            // renderer's SetElement throws ArgumentException.
            Element = (TView)element;
            OnElementChanged(new ElementChangedEventArgs<TView>(oldElement, Element));
        }

        protected abstract TNativeView CreateNativeControl();

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            if (e.NewElement != null && Control == null)
            {
                Control = CreateNativeControl();
                AddView(Control);
            }
        }
    }

    public class FormsEditText : AppCompatEditText
    {
        public FormsEditText(Context context) : base(context)
        {
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, FormsEditText>
    {
        public EntryRenderer(Context context) : base(context)
        {
        }

        protected override FormsEditText CreateNativeControl()
        {
            return new FormsEditText(Context);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                // Typing into the control does not update the Entry's Text in this stub, unlike
                // MAUI's EntryRenderer.
                Control.Text = e.NewElement.Text ?? "";
            }
        }
    }

    public class EditorRenderer : ViewRenderer<Editor, FormsEditText>
    {
        public EditorRenderer(Context context) : base(context)
        {
        }

        protected override FormsEditText CreateNativeControl()
        {
            return new FormsEditText(Context);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                Control.Text = e.NewElement.Text ?? "";
            }
        }
    }

    /// <summary>
    /// With no OnElementChanged override the field stays empty here, where MAUI's
    /// DatePickerRenderer shows the element's date.
    /// </summary>
    public class DatePickerRenderer : ViewRenderer<DatePicker, AndroidEditText>
    {
        public DatePickerRenderer(Context context) : base(context)
        {
        }

        protected override AndroidEditText CreateNativeControl()
        {
            return new AndroidEditText(Context);
        }
    }
}

namespace Microsoft.Maui.Controls.Compatibility.Platform.Android.AppCompat
{
    public class ButtonRenderer : ViewRenderer<Button, AppCompatButton>
    {
        public ButtonRenderer(Context context) : base(context)
        {
        }

        protected override AppCompatButton CreateNativeControl()
        {
            return new AppCompatButton(Context);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                Control.Text = e.NewElement.Text ?? "";
            }
        }
    }

    public class PickerRenderer : ViewRenderer<Picker, AndroidEditText>
    {
        public PickerRenderer(Context context) : base(context)
        {
        }

        protected override AndroidEditText CreateNativeControl()
        {
            return new AndroidEditText(Context);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                int index = e.NewElement.SelectedIndex;
                Control.Text = index >= 0 && index < e.NewElement.Items.Count ? e.NewElement.Items[index] : "";
            }
        }
    }
}
