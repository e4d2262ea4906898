/*
 * Adapts the selected-event list into rows that show only each event's name in the shared
 * list_item3 layout. Each new row gets a ViewHolder in its Tag that caches the text1 view once.
 * GetView then binds the item at the given position into it, for new and recycled rows alike.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using VelviRio.Shared;
using Java.Lang;

namespace AndroidAccessControl
{
    public class MultiEventAdapter : BaseAdapter<SelectedEvent>
    {
        private readonly WeakReference _context;
        private readonly List<SelectedEvent> _items;

        #region Constructor
        public MultiEventAdapter(Activity context, List<SelectedEvent> list)
        {
            _items = list;
            // Weak so the adapter does not keep the activity alive; the activity is needed when a
            // row is inflated.
            _context = new WeakReference(context);
        }
        #endregion

        #region Consumer methods
        /// <summary>
        /// Position doubles as id; the activity looks items up by position in its own list, not by
        /// id.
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
            // The cast holds because every row this adapter inflates gets its holder above.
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

        public override SelectedEvent this[int position]
        {
            get { return _items[position]; }
        }
        #endregion

        #region Inner classes
        class ViewHolder : Java.Lang.Object
        {
            private TextView _txtView1;
            private TextView _txtView2;
            private TextView _txtView3;
            private TextView _txtViewRegistered;
            private ImageView _img;

            #region Public methods


            /// <summary>
            /// Only the text1 view is looked up, matching Bind, which sets only the event name.
            /// </summary>
            public void Init(View view)
            {
                _txtView1 = view.FindViewById<TextView>(Resource.Id.text1);

            }

            public void Bind(SelectedEvent data)
            {
                _txtView1.Text = data.EventName;

            }
            #endregion
        }
        #endregion
    }
}
