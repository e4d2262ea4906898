/*
 * Fragment with two buttons that open the settlements screen and the latest orders screen. Their
 * click handlers are added on resume and removed on pause, so one of each is attached while the
 * fragment is visible.
 */
using Android.Content;
using Android.Support.V4.App;
using Android.Widget;

namespace AndroidAccessControl
{
    public class StatsFragment : Android.Support.V4.App.Fragment
    {
        Button _btnSettlements;
        Button _btnOrders;

        public override Android.Views.View OnCreateView (Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {    
            var view = inflater.Inflate (Resource.Layout.fragment_statistcs, container, attachToRoot: false);
            _btnSettlements = view.FindViewById<Button>(Resource.Id.btn_settlements);
            _btnOrders = view.FindViewById<Button>(Resource.Id.btn_orders);

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();

            // The buttons are found in OnCreateView, which runs before OnResume, so they are set
            // when these handlers are attached.
            _btnSettlements.Click += OnSettlementClick;
            _btnOrders.Click += OnOrdersClick;
        }

        public override void OnPause()
        {
            base.OnPause();

            _btnSettlements.Click -= OnSettlementClick;
            _btnOrders.Click -= OnOrdersClick;
        }

        private void OnSettlementClick(object sender, System.EventArgs e)
        {
            var intent = new Intent (Activity, typeof(Activities.SettlementsActivity));
            StartActivity(intent);
        }

        private void OnOrdersClick(object sender, System.EventArgs e)
        {
            var intent = new Intent (Activity, typeof(Activities.LatestOrdersActivity));
            StartActivity(intent);
        }
    }
}
