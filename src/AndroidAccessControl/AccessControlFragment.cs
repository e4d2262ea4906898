/*
 * Fragment for the access tab: it inflates its layout, wires three buttons while the fragment is
 * resumed, and shows the button row only once an event is chosen in SettingsManager. Click
 * handlers are added in OnResume and removed in OnPause, so each resume leaves exactly one
 * subscription per button. The _buttonsShowing flag is kept across recreation in the
 * saved-instance bundle under the key "buttons". InitView reads the current event from settings on
 * every resume and sets the text and the row's visibility from it.
 */
using System;

using Android.OS;
using Android.Widget;
using Android.Support.V4.App;
using Android.Content;
using AndroidAccessControl.CODE;

namespace AndroidAccessControl
{
    public class AccessControlFragment : Android.Support.V4.App.Fragment
    {
        #region Private stuff
        private Button _btnEvent;
        private Button _btnScan;
        private Button _btnSearch;
        private TextView _textEvent;
        private LinearLayout _buttonContainer;

        /// <summary>
        /// True once ShowButtons has run; it is read back from the bundle in OnCreateView, so a
        /// recreated fragment takes the direct visibility branch in InitView.
        /// </summary>
        private bool _buttonsShowing;
        #endregion

        public AccessControlFragment ()
        {
        }

        public override Android.Views.View OnCreateView (Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {        
            var view = inflater.Inflate (Resource.Layout.fragment_accesscontrol, container, attachToRoot: false);

            if(savedInstanceState != null)
            {
                _buttonsShowing = savedInstanceState.GetBoolean("buttons", false);
            }

            _btnEvent = view.FindViewById <Button>(Resource.Id.btn_event);
            _textEvent = view.FindViewById<TextView> (Resource.Id.text_event);
            // The event name field is display-only; its text is set from settings in InitView.
            _textEvent.Enabled = false;
            _btnSearch = view.FindViewById<Button>(Resource.Id.btn_search);
            _btnScan = view.FindViewById<Button>(Resource.Id.btn_scan);
            _buttonContainer = view.FindViewById <LinearLayout>(Resource.Id.buttons_container);
            // The row starts hidden; InitView, called on every resume, sets its final visibility
            // once the settings are read.
            _buttonContainer.Visibility = Android.Views.ViewStates.Invisible;

            return view;
        }

        public override void OnResume()
        {
            base.OnResume ();

            // These handlers are added here and removed in OnPause; without that pairing each
            // return to the screen would add another handler, and one tap would launch the
            // activity more than once.
            _btnEvent.Click += OnSelectEvent;
            _btnSearch.Click += OnSearchClick;
            _btnScan.Click += OnCameraClick;

            InitView ();
        }

        public override void OnPause()
        {
            base.OnPause ();

            _btnEvent.Click -= OnSelectEvent;
            _btnSearch.Click -= OnSearchClick;
            _btnScan.Click -= OnCameraClick;
        }

        void OnSelectOrganizer(object sender, EventArgs e)
        {
            var intent = new Intent();
            intent.PutExtra ("myEventSelector", false);
            intent.SetClass (Activity, typeof(ClubSelectorActivity));
            StartActivity (intent);
        }

        private void OnSelectEvent(object sender, System.EventArgs e)
        {
            // With no club chosen (ClubID 0 or negative) the tap is ignored and no selector opens.
            if (SettingsManager.Instance.ClubID < 1)
                return;
            
            var intent = new Intent();
            intent.SetClass (Activity, typeof(EventSelectorActivity));
            StartActivity(intent);
        }

        void OnSearchClick(object sender, System.EventArgs e)
        {
            var intent = new Intent(Activity, typeof(SearchActivity));
            // The event id and name are read from settings at click time and passed to the search
            // screen as extras.
            intent.PutExtra ("eventID", SettingsManager.Instance.EventID);
            intent.PutExtra ("eventName", SettingsManager.Instance.EventName);
            StartActivity (intent);
        }

        void OnCameraClick(object sender, EventArgs e)
        {
            // This checks the platform's camera feature flag before launching; devices without a
            // camera get a toast instead of CameraActivity.
            if (Activity.ApplicationContext.PackageManager.HasSystemFeature("android.hardware.camera"))
            {
                var intent = new Intent (Activity, typeof(CameraActivity));
                StartActivity (intent);
            } 
            else
            {
                Util.ShowToast ("No camera detected", false);
            }
        }

        public override void OnSaveInstanceState (Bundle outState)
        {
            base.OnSaveInstanceState (outState);
            outState.PutBoolean ("buttons", _buttonsShowing);
        }

        private void InitView()
        {
            string eventName = String.Empty;
            var settings = SettingsManager.Instance;

            // An EventID of 0 or less counts as no event, so the name stays empty even if
            // EventName holds text.
            if (settings.EventID > 0)
            {
                eventName = settings.EventName;
            }

            _textEvent.SetText(eventName, TextView.BufferType.Normal);

            // Example: EventID 5 with the name "Gala" shows the row. EventID 0 gives an empty
            // name, and the row becomes Gone, so it takes no layout space, unlike the Invisible
            // state set at inflation.
            if (eventName.Length > 0)
            {
                // Both branches end with the row visible; only the first also records that in
                // _buttonsShowing.
                if (!_buttonsShowing)
                    ShowButtons ();
                else
                    _buttonContainer.Visibility = Android.Views.ViewStates.Visible;
            } 
            else
            {
                _buttonContainer.Visibility = Android.Views.ViewStates.Gone;
            }
        }

        private void ShowButtons()
        {
            _buttonContainer.Visibility = Android.Views.ViewStates.Visible;
            _buttonsShowing = true;
        }
    }
}
