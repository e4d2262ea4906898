// Stand-in for Mono.Android's Android.Widget bindings of simple views: TextView, EditText, Button,
// CompoundButton, Switch, ImageView, ImageButton, ProgressBar, layouts, Toast.
using System;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Host;
using Android.Views;

namespace Android.Widget
{
    /// <summary>
    /// Simple views keep their state in plain properties and read text, hint, checked and src from
    /// layout XML through ApplyAttributes, and Toast.Show hands its view to Phone.ToastShown.
    /// </summary>
    public class TextView : View
    {
        public enum BufferType { Normal = 0 }

        string _text = "";

        public TextView(Context context) : base(context) { }

        public virtual string Text
        {
            get => _text;
            set => _text = value ?? "";
        }
        public string Hint { get; set; }
        internal Color? TextColor { get; private set; }

        public void SetText(string text, BufferType type) => Text = text;
        public void SetText(int resid) => Text = Context.Resources.GetString(resid);
        public void SetTextColor(Color color) => TextColor = color;

        internal override void ApplyAttributes(XElement e, ResourceTable res, Java.Util.Locale locale)
        {
            base.ApplyAttributes(e, res, locale);
            var A = ResourceTable.AndroidNs;
            var text = e.Attribute(A + "text")?.Value;
            if (text != null) _text = res.ResolveText(text, locale);
            var hint = e.Attribute(A + "hint")?.Value;
            if (hint != null) Hint = res.ResolveText(hint, locale);
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { Focusable = true; }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class CheckedTextView : TextView
    {
        public CheckedTextView(Context context) : base(context) { }
        public bool Checked { get; set; }
    }

    public abstract class CompoundButton : Button
    {
        public class CheckedChangeEventArgs : EventArgs
        {
            /// <summary>
            /// The isChecked argument is dropped and no IsChecked property exists here, unlike the
            /// Xamarin binding, whose event args carry it.
            /// </summary>
            public CheckedChangeEventArgs(bool isChecked) { }
        }

        bool _checked;

        protected CompoundButton(Context context) : base(context) { }

        /// <summary>Raises CheckedChange whenever the state changes, also when set from code.</summary>
        public virtual bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value) return;
                _checked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public virtual void Toggle() => Checked = !Checked;

        public override bool PerformClick()
        {
            Toggle();
            // Android's CompoundButton.performClick returns whether a click listener ran, while
            // this stub returns true in every case.
            base.PerformClick();
            return true;
        }

        internal override void ApplyAttributes(XElement e, ResourceTable res, Java.Util.Locale locale)
        {
            base.ApplyAttributes(e, res, locale);
            var c = e.Attribute(ResourceTable.AndroidNs + "checked")?.Value;
            if (c != null) _checked = c == "true";
        }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }
    }

    public class ImageView : View
    {
        public sealed class ScaleType : Java.Lang.Object
        {
            readonly string _name;
            ScaleType(string name) { _name = name; }
            public static ScaleType Center { get; } = new ScaleType("CENTER");
            public override string ToString() => _name;
        }

        public ImageView(Context context) : base(context) { }

        internal Android.Graphics.Drawables.Drawable Image { get; private set; }

        public void SetImageResource(int resId) => Image = resId == 0 ? null : Context.Resources.GetDrawable(resId);
        public void SetImageDrawable(Android.Graphics.Drawables.Drawable drawable) => Image = drawable;
        /// <summary>
        /// The body is empty, so the scale type is ignored here, while Android's ImageView changes
        /// how the image is scaled.
        /// </summary>
        public void SetScaleType(ScaleType scaleType) { }

        internal override void ApplyAttributes(XElement e, ResourceTable res, Java.Util.Locale locale)
        {
            base.ApplyAttributes(e, res, locale);
            var src = ResourceTable.ParseRef(e.Attribute(ResourceTable.AndroidNs + "src")?.Value);
            if (src != null) Image = new Android.Graphics.Drawables.Drawable { Name = src.Value.name };
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { Focusable = true; }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
    }

    public class LinearLayout : ViewGroup
    {
        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }

        public LinearLayout(Context context) : base(context) { }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context) { }
    }

    /// <summary>The framework toolbar (android.widget.Toolbar).</summary>
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }
    }

    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        TextView _message;

        public Toast(Context context) { }

        /// <summary>A toast whose View is the standard one: a message text on the toast frame.</summary>
        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            var t = new Toast(context);
            var frame = new LinearLayout(context);
            t._message = new TextView(context) { Id = Android.Resource.Id.Message, Text = text };
            frame.AddView(t._message);
            t.View = frame;
            return t;
        }

        public View View { get; set; }

        public void Show()
        {
            if (View == null) throw new InvalidOperationException("setView must have been called");
            Phone.ToastShown(View);
        }
    }
}
