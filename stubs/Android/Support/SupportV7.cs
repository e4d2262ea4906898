// Stand-in for the Xamarin.Android support library v7 AppCompat (Android.Support.V7.App:
// AppCompatActivity, ActionBar; Android.Support.V7.Widget: Toolbar) and Design
// (Android.Support.Design.Widget: TabLayout) bindings.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;

namespace Android.Support.V7.Widget
{
    public class Toolbar : Android.Views.ViewGroup
    {
        public Toolbar(Context context) : base(context) { }

        public string Title { get; set; }
        public string Subtitle { get; set; }
        public void SetTitle(int resId) => Title = Context.Resources.GetString(resId);
    }
}

namespace Android.Support.V7.App
{
    /// <summary>The action bar made of the activity's toolbar.</summary>
    public class ActionBar : Java.Lang.Object
    {
        readonly Android.Support.V7.Widget.Toolbar _toolbar;
        internal ActionBar(Android.Support.V7.Widget.Toolbar toolbar) { _toolbar = toolbar; }

        internal bool HomeAsUp { get; set; }
        internal Android.Support.V7.Widget.Toolbar Toolbar => _toolbar;
    }

    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
        ActionBar _bar;

        public ActionBar SupportActionBar => _bar;

        /// <summary>The toolbar shows the activity's title until it is given its own; Up shows when a parent is declared.</summary>
        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar)
        {
            if (toolbar == null) { _bar = null; return; }
            _bar = new ActionBar(toolbar) { HomeAsUp = Record?.Info?.ParentActivity != null };
            if (toolbar.Title == null) toolbar.Title = Title;
            OptionsMenuInvalid = true;
        }
    }
}

namespace Android.Support.Design.Widget
{
    public class TabLayout : Android.Widget.HorizontalScrollView
    {
        public sealed class Tab : Java.Lang.Object
        {
            internal Tab(int position, string text) { Position = position; Text = text; }
            public int Position { get; }
            public string Text { get; set; }
        }

        sealed class PageListener : Java.Lang.Object, Android.Support.V4.View.ViewPager.IOnPageChangeListener
        {
            readonly TabLayout _tabs;
            internal PageListener(TabLayout tabs) { _tabs = tabs; }
            public void OnPageScrollStateChanged(int state) { }
            public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels) { }
            public void OnPageSelected(int position) => _tabs._selected = position;
        }

        readonly List<Tab> _tabs = new List<Tab>();
        Android.Support.V4.View.ViewPager _pager;
        PageListener _listener;
        int _selected;

        public TabLayout(Context context) : base(context) { }

        public int TabCount => _tabs.Count;
        public int SelectedTabPosition => _tabs.Count == 0 ? -1 : _selected;
        internal IReadOnlyList<Tab> Tabs => _tabs;

        /// <summary>One tab per page titled by the adapter's page title; selecting a tab shows its page and the reverse.</summary>
        public void SetupWithViewPager(Android.Support.V4.View.ViewPager viewPager)
        {
            if (_pager != null && _listener != null) _pager.RemoveOnPageChangeListener(_listener);
            _pager = viewPager;
            _tabs.Clear();
            if (viewPager?.Adapter == null) return;
            // Tabs are built once from the adapter here; the library also watches the adapter and
            // rebuilds the tabs when its data changes or the pager gets a new adapter.
            for (int i = 0; i < viewPager.Adapter.Count; i++)
                _tabs.Add(new Tab(i, viewPager.Adapter.GetPageTitle(i)));
            _selected = viewPager.CurrentItem;
            _listener = new PageListener(this);
            viewPager.AddOnPageChangeListener(_listener);
        }

        internal void SelectTab(int position)
        {
            if (position < 0 || position >= _tabs.Count) return;
            _selected = position;
            _pager?.SetCurrentItem(position, true);
        }
    }
}
