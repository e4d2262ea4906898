/*
 * Fills each order row with the OrderDetail at its position, in the same way as the event list.
 * list_item2 is inflated only when no recycled view is given, and a ViewHolder filled once per
 * inflation is kept in the view's Tag. Bind then writes participant, event, pay date and sum into
 * the holder's four text views.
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
    /// Rows of the latest orders: participant, event, pay date and sum.
    /// </summary>
    internal class OrdersAdapter : BaseAdapter<OrderDetail>
    {
        private readonly WeakReference _context;
        /// <summary>
        /// The caller's list itself, not a copy; Count and the indexer read it directly.
        /// </summary>
        private readonly List<OrderDetail> _items;

        #region Constructor
        public OrdersAdapter(Activity context, List<OrderDetail> list)
        {
            _items = list;
            // A weak reference, so the adapter does not keep the activity alive; it is read only
            // when a new row is inflated.
            _context = new WeakReference(context, false);
        }
        #endregion

        #region Consumer methods
        /// <summary>
        /// The id is the position, so it changes when orders before it are added or removed.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            // Only a brand-new view gets inflated and given a holder; a recycled one already
            // carries its holder in Tag.
            if (convertView == null)
            {
                //instantiate a new row-layout
                view = (_context.Target as Activity).LayoutInflater.Inflate(Resource.Layout.list_item2, parent, false);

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
            holder.Bind(data);

            return view;
        }
        #endregion

        #region Public properties
        public override int Count
        {
            get { return _items.Count; }
        }

        public override OrderDetail this[int position]
        {
            get { return _items[position]; }
        }
        #endregion

        /// <summary>
        /// A Java.Lang.Object subclass so it can sit in View.Tag; it holds only the four views, no
        /// order data.
        /// </summary>
        class ViewHolder : Java.Lang.Object
        {
            private TextView _txtView1;
            private TextView _txtView2;
            private TextView _txtView3;
            private TextView _txtView4;

            public void Init(View view)
            {
                _txtView1 = view.FindViewById<TextView>(Resource.Id.textView1_row);
                _txtView2 = view.FindViewById<TextView>(Resource.Id.textView2_row);
                _txtView3 = view.FindViewById<TextView>(Resource.Id.textView3_row);
                _txtView4 = view.FindViewById<TextView>(Resource.Id.textView4_row);
            }

            /// <summary>
            /// Overwrites all four fields on every call, so a recycled row keeps nothing from the
            /// order it showed before.
            /// </summary>
            public void Bind(OrderDetail data)
            {
                _txtView1.SetText(data.ParticipantName, TextView.BufferType.Normal);
                _txtView2.SetText(data.EventName, TextView.BufferType.Normal);
                // Both the pay date and the sum are formatted with the order's own Currency from
                // the reply, so orders in different currencies can share one list.
                _txtView3.SetText(data.PayDate.ToCultureDate(ApplicationManager.Instance.CurrentCulture, data.Currency), TextView.BufferType.Normal);
                _txtView4.SetText(data.Sum.ToCulturePrice(data.Currency), TextView.BufferType.Normal);
            }
        }
    }
}
