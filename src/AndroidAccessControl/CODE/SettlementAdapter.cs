/*
 * Binds a list of Settlement items to rows showing date, reference, gross, net and account, each
 * with a title label. Each row's TextViews are looked up once by a ViewHolder kept in the row's
 * Tag and rebound on reuse. The activity is held only weakly, so the adapter does not keep it
 * alive. Every row is disabled, making the list display-only, and an item's id is its position.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using VelviRio.Shared;

namespace AndroidAccessControl.CODE
{
    class SettlementAdapter : BaseAdapter<Settlement>
    {
        private List<Settlement> _items;

        /// <summary>
        /// Weak, so the adapter does not keep the activity alive. Inflating rows and reading title
        /// strings work only while the activity still exists.
        /// </summary>
        private WeakReference<Activity> _parent;

        public SettlementAdapter(Android.App.Activity parent, List<Settlement> list)
        {
            _items = list;
            _parent = new WeakReference<Activity>(parent);
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// After this, Count reports 0.
        /// </summary>
        public void Clean()
        {
            _items = null;
        }

        /// <summary>
        /// Together with IsEnabled returning false, rows cannot be selected or clicked.
        /// </summary>
        public override bool AreAllItemsEnabled()
        {
            return false;
        }

        public override bool IsEnabled(int position)
        {
            return false;
        }

        /// <summary>
        /// Derives from Java.Lang.Object because View.Tag only holds Java objects. It caches the
        /// row's TextView lookups.
        /// </summary>
        private class ViewHolder : Java.Lang.Object
        {
            private Settlement _data;
            private WeakReference<Activity> _context;

            TextView _txtViewDate;
            TextView _txtViewTitle;

            TextView _txtViewNetTitle;
            TextView _txtViewNetValue;

            TextView _txtViewGrossTitle;
            TextView _txtViewGrossValue;

            TextView _txtViewAccountTitle;
            TextView _txtViewAccountValue;

            public void Init(View view, WeakReference<Activity> context)
            {
                this._context = context;
                _txtViewDate = view.FindViewById<TextView>(Resource.Id.txtViewDate);
                _txtViewTitle = view.FindViewById<TextView>(Resource.Id.txtViewTitle);

                _txtViewGrossTitle = view.FindViewById<TextView>(Resource.Id.txtViewGrossTitle);
                _txtViewGrossValue = view.FindViewById<TextView>(Resource.Id.txtViewGrossValue);

                _txtViewNetTitle = view.FindViewById<TextView>(Resource.Id.txtViewNetTitle);
                _txtViewNetValue = view.FindViewById<TextView>(Resource.Id.txtViewNetValue);

                _txtViewAccountTitle = view.FindViewById<TextView>(Resource.Id.txtViewAccountTitle);
                _txtViewAccountValue = view.FindViewById<TextView>(Resource.Id.txtViewAccountValue);

            }

            /// <summary>
            /// Values are rewritten on every bind, since recycled rows still show the previous
            /// item. The date uses Currency.NONE, and both amounts use the app's currency setting
            /// rather than a per-settlement one. The title labels are set only while the activity
            /// is alive.
            /// </summary>
            public void Bind(Settlement data)
            {
                _data = data;

                _txtViewDate.SetText(data.Date.ToCultureDate(ApplicationManager.Instance.CurrentCulture, Currency.NONE), TextView.BufferType.Normal);
                _txtViewTitle.SetText(data.Reference, TextView.BufferType.Normal);
                _txtViewGrossValue.SetText(data.Gross.ToCulturePrice(SettingsManager.Instance.Currency), TextView.BufferType.Normal);
                _txtViewNetValue.SetText(data.Net.ToCulturePrice(SettingsManager.Instance.Currency), TextView.BufferType.Normal);
                _txtViewAccountValue.SetText(data.Account, TextView.BufferType.Normal);

                Activity context;
                if (_context.TryGetTarget(out context))
                {
                    _txtViewGrossTitle.SetText(context.Resources.GetString(Resource.String.order_gross), TextView.BufferType.Normal);
                    _txtViewNetTitle.SetText(context.Resources.GetString(Resource.String.order_net), TextView.BufferType.Normal);
                    _txtViewAccountTitle.SetText(context.Resources.GetString(Resource.String.account), TextView.BufferType.Normal);
                }

            }
        }

        public override int Count
        {
            get
            {
                if (_items == null)
                    return 0;
                return _items.Count;
            }
        }

        public override Settlement this[int position]
        {
            get
            {
                return _items[position];
            }
        }

        // Create a new row.
        public override View GetView(int position, View convertView, ViewGroup parent)
        {

            View rowView = convertView; // re-use an existing view, if one is available
            // A new row and holder are made only when no recycled view is given and the activity
            // still exists.
            if (convertView == null && this._parent.TryGetTarget(out Activity context))
            {
                // otherwise create a new one
                rowView = context.LayoutInflater.Inflate(Resource.Layout.row_settlement, parent, false);
                ViewHolder viewHolder = new ViewHolder();
                viewHolder.Init(rowView, _parent);
                rowView.Tag = viewHolder;
            }

            Settlement data = _items[position];

            // A recycled row already carries its holder in Tag, so no view lookup is repeated.
            ViewHolder view = (ViewHolder)rowView.Tag;
            view.Bind(data);

            return rowView;
        }
    }
}
