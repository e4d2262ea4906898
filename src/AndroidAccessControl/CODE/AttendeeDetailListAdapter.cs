using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using VelviRio.Shared;

namespace AndroidAccessControl.CODE
{
    /// <summary>
    /// Rows of the participant screen: headers in the primary colour, the status row in its own
    /// colour, other values in the text colour.
    /// </summary>
    internal class AttendeeDetailListAdapter : BaseAdapter<ParticipantDetail>
    {
        private readonly WeakReference _context;
        private readonly List<ParticipantDetail> _items;

        #region Constructor
        public AttendeeDetailListAdapter(Activity context, List<ParticipantDetail> list)
        {
            _items = list;
            _context = new WeakReference(context, false);
        }
        #endregion

        #region Consumer methods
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

            var Text1 = view.FindViewById(Resource.Id.text1) as TextView;
            Text1.SetText(item.Text, TextView.BufferType.Normal);

            // Set on every row, because a recycled row keeps the colour of the row it showed.
            if (item.IsHeader)
                Text1.SetTextColor(Resource.Color.colorPrimary.ToColor());
            else if (item.Status != BarcodeStatus.None)
                Text1.SetTextColor(item.TextColor);
            else
                Text1.SetTextColor(Resource.Color.text.ToColor());

            return view;
        }
        #endregion

        #region Public properties
        public override int Count
        {
            get { return _items.Count; }
        }

        public override ParticipantDetail this[int position]
        {
            get { return _items[position]; }
        }
        #endregion
    }
}
