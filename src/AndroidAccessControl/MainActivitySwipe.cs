/*
 * Launcher activity hosting three tabbed fragments in a ViewPager, with a toolbar that shows the
 * current club. OnCreate and OnResume both send the user to the login screen when no username or
 * password is stored. OnResume also restarts the activity when the language setting has changed
 * since it was last applied. The selected tab position is saved under "POS" and applied again on
 * recreation. MyPagerAdapter creates one instance of each fragment up front and returns them by
 * page index.
 */
using System;

using Android.OS;
using Android.Widget;
using Android.Content;
using AndroidAccessControl.CODE;
using Android.Views;
using Android.Support.V4.View;
using Android.Support.V7.Widget;
using Android.Support.Design.Widget;
using Android.App;
using Android.Support.V7.App;
using VelviRio.Shared;
using Newtonsoft.Json;

namespace AndroidAccessControl
{
    [Activity (Label = "@string/page_title_main", MainLauncher = true, LaunchMode = Android.Content.PM.LaunchMode.SingleTop)]			
    public class MainActivitySwipe : AppCompatActivity, ViewPager.IOnPageChangeListener
    {
        #region private stuff
        public ViewPager _viewPager;
        /// <summary>
        /// The language applied at creation; OnResume compares the current setting with it to
        /// detect a change.
        /// </summary>
        private string _curLanguage;
        private TextView _clubNameTextView;
        private ImageButton _clubNameSwitchButton;
        private TabLayout _tabLayout;
        private Android.Widget.Toolbar _toolbar;
        #endregion

        protected override void OnCreate (Bundle bundle)
        {
            base.OnCreate (bundle);

            // The stored token is handed to PathManager before the login check and the layout
            // setup.
            PathManager.SetToken (SettingsManager.Instance.Token);

            var mgr = SettingsManager.Instance;
            // ShowLogin calls Finish, but that does not return from this method; the rest of
            // OnCreate still runs.
            if (String.IsNullOrEmpty (mgr.Username) || String.IsNullOrEmpty (mgr.Password))
                ShowLogin ();

            ApplicationManager.SetupLanguage(this.BaseContext);
            _curLanguage = SettingsManager.Instance.Language;

            this.SetContentView (Resource.Layout.activity_main);

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);

            SetSupportActionBar (toolbar);
            _clubNameTextView = FindViewById <TextView> (Resource.Id.clubname);
            _clubNameSwitchButton = FindViewById <ImageButton> (Resource.Id.clubswitchbutton);

            // Titles are indexed by page position, so their order lines up with GetItem's pages 0,
            // 1 and 2.
            var tabNames = Android.Runtime.CharSequence.ArrayFromStringArray (
                               new string[] { 
                                   Resources.GetString (Resource.String.label_certificate),
                                   Resources.GetString (Resource.String.label_attendance),
                                   Resources.GetString (Resource.String.label_access)
                               }
                           );
            _viewPager = FindViewById<ViewPager>(Resource.Id.viewpager);

            var pagerAdapter = new MyPagerAdapter(SupportFragmentManager, tabNames);

            _viewPager.Adapter = pagerAdapter;

            _tabLayout = FindViewById <TabLayout> (Resource.Id.tabLayout);
            // Linking the tabs to the pager makes the tab labels come from GetPageTitleFormatted
            // and keeps the selection in sync with the pager.
            _tabLayout.SetupWithViewPager(_viewPager);

            if (bundle != null) 
            {
                // This restores the tab stored by OnSaveInstanceState; GetInt returns 0 when the
                // key is absent.
                var position = bundle.GetInt ("POS");
                _viewPager.SetCurrentItem (position, true);
            }
            else
            {
                _viewPager.SetCurrentItem (0, true);
            }
        }

        private void _clubNameSwitchButton_Click (object sender, EventArgs e)
        {
            var intent = new Intent();
            intent.PutExtra ("myEventSelector", false);
            intent.SetClass (this.ApplicationContext, typeof(ClubSelectorActivity));
            this.StartActivity (intent);
        }

        protected override void OnSaveInstanceState (Bundle outState)
        {
            base.OnSaveInstanceState (outState);
            // This stores the tab selected in the TabLayout, which SetupWithViewPager keeps equal
            // to the pager's current page.
            outState.PutInt ("POS", _tabLayout.SelectedTabPosition);
        }

