// Stand-in for Mono.Android's Android.Views bindings: View, ViewGroup, ViewStates, key events,
// ViewPropertyAnimator, ContextThemeWrapper.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Host;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public enum KeyEventActions { Down = 0, Up = 1 }

    public enum Keycode { Enter = 66 }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; }
        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }

    public class ContextThemeWrapper : ContextWrapper
    {
        public ContextThemeWrapper() : base(null) { }
    }

    public class View : Java.Lang.Object
    {
        public class KeyEventArgs : EventArgs
        {
            public KeyEventArgs(bool handled, Keycode keyCode, KeyEvent e) { Handled = handled; KeyCode = keyCode; Event = e; }
            public bool Handled { get; set; }
            public Keycode KeyCode { get; }
            public KeyEvent Event { get; }
        }

        ViewStates _visibility = ViewStates.Visible;
        ViewPropertyAnimator _animator;

        public View(Context context) { Context = context; }

        public Context Context { get; }
        internal ViewGroup ParentGroup { get; set; }

        public virtual int Id { get; set; } = -1;
        public virtual ViewStates Visibility
        {
            get => _visibility;
            set { _visibility = value; RequestLayout(); }
        }
        public virtual bool Enabled { get; set; } = true;
        public float Alpha { get; set; } = 1f;
        public Java.Lang.Object Tag { get; set; }
        public bool Focusable { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public Android.Graphics.Drawables.Drawable Background { get; set; }

        public event EventHandler Click;
        public event EventHandler<KeyEventArgs> KeyPress;

        public void SetBackgroundResource(int resid) => Background = resid == 0 ? null : Context.Resources.GetDrawable(resid);
        public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable background) => Background = background;
        public void SetBackgroundColor(Android.Graphics.Color color) => Background = new Android.Graphics.Drawables.ColorDrawable(color);

        public virtual bool PerformClick()
        {
            var h = Click;
            if (h == null) return false;
            h(this, EventArgs.Empty);
            return true;
        }

        /// <summary>Dispatches a key to the KeyPress handlers; returns whether one handled it.</summary>
        internal bool DispatchKey(KeyEvent e)
        {
            var h = KeyPress;
            if (h == null) return false;
            var args = new KeyEventArgs(true, e.KeyCode, e);
            h(this, args);
            return args.Handled;
        }

        public ViewPropertyAnimator Animate() => _animator ??= new ViewPropertyAnimator(this);

        public void RequestLayout() => ActivityManager.RequestLayout();

        public View FindViewById(int id) => FindViewTraversal(id);
        public T FindViewById<T>(int id) where T : View
        {
            var v = FindViewTraversal(id);
            if (v == null) return null;
            return v as T ?? throw new InvalidCastException(
                $"View {ResourceTable.Current?.NameOf(id)} is a {v.GetType().Name}, not a {typeof(T).Name}");
        }

        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

        /// <summary>Children in layout order, for finding and drawing.</summary>
        internal virtual IEnumerable<View> Children => Enumerable.Empty<View>();

        /// <summary>One layout pass: returns true if it changed anything or posted work.</summary>
        internal virtual bool OnLayoutPass() => false;

        /// <summary>Applies the layout XML attributes this view knows.</summary>
        internal virtual void ApplyAttributes(XElement e, ResourceTable res, Java.Util.Locale locale)
        {
            var A = ResourceTable.AndroidNs;
            var id = e.Attribute(A + "id")?.Value;
            if (id != null) Id = res.ResolveId(id);
            var vis = e.Attribute(A + "visibility")?.Value;
            if (vis != null) Visibility = vis switch { "gone" => ViewStates.Gone, "invisible" => ViewStates.Invisible, _ => ViewStates.Visible };
            var enabled = e.Attribute(A + "enabled")?.Value;
            if (enabled != null) Enabled = enabled != "false";
            var alpha = e.Attribute(A + "alpha")?.Value;
            if (alpha != null && float.TryParse(alpha, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var a)) Alpha = a;
        }

        internal string KindName => GetType().Name;
    }

    public abstract class ViewGroup : View
    {
        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            /// <summary>
            /// Width and height are discarded here; the library keeps them in the Width and Height
            /// fields.
            /// </summary>
            public LayoutParams(int width, int height) { }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
        }

        readonly List<View> _children = new List<View>();

        protected ViewGroup(Context context) : base(context) { }

        public virtual void AddView(View child) => AddView(child, -1);
        public virtual void AddView(View child, int index)
        {
            if (child.ParentGroup != null)
                throw new InvalidOperationException("The specified child already has a parent. You must call RemoveView() on the child's parent first.");
            child.ParentGroup = this;
            // An index past the end appends the child, where the library throws an
            // index-out-of-range exception.
            if (index < 0 || index > _children.Count) _children.Add(child); else _children.Insert(index, child);
            RequestLayout();
        }

        public virtual void RemoveView(View view)
        {
            if (_children.Remove(view)) view.ParentGroup = null;
            RequestLayout();
        }

        public virtual void RemoveAllViews()
        {
            foreach (var c in _children) c.ParentGroup = null;
            _children.Clear();
            RequestLayout();
        }

        internal override IEnumerable<View> Children => _children;

        /// <summary>Sets the children directly (an adapter view's rows).</summary>
        internal void ReplaceChildren(IList<View> views)
        {
            foreach (var c in _children) if (!views.Contains(c)) c.ParentGroup = null;
            _children.Clear();
            foreach (var v in views)
            {
                if (v.ParentGroup != null && v.ParentGroup != this) v.ParentGroup.RemoveView(v);
                v.ParentGroup = this;
                _children.Add(v);
            }
        }

        internal override View FindViewTraversal(int id)
        {
            if (Id == id) return this;
            foreach (var c in Children.ToList())
            {
                var v = c.FindViewTraversal(id);
                if (v != null) return v;
            }
            return null;
        }

        internal override bool OnLayoutPass()
        {
            bool any = false;
            foreach (var c in Children.ToList())
                if (c.Visibility != ViewStates.Gone) any |= c.OnLayoutPass();
            return any;
        }
    }

    /// <summary>A view of a layout tag this stand-in does not know (drawn as its tag name, children kept).</summary>
    internal sealed class UnknownView : ViewGroup
    {
        internal UnknownView(Context context, string tag) : base(context) { Tag_ = tag; }
        internal string Tag_ { get; }
    }

    /// <summary>Animates view properties: values apply at once, the listener hears start and end on the UI loop.</summary>
    public sealed class ViewPropertyAnimator : Java.Lang.Object
    {
        readonly View _view;
        Android.Animation.Animator.IAnimatorListener _listener;
        bool _scheduled;

        internal ViewPropertyAnimator(View view) { _view = view; }

        /// <summary>
        /// Alpha is set at once and SetDuration is ignored, where the library animates from the
        /// current value over the duration, 300 ms by default; the listener here hears start and
        /// end together in one posted step.
        /// </summary>
        public ViewPropertyAnimator Alpha(float value) { _view.Alpha = value; Schedule(); return this; }
        public ViewPropertyAnimator SetDuration(long duration) => this;
        public ViewPropertyAnimator SetListener(Android.Animation.Animator.IAnimatorListener listener) { _listener = listener; return this; }

        void Schedule()
        {
            if (_scheduled) return;
            _scheduled = true;
            UiLoop.Main.Post(() =>
            {
                _scheduled = false;
                var listener = _listener;
                var anim = new Android.Animation.ValueAnimator();
                listener?.OnAnimationStart(anim);
                listener?.OnAnimationEnd(anim);
            });
        }
    }
}

namespace Android.Animation
{
    public abstract class Animator : Java.Lang.Object
    {
        public interface IAnimatorListener : Android.Runtime.IJavaObject
        {
            void OnAnimationEnd(Animator animation);
            void OnAnimationStart(Animator animation);
        }
    }

    public class ValueAnimator : Animator { }

    public abstract class AnimatorListenerAdapter : Java.Lang.Object, Animator.IAnimatorListener
    {
        public virtual void OnAnimationEnd(Animator animation) { }
        public virtual void OnAnimationStart(Animator animation) { }
    }
}
