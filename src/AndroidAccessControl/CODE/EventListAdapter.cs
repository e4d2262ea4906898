/*
 * Fills each event row of a list view from the Event at that position. GetView inflates list_item3
 * only when no recycled view is given, and stores a ViewHolder in the new view's Tag. The holder
 * looks up the row's text views once, when the row is inflated, and reuses them whenever Android
 * hands the row back for another position. Bind then writes the event's name, schedule, location
 * and registration count.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using VelviRio.Shared;

namespace AndroidAccessControl.CODE
{
    /// <summary>
    /// Rows of the event selectors: name, date, location and the number registered.
    /// </summary>
    internal class EventListAdapter : BaseAdapter<Event>
    {
        /// <summary>
        /// Held weakly, so the adapter does not keep the activity alive; it is read only when a new
        /// row is inflated.
        /// </summary>
        private readonly WeakReference _context;
        /// <summary>
        /// The caller's list itself, not a copy; Count and the indexer read it directly.
        /// </summary>
        private readonly List<Event> _items;

        #region Constructor
        public EventListAdapter(Activity context, List<Event> list)
        {
            _items = list;
            _context = new WeakReference(context);
        }
        #endregion

        #region Consumer methods
        /// <summary>
        /// The id is the position, so an item's id changes when items are inserted or removed
        /// before it.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;

            if (convertView == null)
            {
                view = (_context.Target as Activity).LayoutInflater.Inflate(Resource.Layout.list_item3, parent, false);
                //instantiate a new ViewHolder
                var vh = new ViewHolder();

                vh.Init(view);

                //remember stuff about the ViewHolder 
                view.Tag = vh;
            }

            //fetch the data

            var data = _items[position];
            // Every view reaching this line carries a ViewHolder in its Tag: new rows get one in
            // the branch above, and recycled rows were made by that same branch earlier.
            var holder = (ViewHolder)view.Tag;

            holder.Bind(data);

            return view;
        }
        #endregion

        #region Public properties
        public override int Count
        {
            get { return _items.Count; }
        }

        public override Event this[int position]
        {
            get { return _items[position]; }
        }
        #endregion

        #region Inner classes
        /// <summary>
        /// Derives from Java.Lang.Object because View.Tag holds a Java object.
        /// </summary>
        class ViewHolder : Java.Lang.Object
        {
            private TextView _txtView1;
            private TextView _txtView2;
            private TextView _txtView3;
            private TextView _txtViewRegistered;

            #region Public methods
            public void Init(View view)
            {
                _txtView1 = view.FindViewById<TextView>(Resource.Id.textView1_row);
                _txtView2 = view.FindViewById<TextView>(Resource.Id.textView2_row);
                _txtView3 = view.FindViewById<TextView>(Resource.Id.textView3_row);
                _txtViewRegistered = view.FindViewById<TextView>(Resource.Id.txtBarcodeScanned);
                // The layout's image is hidden once, at inflation; Bind never shows it again.
                view.FindViewById<ImageView>(Resource.Id.img).Visibility = ViewStates.Gone;
            }

            public void Bind(Event data)
            {
                _txtView1.Text = data.Name;
                _txtView2.Text = data.Schedule.ToCultureDate(ApplicationManager.Instance.CurrentCulture, Currency.NONE);
                _txtView3.Text = data.Location;

                // Both branches set Visibility because a recycled row may still show the count of
                // the event it held before: a count of 5 shows "5", a count of 0 hides the field.
                if (data.RegisterCount > 0)
                {
                    _txtViewRegistered.Visibility = ViewStates.Visible;
                    _txtViewRegistered.Text = data.RegisterCount.ToString();
                }
                else
                {
                    _txtViewRegistered.Visibility = ViewStates.Gone;
                }
            }
            #endregion
        }
        #endregion
    }
}
