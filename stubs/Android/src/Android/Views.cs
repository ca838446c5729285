// Stands in for the Android platform: Android.Views, Android.Widget, Android.Text and
// Android.Graphics (views, the widgets renderers use, toasts, colours, drawables).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Util;
using Android.Views;
using StandInPhone;

namespace Android.Views
{
    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        CenterHorizontal = 1,
        Center = 17,
        Top = 48,
        Bottom = 80
    }

    public enum TextAlignment
    {
        Inherit = 0,
        Gravity = 1,
        Center = 4
    }

    public enum SoundEffects
    {
        Click = 0
    }

    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        /// <summary>
        /// The default Id is 0 in this stub, so FindViewById(0) finds any view whose Id was never
        /// set. On Android the default is NO_ID (-1), and findViewById(NO_ID) returns null.
        /// </summary>
        public int Id { get; set; }

        public Drawable Background { get; set; } = new Drawable();

        public ColorStateList BackgroundTintList { get; set; }

        public TextAlignment TextAlignment { get; set; }

        public void SetBackgroundColor(Color color)
        {
            Background = new ColorDrawable(color);
        }

        public View FindViewById(int id)
        {
            return FindViewTraversal(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindViewTraversal(id);
        }

        public void PlaySoundEffect(SoundEffects soundConstant)
        {
            PhoneState.Report("sound", soundConstant.ToString().ToLowerInvariant());
        }

        internal virtual View FindViewTraversal(int id)
        {
            return Id == id ? this : null;
        }
    }

    public class ViewGroup : View
    {
        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public void AddView(View child)
        {
            children.Add(child);
        }

        internal override View FindViewTraversal(int id)
        {
            if (Id == id)
            {
                return this;
            }

            foreach (View child in children)
            {
                View found = child.FindViewTraversal(id);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }
    }
}

namespace Android.Widget
{
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; } = "";

        public GravityFlags Gravity { get; set; }

        public InputTypes InputType { get; set; } = InputTypes.ClassText;

        /// <summary>
        /// This method and SetTextSize below have empty bodies, and so does SetAllCaps. Android
        /// applies each of these settings to the text.
        /// </summary>
        public void SetMaxLines(int maxLines)
        {
        }

        public void SetTextSize(ComplexUnitType unit, float size)
        {
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }

        public void SetSelection(int index)
        {
            // Only the bounds are checked here, and no selection is kept. Android also moves the
            // cursor to the given index.
            if (index < 0 || index > Text.Length)
            {
                throw new Java.Lang.IndexOutOfBoundsException("setSelection(" + index + ") out of bounds");
            }
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }

        public event EventHandler Click;

        public void SetAllCaps(bool allCaps)
        {
        }

        public bool PerformClick()
        {
            // Android's performClick plays the click sound effect when a listener runs. This stub
            // reports no "sound" for a click.
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    /// <summary>A shown toast is reported as "toast" with its text.</summary>
    public class Toast : Java.Lang.Object
    {
        private readonly string text;

        private Toast(string text)
        {
            this.text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(text);
        }

        public void Show()
        {
            PhoneState.Report("toast", text);
        }

        public void Cancel()
        {
        }
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        ClassText = 0x1,
        ClassNumber = 0x2,
        TextVariationVisiblePassword = 0x90,
        NumberFlagSigned = 0x1000,
        NumberFlagDecimal = 0x2000,
        TextFlagNoSuggestions = 0x80000
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b, int a)
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
            A = (byte)a;
        }

        public byte A { get; }

        public byte R { get; }

        public byte G { get; }

        public byte B { get; }

        public static Color Transparent => new Color(0, 0, 0, 0);

        public int ToArgb()
        {
            return (A << 24) | (R << 16) | (G << 8) | B;
        }

        public static implicit operator int(Color color)
        {
            return color.ToArgb();
        }
    }

    public sealed class PorterDuff : Java.Lang.Object
    {
        public enum Mode
        {
            Clear,
            Src,
            Dst,
            SrcOver,
            DstOver,
            SrcIn,
            DstIn,
            SrcOut,
            DstOut,
            SrcAtop
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public void SetColorFilter(Color color, PorterDuff.Mode mode)
        {
        }
    }

    public class ColorDrawable : Drawable
    {
        /// <summary>
        /// The colour is discarded in this stub, and Drawable.SetColorFilter has an empty body.
        /// Android keeps both the colour and the filter and draws with them.
        /// </summary>
        public ColorDrawable(Color color)
        {
        }
    }
}
