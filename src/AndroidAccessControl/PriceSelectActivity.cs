/*
 * List screen that shows price groups passed in as JSON. When a row is tapped it returns that
 * group's Id to the caller in the extra "result" with Result.Ok, then finishes.
 */
using Android.App;
using Android.Content;
using VelviRio.Shared;
using System.Collections.Generic;
using Android.Widget;
using Android.Views;
using AndroidAccessControl.CODE;
using Newtonsoft.Json;

namespace AndroidAccessControl
{
    [Activity (Label = "PriceSelectActivity")]			
    public class PriceSelectActivity : ListActivity
    {
        private List<PriceGroup> _prices;
        private int _selectedPrice;

        protected override void OnCreate (Android.OS.Bundle bundle)
        {
            base.OnCreate (bundle);

            var json = this.Intent.GetStringExtra ("prices");
            // The "prices" extra must hold a JSON array of PriceGroup; list positions index
            // straight into this list.
            _prices = JsonConvert.DeserializeObject<List<PriceGroup>> (json);
            _selectedPrice = this.Intent.GetIntExtra ("selectedPriceID", 0);

            this.ListAdapter = new PriceListAdapter (this, _prices);
        }

        protected override void OnResume ()
        {
            base.OnResume ();
            // The click handler is attached only while the activity is resumed.
            this.ListView.ItemClick += OnMyListClick;
        }

        protected override void OnPause ()
        {
            base.OnPause ();
            this.ListView.ItemClick -= OnMyListClick;
        }

        protected void OnMyListClick (object sender, Android.Widget.AdapterView.ItemClickEventArgs e)
        {
            var price = _prices [e.Position];

            var intent = new Intent ();
            intent.PutExtra ("result", price.Id);
            // The result is set before Finish so that the caller's OnActivityResult receives it.
            SetResult (Result.Ok, intent);
            this.Finish ();
        }
    }
}
