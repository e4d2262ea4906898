/*
 * Fills a list with attendee rows built from barcode details, showing the name, a price-category
 * name looked up by PriceID, the order date and the email. GetView reuses recycled row views. Each
 * newly inflated row gets a ViewHolder in its Tag that caches its four text views, and Bind
 * rewrites them for whichever item the position points at.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using VelviRio.Shared;
using Java.Lang;

namespace AndroidAccessControl.CODE
{
    internal class AttendeeListAdapter : BaseAdapter<BarCodeDetail>
    {
        /// <summary>
        /// Held weakly so the adapter does not keep the activity alive; GetView needs the activity
        /// still present to inflate new rows.
        /// </summary>
        private readonly WeakReference _context;
        private readonly List<BarCodeDetail> _items;
        /// <summary>
        /// Maps PriceID to the label shown in each row; every item's PriceID must be a key or Bind
        /// throws KeyNotFoundException.
        /// </summary>
        private Dictionary<int, string> _priceList;

        #region Constructor
        public AttendeeListAdapter(Activity context, List<BarCodeDetail> list, Dictionary<int, string> priceList)
        {
            _items = list;
            _priceList = priceList;
            _context = new WeakReference(context, false);
        }
        #endregion Constructor

        #region Consumer methods
        /// <summary>
        /// Ids are just positions, so an item's id changes when the list content shifts.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            // Only a fresh row is inflated and given a holder; recycled rows already carry their
            // holder in Tag, so the cast below relies on every row having passed through this
            // branch.
            if (convertView == null)
            {
                //instantiate a new row-layout
                view = (_context.Target as Activity).LayoutInflater.Inflate(AndroidAccessControl.Resource.Layout.list_item2, parent, false);

                //instantiate a new ViewHolder
                var vh = new ViewHolder();

                vh.Init(view);

                //remember stuff about the ViewHolder 
                view.Tag = vh;
            }

            //fetch the data
            var data = _items[position];

            //fetch the viewholder
            var holder = (ViewHolder)view.Tag;

            //pass the data to the viewholder
            holder.Bind(data, _priceList);

            return view;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #endregion

        #region Public  properties
        public override int Count
        {
            get { return _items.Count; }
        }

        public override BarCodeDetail this[int position]
        {
            get { return _items[position]; }
        }
        #endregion
        /// <summary>
        /// Derives from Java.Lang.Object so it can be stored in View.Tag.
        /// </summary>
        class ViewHolder : Java.Lang.Object
        {
            private TextView _txtView1;
            private TextView _txtView2;
            private TextView _txtView3;
            private TextView _txtView4;

            private BarCodeDetail _data;

            public void Init(View view)
            {
                _txtView1 = view.FindViewById<TextView>(Resource.Id.textView1_row);
                _txtView2 = view.FindViewById<TextView>(Resource.Id.textView2_row);
                _txtView3 = view.FindViewById<TextView>(Resource.Id.textView3_row);
                _txtView4 = view.FindViewById<TextView>(Resource.Id.textView4_row);
            }

            public void Bind(BarCodeDetail data, Dictionary<int, string> priceNames)
            {
                _data = data;
                // Shown as last name, comma, first name.
                _txtView1.SetText($"{data.LastName}, {data.FirstName}", TextView.BufferType.Normal);
                _txtView2.SetText(priceNames[data.PriceID], TextView.BufferType.Normal);
                _txtView4.SetText(data.Email, TextView.BufferType.Normal);

                // Formatting uses the shared culture from ApplicationManager together with the
                // item's currency, so SetCulture should have run before rows are bound.
                _txtView3.SetText(data.OrderDate.ToCultureDate(ApplicationManager.Instance.CurrentCulture, data.Currency), TextView.BufferType.Normal);
            }

        }
    }
}