        protected override void OnRestoreInstanceState (Bundle savedInstanceState)
        {
            base.OnRestoreInstanceState (savedInstanceState);
            _viewPager.SetCurrentItem (savedInstanceState.GetInt ("POS"), true);
        }

        public override bool OnCreateOptionsMenu (IMenu menu)
        {
            var inflater = MenuInflater;
            inflater.Inflate (Resource.Menu.action_settings, menu);
            return true;
        }

        public override bool OnOptionsItemSelected (IMenuItem item)
        {
            if(item.ItemId == Resource.Id.menu_settings)
            {
                var intent = new Intent (this, typeof(SettingsActivity));
                this.StartActivity (intent);
            }

            // Returns true for every item, including items other than settings.
            return true;
        }
            
        protected override void OnResume ()
        {
            base.OnResume ();

            var mgr = SettingsManager.Instance;
            if (String.IsNullOrEmpty (mgr.Username) || String.IsNullOrEmpty (mgr.Password))
            {
                ShowLogin ();
            }

            var newLang =  SettingsManager.Instance.Language;
            // Example: switching from "en" to "no" in settings makes the stored value differ from
            // _curLanguage on return, so the new value is recorded and the activity is restarted
            // through Util.RestartActivity.
            if (newLang != _curLanguage)
            {
                _curLanguage = newLang;
                Util.RestartActivity (this);
            }

            // The handler is added on each resume and removed in OnPause, which keeps a single
            // subscription.
            _clubNameSwitchButton.Click += _clubNameSwitchButton_Click;
            SetCurrentClub ();
            MemoryManager.ShowMemoryStats ("Main screen");
        }

        protected override void OnPause ()
        {
            base.OnPause ();

            _clubNameSwitchButton.Click -= _clubNameSwitchButton_Click;
            // The switch button shows only when the user has more than one club; this visibility
            // is set during pause, so it is what the next resume displays.
            if (SettingsManager.Instance.ClubCount > 1)
                _clubNameSwitchButton.Visibility = ViewStates.Visible;
            else
                _clubNameSwitchButton.Visibility = ViewStates.Gone;
        }

        private void SetCurrentClub()
        {
            _clubNameTextView.Text = SettingsManager.Instance.ClubName;
        }

        protected override void OnDestroy ()
        {
            base.OnDestroy ();
        }

        #region IOnPageChangeListener implementation
        public void OnPageScrollStateChanged (int state)
        {

        }
        public void OnPageScrolled (int position, float positionOffset, int positionOffsetPixels)
        {

        }
        public void OnPageSelected (int pos)
        {
            this.ActionBar.SetSelectedNavigationItem (pos);
        }
        #endregion

        /// <summary>
        /// Finishing keeps the main screen off the back stack behind the login screen.
        /// </summary>
        private void ShowLogin()
        {
            var newIntent = new Intent (this, typeof(LoginActivity));
            this.StartActivity (newIntent);
            this.Finish ();
        }
    }

    /// <summary>
    /// Fixed three-page adapter; the fragments are created once in the constructor, and the same
    /// instance is returned each time a page is requested.
    /// </summary>
    public class MyPagerAdapter : Android.Support.V4.App.FragmentPagerAdapter
    {
        private MyEventsFragment _myEventFrag;
        private AccessControlFragment _accessFrag;
        private StatsFragment _statsFrag;
        private Java.Lang.ICharSequence[] _titles;

        public MyPagerAdapter(Android.Support.V4.App.FragmentManager fm, Java.Lang.ICharSequence[] titles) : base(fm)
        {
            _titles = titles;

            _myEventFrag = new MyEventsFragment ();
            _accessFrag = new AccessControlFragment ();
            _statsFrag = new StatsFragment ();
        }

        public override int Count {
            get {
                return 3;
            }
        }

        public override Java.Lang.ICharSequence GetPageTitleFormatted (int position)
        {
            return _titles[position];
        }

        /// <summary>
        /// Page 0 is MyEventsFragment, 1 is StatsFragment and 2 is AccessControlFragment; any other
        /// index yields null, which a Count of 3 keeps the pager from requesting.
        /// </summary>
        public override Android.Support.V4.App.Fragment GetItem (int page)
        {
            switch (page) 
            {
            case 0: 
                return _myEventFrag;
            case 1:
                return _statsFrag;
            case 2:
                return _accessFrag;
            default:
                return null;
            }
        }
    }
}
