/*
 * Fragment with two buttons that open the event selector and the favorites list; their handlers
 * are attached while the fragment is resumed and detached on pause. It also handles a result with
 * request code 1 by opening the event selector again.
 */
using System;

using Android.OS;
using Android.Widget;
using Android.Support.V4.App;
using Android.Content;
using Android.Views;

namespace AndroidAccessControl
{
    public class MyEventsFragment : Android.Support.V4.App.Fragment
    {
        Button _btnAllEvents;
        Button _btnFavorites;

        public override Android.Views.View OnCreateView (Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {        
            var view = inflater.Inflate (Resource.Layout.fragment_myevents, container, attachToRoot: false);
            _btnAllEvents = view.FindViewById<Button>(Resource.Id.btn_allevents);
            _btnFavorites = view.FindViewById<Button>(Resource.Id.btn_favorites);

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();

            // These are paired with the removals in OnPause so that repeated resumes do not stack
            // handlers.
            _btnAllEvents.Click += OnAllEventClick;
            _btnFavorites.Click += OnFavoritesClick;
        }

        public override void OnPause()
        {
            base.OnPause();

            _btnAllEvents.Click -= OnAllEventClick;
            _btnFavorites.Click -= OnFavoritesClick;
        }

        private void OnAllEventClick(object sender, System.EventArgs e)
        {
            var intent = new Intent (Activity, typeof(EventSelectorActivity));
            // The flag is set to true here, while the club-switch paths in the other screens pass
            // false under the same key.
            intent.PutExtra ("myEventSelector", true);
            StartActivity (intent);
        }

        private void OnFavoritesClick(object sender, System.EventArgs e)
        {
            var intent = new Intent (Activity, typeof(Activities.FavoritesActivity));
            StartActivity(intent);
        }

        public override void OnActivityResult (int requestCode, int resultCode, Intent data)
        {
            // A cancelled result is ignored, whatever the request code.
            if (resultCode == (int)Android.App.Result.Canceled) 
                return;

            switch (requestCode) 
            {
            // Request code 1 with a result that was not cancelled opens the event selector in the
            // same mode as the All events button.
            case 1:
                var intent = new Intent (Activity, typeof(EventSelectorActivity));
                intent.PutExtra ("myEventSelector", true);
                StartActivity(intent);
                break;
            default:
                break;
            }
        }
    }
}
