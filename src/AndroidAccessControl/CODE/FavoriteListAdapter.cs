/*
 * Renders favourite events as rows with the event name, scheduled date, club name, a
 * registered-count badge and a notification image. GetView inflates a row only when no recycled
 * view is given and stores a ViewHolder in its Tag. Bind then refreshes every widget, including
 * hiding the badge or the image, so a reused row carries nothing over from its earlier item.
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

namespace AndroidAccessControl.CODE
{
    internal class FavoriteListAdapter : BaseAdapter<FavoriteEvent>
    {
        private readonly WeakReference _context;
        private readonly List<FavoriteEvent> _items;

        #region Constructor
        public FavoriteListAdapter(Activity context, List<FavoriteEvent> list)
        {
            _items = list;
            // Weak reference so the list does not hold the activity; it must still be alive when
            // new rows are inflated.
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
            var view = convertView;

            if (convertView == null)
            {
                view = (_context.Target as Activity).LayoutInflater.Inflate(Resource.Layout.list_item3, parent, false);
                //instantiate a new ViewHolder. Go fetch the ImageView widgets
                var vh = new ViewHolder();

                vh.Init(view);

                //remember stuff about the ViewHolder 
                view.Tag = vh;
            }


            //fetch the data

            var data = _items[position];
            // Valid because every row from this adapter gets its holder in the branch above.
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

        public override FavoriteEvent this[int position]
        {
            get { return _items[position]; }
        }
        #endregion

        #region Inner classes
        /// <summary>
        /// Caches the row's widgets so FindViewById runs once per inflated row rather than on every
        /// bind.
        /// </summary>
        class ViewHolder : Java.Lang.Object
        {
            private TextView _txtView1;
            private TextView _txtView2;
            private TextView _txtView3;
            private TextView _txtViewRegistered;
            private ImageView _img;

            #region Public methods


            public void Init(View view)
            {
                _txtView1 = view.FindViewById<TextView>(Resource.Id.textView1_row);
                _txtView2 = view.FindViewById<TextView>(Resource.Id.textView2_row);
                _txtView3 = view.FindViewById<TextView>(Resource.Id.textView3_row);
                _txtViewRegistered = view.FindViewById<TextView>(Resource.Id.txtBarcodeScanned);
                _img = view.FindViewById<ImageView>(Resource.Id.img);
                // The Center scale type shows the notification drawable at its own size without
                // scaling.
                _img.SetScaleType(ImageView.ScaleType.Center);

            }

            public void Bind(FavoriteEvent data)
            {
                _txtView1.Text = data.EventName;
                // Schedule dates carry no currency, so Currency.NONE is passed to the shared
                // formatter.
                _txtView2.Text = data.Schedule.ToCultureDate(ApplicationManager.Instance.CurrentCulture, Currency.NONE);
                _txtView3.Text = data.ClubName;

                // A count of 0 or less hides the badge entirely; a count of 3 shows "3".
                if (data.RegisteredCount > 0)
                {
                    _txtViewRegistered.Visibility = ViewStates.Visible;
                    _txtViewRegistered.Text = data.RegisteredCount.ToString();
                }
                else
                {
                    _txtViewRegistered.Visibility = ViewStates.Gone;
                }

                // Any positive notification count shows the same image; the number itself is not
                // displayed.
                if (data.Notifications > 0)
                {

                    _img.SetImageResource(Resource.Drawable.notification_bg);
                    _img.Visibility = ViewStates.Visible;
                }
                else
                {
                    _img.Visibility = ViewStates.Gone;
                }

            }
            #endregion
        }
        #endregion
    }
}
