// Stand-in for the Xamarin.Android support library v4 bindings: Android.Support.V4.App (Fragment,
// FragmentActivity, FragmentManager, FragmentPagerAdapter, ActivityCompat, NotificationCompat,
// TaskStackBuilder), Android.Support.V4.Content (ContextCompat), Android.Support.V4.View (ViewPager,
// PagerAdapter).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Host;
using Android.OS;
using Android.Views;

namespace Android.Support.V4.App
{
    using View = Android.Views.View;

    public class Fragment : Java.Lang.Object, IHostedFragment
    {
        readonly FragmentRecord _rec = new FragmentRecord();
        FragmentRecord IHostedFragment.Rec => _rec;

        public Fragment() { }

        public FragmentActivity Activity => _rec.Host as FragmentActivity;

        public void StartActivity(Intent intent)
        {
            if (_rec.Host == null) throw new InvalidOperationException($"Fragment {GetType().Name} not attached to Activity");
            _rec.Host.StartActivity(intent);
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnSaveInstanceState(Bundle outState) { }
        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data) { }

        View IHostedFragment.DoCreateView(LayoutInflater inflater, ViewGroup container, Bundle saved) => OnCreateView(inflater, container, saved);
        void IHostedFragment.DoResume() => OnResume();
        void IHostedFragment.DoPause() => OnPause();
        void IHostedFragment.DoSave(Bundle outState) => OnSaveInstanceState(outState);
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal readonly FragmentHost Host;
        internal FragmentManager(FragmentHost host) { Host = host; }
    }

    public class FragmentActivity : Android.App.Activity
    {
        /// <summary>
        /// Each access wraps the activity's fragments in a new FragmentManager, whereas the support
        /// library hands back the same manager every time.
        /// </summary>
        public FragmentManager SupportFragmentManager => new FragmentManager(Fragments);
    }

    /// <summary>Pages are fragments, added to the activity's fragment manager by the ViewPager (tag android:switcher:ID:N).</summary>
    public abstract class FragmentPagerAdapter : Android.Support.V4.View.PagerAdapter
    {
        readonly FragmentManager _fm;
        protected FragmentPagerAdapter(FragmentManager fm) { _fm = fm; }

        public abstract Fragment GetItem(int position);
        public virtual long GetItemId(int position) => position;

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            var tag = $"android:switcher:{container.Id}:{GetItemId(position)}";
            // A fragment found under the tag is returned as it is, and a new one is added at once;
            // the library re-attaches a found fragment and adds new ones through a transaction
            // committed in FinishUpdate.
            var f = _fm.Host.FindByTag(tag) as Fragment;
            if (f == null)
            {
                f = GetItem(position);
                _fm.Host.Add(f, container, container.Id, tag, position);
            }
            return f;
        }
    }

    public static class ActivityCompat
    {
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode)
            => Phone.RequestPermissions(activity, permissions, requestCode);
    }

    public class NotificationCompat : Java.Lang.Object
    {
        public abstract class Style : Java.Lang.Object
        {
            internal abstract void Apply(Notification n);
        }

        public class InboxStyle : Style
        {
            readonly List<string> _lines = new List<string>();
            /// <summary>
            /// Only added lines reach the notification here; the title and summary text are
            /// dropped, while the library keeps both for the expanded view.
            /// </summary>
            public InboxStyle SetBigContentTitle(string title) => this;
            public InboxStyle SetSummaryText(string cs) => this;
            public InboxStyle AddLine(string cs) { _lines.Add(cs); return this; }
            internal override void Apply(Notification n) => n.Lines.AddRange(_lines);
        }

        public class Builder : Java.Lang.Object
        {
            readonly Notification _n = new Notification();
            Style _style;
            public Builder(Context context) { }
            public Builder SetAutoCancel(bool autoCancel) { _n.AutoCancel = autoCancel; return this; }
            public Builder SetContentIntent(PendingIntent intent) { _n.ContentIntent = intent; return this; }
            public Builder SetContentTitle(string title) { _n.Title = title; return this; }
            public Builder SetContentText(string text) { _n.Text = text; return this; }
            public Builder SetContentInfo(string info) { _n.Info = info; return this; }
            /// <summary>
            /// The icon is ignored, while the library stores it as the small icon.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetNumber(int number) { _n.Number = number; return this; }
            public Builder SetStyle(Style style) { _style = style; return this; }
            /// <summary>
            /// Every call returns the same Notification object with the style applied to it, where
            /// the library builds a new notification each time.
            /// </summary>
            public Notification Build() { _style?.Apply(_n); return _n; }
        }
    }

    /// <summary>Builds a back stack from the activities' ParentActivity declarations.</summary>
    public sealed class TaskStackBuilder : Java.Lang.Object
    {
        readonly List<Intent> _intents = new List<Intent>();
        readonly Context _context;
        TaskStackBuilder(Context context) { _context = context; }

        public static TaskStackBuilder Create(Context context) => new TaskStackBuilder(context);

        public TaskStackBuilder AddParentStack(Java.Lang.Class sourceActivityClass)
        {
            var at = _intents.Count;
            var parent = sourceActivityClass.Type.GetCustomAttribute<ActivityAttribute>()?.ParentActivity;
            while (parent != null)
            {
                _intents.Insert(at, new Intent(_context, parent));
                parent = parent.GetCustomAttribute<ActivityAttribute>()?.ParentActivity;
            }
            return this;
        }

        public TaskStackBuilder AddNextIntent(Intent nextIntent) { _intents.Add(nextIntent); return this; }

        public PendingIntent GetPendingIntent(int requestCode, int flags)
        {
            if (_intents.Count == 0) throw new InvalidOperationException("No intents added to TaskStackBuilder; cannot getPendingIntent");
            var copy = _intents.Select(i => new Intent(i)).ToArray();
            copy[0].AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask | ActivityFlags.TaskOnHome);
            // requestCode and flags are not used, while the library passes both to
            // PendingIntent.getActivities.
            return PendingIntent.ForActivities(copy);
        }
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) => Phone.CheckPermission(permission);
    }
}

