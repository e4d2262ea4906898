/*
 * Shows the Domains collection of a DomainList as one-line rows, each giving a domain's AffName in
 * dark slate gray. Unlike the activity-based adapters, it inflates through
 * LayoutInflater.FromContext, so any Context works. Count and the indexer read the same Domains
 * list, which must not be null.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using VelviRio.Shared;

namespace AndroidAccessControl.CODE
{
    internal class DomainListAdapter : BaseAdapter<Domain>
    {
        private readonly WeakReference _context;
        private readonly DomainList _items;

        #region Constructor

        public DomainListAdapter(Context context, DomainList list)
        {
            _items = list;
            // Held weakly; the context is only needed when a new row is inflated.
            _context = new WeakReference(context);
        }

        #endregion

        #region Consumer methods

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = _items.Domains[position];
            var view = convertView;

            if (convertView == null)
                view = Android.Views.LayoutInflater.FromContext(_context.Target as Context).Inflate(AndroidAccessControl.Resource.Layout.list_item3, parent, false);

            var Text1 = view.FindViewById(Resource.Id.text1) as TextView;

            // The color is set on every bind, so recycled rows keep the same look.
            Text1.SetTextColor(Color.DarkSlateGray);
            Text1.SetText(item.AffName, TextView.BufferType.Normal);

            return view;
        }

        #endregion

        #region Public properties

        public override int Count
        {
            get { return _items.Domains.Count; }
        }

        public override Domain this[int position]
        {
            get { return _items.Domains[position]; }
        }
        #endregion
    }
}
