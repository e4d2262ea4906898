/*
 * Binds barcode search results to rows showing the participant name, the price-category name, the
 * order date and either a status line or order ids. When editing is allowed, each row also gets a
 * round button that toggles the participant between OK and CheckedIn through ParticipantService. A
 * successful toggle updates the bound item, the button icon and the status text in place, then
 * raises ApplicationManager's check-in notification. The adapter hands its shared settings (price
 * names, icons, edit flag, event ids) to each new row's ViewHolder once, when the row is inflated,
 * and Bind later swaps only the item.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using VelviRio.Shared;
using Java.Lang;
using Console = System.Console;

namespace AndroidAccessControl.CODE
{
    internal class SearchListAdapter : BaseAdapter<BarCodeDetail>
    {
        private readonly WeakReference _context;
        private readonly List<BarCodeDetail> _items;

        /// <summary>
        /// Loaded only when editing is allowed; otherwise both stay null and the toggle button is
        /// hidden.
        /// </summary>
        private readonly Drawable _iconGreen, _iconRed;

        private Dictionary<int, string> _priceNames;
        private bool _allowEdit;

        /// <summary>
        /// Passed unchanged to ChangeSingleEntryStatus on every toggle.
        /// </summary>
        private string _eventIDs;
        #region Constructor
        public SearchListAdapter(Activity context, List<BarCodeDetail> list, Dictionary<int, string> priceNames, string eventIDs, bool allowEdit)
        {
            _items = list;
            _allowEdit = allowEdit;
            _eventIDs = eventIDs;
            _priceNames = priceNames;
            _context = new WeakReference(context, false);

            // The icons are fetched once here and shared by all rows.
            if (allowEdit)
            {
                _iconGreen = context.Resources.GetDrawable(Resource.Drawable.greencircle_bg);
                _iconRed = context.Resources.GetDrawable(Resource.Drawable.redcircle_bg);
            }
        }
        #endregion Constructor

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
                //instantiate a new row-layout
                view = (_context.Target as Activity).LayoutInflater.Inflate(Resource.Layout.list_item5, parent, false);

                //instantiate a new ViewHolder. Go fetch the ImageView widgets
                var vh = new ViewHolder();

                // Settings reach the holder only when a row is created; recycled rows keep the
                // values they were given at that moment.
                vh.Init(view, _priceNames, _iconGreen, _iconRed, _allowEdit, _eventIDs);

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
        class ViewHolder : Java.Lang.Object
        {
            private TextView _txtView1;
            private TextView _txtView2;
            private TextView _txtView3;
            private TextView _txtView4;
            private ImageButton _imgSwitch;
            private Drawable _iconGreen, _iconRed;

            private string _eventIDs;

            private BarCodeDetail _data;
            private Dictionary<int, string> _priceNames;
            private bool _allowEdit;
            /// <summary>
            /// Sets up a row once: caches the widgets and shared settings and, in edit mode, wires
            /// the toggle handler.
            /// </summary>
            public void Init(View view, Dictionary<int, string> priceNames, Drawable imgGreen, Drawable imgRed, bool allowEdit, string eventIDs)
            {
                _allowEdit = allowEdit;
                _eventIDs = eventIDs;
                _priceNames = priceNames;
                _txtView1 = view.FindViewById<TextView>(Resource.Id.textView1_row);
                _txtView2 = view.FindViewById<TextView>(Resource.Id.textView2_row);
                _txtView3 = view.FindViewById<TextView>(Resource.Id.textView3_row);
                _txtView4 = view.FindViewById<TextView>(Resource.Id.textView4_row);
                _imgSwitch = view.FindViewById<ImageButton>(Resource.Id.imgSwitch);
                // Not focusable, so the button inside the row does not take focus from the list
                // item and block row clicks.
                _imgSwitch.Focusable = false;
                _imgSwitch.SetBackgroundDrawable(null);
                _iconGreen = imgGreen;
                _iconRed = imgRed;
                
                // Read-only rows hide the button and skip the click wiring entirely.
                if (!_allowEdit)
                {
                    _imgSwitch.Visibility = ViewStates.Gone;
                    return;
                }
                
                // The handler is attached through WeakEventManager with add and remove delegates.
                // It reads _data at click time, so it acts on the item most recently bound to this
                // row.
                WeakEventManager.SetAnyHandler(this,
                    e => _imgSwitch.Click += e, e => _imgSwitch.Click -= e,
                    async (s, e) =>
                    {

                        // The action is chosen from the current status: OK means check in, and any
                        // other status asks to check out (checkin false).
                        var checkin = _data.Status == BarcodeStatus.OK;

                        // The item and icon change only after the server confirms; on failure
                        // nothing in the row changes.
                        var resp = await ParticipantService.Instance.ChangeSingleEntryStatus(_data.OrderDetailID, checkin, eventIDs);
                        if (resp.IsSuccess)
                        {
                            // On success, status OK becomes CheckedIn and gets the current time;
                            // CheckedIn becomes OK and keeps its old CheckInDate.
                            _data.Status = checkin ? BarcodeStatus.CheckedIn : BarcodeStatus.OK;

                            if (checkin)
                            {
                                _data.CheckInDate = DateTime.Now;
                            }
                            var txtToast = string.Empty;

                            if (checkin)
                            {
                                txtToast = string.Format(Android.App.Application.Context.Resources.GetString(Resource.String.str_successfully_checked_in), _data.ParticipantName);
                                Util.PlaySound(Android.App.Application.Context, Resource.Raw.suksess);
                            }
                            else
                            {
                                txtToast = string.Format(Android.App.Application.Context.Resources.GetString(Resource.String.str_checked_out),_data.ParticipantName);
                                Util.PlaySound(Android.App.Application.Context, Resource.Raw.feil);
                            }

                            Util.ShowToast(txtToast, false);
                            // Green marks checked in and red marks not checked in, matching the
                            // icons Bind chooses.
                            _imgSwitch.SetImageDrawable(checkin ? _iconGreen : _iconRed);
                            SetStatus();
                            // Lets any subscribers to OnCheckingChangeEvent react to the change.
                            ApplicationManager.Instance.NotifyCheckInEvent();
                        }
                    }
                );
            }

            /// <summary>
            /// The text comes from Util.GetDetailStatusText; the color is primary for OK, green for
            /// CheckedIn and red for any other status.
            /// </summary>
            private void SetStatus()
            {
                _txtView4.SetText(Util.GetDetailStatusText(_data, Android.App.Application.Context), TextView.BufferType.Normal);

                switch (_data.Status)
                {
                    case BarcodeStatus.OK:
                        _txtView4.SetTextColor(Resource.Color.colorPrimary.ToColor());
                        break;
                    case BarcodeStatus.CheckedIn:
                        _txtView4.SetTextColor(Resource.Color.green.ToColor());
                        break;
                    default:
                        _txtView4.SetTextColor(Resource.Color.red.ToColor());
                        break;
                }
            }

            public void Bind(BarCodeDetail data)
            {
                _data = data;
                var tmpName = data.ParticipantName;

                // Uses last name, comma, first name when a first name exists, else the single
                // ParticipantName field.
                if (!string.IsNullOrWhiteSpace(data.FirstName))
                {
                    tmpName = data.LastName + ", " + data.FirstName;
                }

                _txtView1.SetText(tmpName, TextView.BufferType.Normal);
                // Throws KeyNotFoundException if the item's PriceID is missing from the price
                // names.
                _txtView2.SetText(_priceNames[data.PriceID], TextView.BufferType.Normal);
                _txtView3.SetText(data.OrderDate.ToCultureDate(ApplicationManager.Instance.CurrentCulture, _data.Currency), TextView.BufferType.Normal);

                if (_allowEdit)
                {
                    SetStatus();
                }
                else
                {
                    // Without edit rights, the fourth line shows the order id and order-detail id
                    // instead of a status.
                    _txtView4.SetText($"ordre: {data.OrderID} detalj: {data.OrderDetailID}", TextView.BufferType.Normal);
                }

                if (!_allowEdit)
                    return;

                // Red means not yet checked in and green means checked in; other statuses get no
                // icon.
                switch (data.Status)
                {
                    case BarcodeStatus.OK:
                        _imgSwitch.SetImageDrawable(_iconRed);
                        break;
                    case BarcodeStatus.CheckedIn:
                        _imgSwitch.SetImageDrawable(_iconGreen);

                        break;
                    default:
                        _imgSwitch.SetImageDrawable(null);
                        break;
                }

            }
        }

    }
}