namespace Android.Support.V4.View
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }
        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;
        public string GetPageTitle(int position) => GetPageTitleFormatted(position)?.ToString();
        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => throw new NotSupportedException("Required method instantiateItem was not overridden");
    }

    public class ViewPager : ViewGroup
    {
        public interface IOnPageChangeListener : Android.Runtime.IJavaObject
        {
            void OnPageScrollStateChanged(int state);
            void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);
            void OnPageSelected(int position);
        }

        PagerAdapter _adapter;
        int _current;
        readonly Dictionary<int, Android.Views.View> _pages = new Dictionary<int, Android.Views.View>();
        readonly List<IOnPageChangeListener> _listeners = new List<IOnPageChangeListener>();
        bool _populated;

        public ViewPager(Context context) : base(context) { }

        public PagerAdapter Adapter
        {
            get => _adapter;
            set
            {
                _adapter = value;
                _current = 0;
                _populated = false;
                RequestLayout();
            }
        }

        public int CurrentItem { get => _current; }

        public void SetCurrentItem(int item, bool smoothScroll)
        {
            if (_adapter == null || _adapter.Count <= 0) return;
            item = Math.Max(0, Math.Min(item, _adapter.Count - 1));
            if (item == _current) return;
            // smoothScroll is ignored and the page changes at once; the library animates and also
            // reports OnPageScrolled and OnPageScrollStateChanged, which this stub never calls.
            _current = item;
            foreach (var l in _listeners.ToList()) l.OnPageSelected(item);
            RequestLayout();
        }

        public void AddOnPageChangeListener(IOnPageChangeListener listener) => _listeners.Add(listener);
        public void RemoveOnPageChangeListener(IOnPageChangeListener listener) => _listeners.Remove(listener);

        internal Android.Views.View CurrentPageView => _pages.TryGetValue(_current, out var v) ? v : null;

        internal void SetPageView(int page, Android.Views.View view)
        {
            if (_pages.TryGetValue(page, out var old)) old.ParentGroup = null;
            if (view == null) _pages.Remove(page);
            else { _pages[page] = view; view.ParentGroup = this; }
        }

        internal override IEnumerable<Android.Views.View> Children => _pages.OrderBy(p => p.Key).Select(p => p.Value);

        internal override bool OnLayoutPass()
        {
            bool any = false;
            if (!_populated && _adapter != null)
            {
                _populated = true;
                // Every page is instantiated on the first pass after an adapter is set, where
                // ViewPager keeps only the current page and its neighbours within the offscreen
                // limit.
                for (int i = 0; i < _adapter.Count; i++) _adapter.InstantiateItem(this, i);
                any = true;
            }
            return base.OnLayoutPass() | any;
        }
    }
}
