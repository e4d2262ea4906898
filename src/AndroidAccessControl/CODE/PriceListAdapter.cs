/*
 * Shows each PriceGroup's Name as a single line of list_item1, the same row layout the participant
 * detail rows use.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using VelviRio.Shared;

namespace AndroidAccessControl.CODE
{
    internal class PriceListAdapter : BaseAdapter<PriceGroup>
    {
        /// <summary>
        /// Weakly held activity, read only when a new row must be inflated.
        /// </summary>
        private readonly WeakReference _context;
        private readonly List<PriceGroup> _items;

        #region Constructor
        public PriceListAdapter(Activity context, List<PriceGroup> list)
        {
            _items = list;
            _context = new WeakReference(context, false);
        }
        #endregion

        #region Consumer methods
        /// <summary>
        /// The id is simply the position.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = _items[position];
            var view = convertView;

            if (convertView == null)
            {
                view = (_context.Target as Activity).LayoutInflater.Inflate(Resource.Layout.list_item1, parent, false);
            }

            // There is no ViewHolder here: text1 is looked up on every call, recycled rows
            // included, and its text is replaced. The text colour is never set.
            var Text1 = view.FindViewById(Resource.Id.text1) as TextView;
            Text1.SetText(item.Name, TextView.BufferType.Normal);

            return view;
        }
        #endregion

        #region Public properties
        public override int Count
        {
            get { return _items.Count; }
        }

        public override PriceGroup this[int position]
        {
            get { return _items[position]; }
        }
        #endregion
    }
}
