/*
 * Shows one participant's barcode detail as a list of labelled rows and, in access-control mode,
 * lets the user check that detail in or out. OnCreate takes the detail from ApplicationManager:
 * the last scanned one when the "fromscanner" extra is set, otherwise the last one picked from a
 * list. It sets the button from the detail's status and draws the rows at once. It then asks the
 * participant service for extra attendee fields and redraws when they arrive. A successful
 * check-in or check-out changes the detail's status, redraws the button and rows, and notifies
 * ApplicationManager.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Text.Method;
using Android.Views;
using AndroidAccessControl.CODE;
using VelviRio.Shared;
using System;
using System.Collections.Generic;
using Android.Views.InputMethods;
using Android.Support.Design.Widget;
using Android.Widget;
using Android.Runtime;
using Android.Provider;
using Android.Graphics;
using Android.Graphics.Drawables;
using Java.Util.Concurrent;
using Android.Util;

namespace AndroidAccessControl
{
    [Activity(Label = "@string/page_title_participant", Icon = "@drawable/action_icon", ParentActivity = typeof(SearchActivity))]
    public class Participant : AppCompatActivity
    {
        /// <summary>
        /// Taken from ApplicationManager in OnCreate; when it is null the activity builds no list
        /// and sends no request.
        /// </summary>
        private BarCodeDetail _detail;
        private Button _actionButton;
        /// <summary>
        /// Decides both which stored detail is shown and which screen the menu navigation returns
        /// to.
        /// </summary>
        private bool _fromScanner;
        /// <summary>
        /// Controls whether the check-in container and the status row appear.
        /// </summary>
        private bool _accessControl;
        /// <summary>
        /// When set, check-in and check-out are limited to this detail's own event id instead of
        /// the configured multi-event ids.
        /// </summary>
        private bool _singleEvent;
        /// <summary>
        /// Extra key/value pairs from GetAttendeeDetails; null until that call succeeds, and while
        /// null the list simply has no extra rows.
        /// </summary>
        private List<AttendeeDetail> _details;
        private ListView _listView;
        /// <summary>
        /// Replaced rather than updated on every change; SetAdapter disposes the previous one
        /// first.
        /// </summary>
        private AttendeeDetailListAdapter _adapter;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            ApplicationManager.SetupLanguage(this.BaseContext);

            SetContentView(Resource.Layout.activity_participant);

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            // Missing extras default to false. ParticipantsActivity passes none of these three, so
            // when opened from there this screen runs in non-scanner, non-access-control mode and
            // reads LastBarcodeDetail.
            _fromScanner = Intent.GetBooleanExtra("fromscanner", false);
            _accessControl = Intent.GetBooleanExtra("accesscontrol", false);
            _singleEvent = Intent.GetBooleanExtra("singleEvent", false);


            if (_fromScanner)
            {
                _detail = ApplicationManager.Instance.LastScannedBarcodeDetail;
            }
            else
            {
                _detail = ApplicationManager.Instance.LastBarcodeDetail;
            }


            // The button is looked up before the null check below, so OnResume and OnPause can
            // attach and detach its handler even when OnCreate returns early.
            _actionButton = FindViewById<Button>(Resource.Id.btnOK);

            if (_accessControl == false)
            {
                var checkinContainer = FindViewById<FrameLayout>(Resource.Id.checkInContainer);
                checkinContainer.Visibility = ViewStates.Gone;
            }

            // With no stored detail the activity returns before the list is set up and before any
            // request is sent, so the screen shows no details and the action button stays off.
            if (_detail == null)
            {
                _actionButton.Enabled = false;
                return;
            }

            _listView = FindViewById<ListView>(Resource.Id.participantListView);
            _listView.Divider = null;
            _listView.DividerHeight = 0;
            // SetStatus sets the button's text and enabled state; SetAdapter builds the rows and,
            // in access-control mode, also sets the button's background.
            SetStatus();
            SetAdapter();

            // Not awaited, so the first list has only the base rows; the attendee fields are added
            // when the reply comes.
            GetDetails();
        }

        protected override void OnResume()
        {
            base.OnResume();
            _actionButton.Click += OnActionButtonClick;
        }

        protected override void OnPause()
        {
            base.OnPause();
            _actionButton.Click -= OnActionButtonClick;
        }

        /// <summary>
        /// The direction comes from the current status: OK means check in, any other status means
        /// check out. SetStatus disables the button for statuses other than OK and CheckedIn, so a
        /// click is a check-in from OK or a check-out from CheckedIn.
        /// </summary>
        private async void OnActionButtonClick(object sender, EventArgs e)
        {
            // Event scope for the request: the configured multi-event id string, or only this
            // detail's event id when the screen was opened for a single event.
            var multiEventIds = SettingsManager.Instance.MultiEventIds;

            if (_singleEvent)
                multiEventIds = _detail.EventId.ToString();

            var checkIn = _detail.Status == BarcodeStatus.OK;
            var response = await ParticipantService.Instance.ChangeSingleEntryStatus(_detail.OrderDetailID, checkIn, multiEventIds);

            // On success the local detail is updated without reloading from the server:
            // CheckInDate gets the device time only on check-in, and Status flips between
            // CheckedIn and OK.
            if (response.IsSuccess)
            {
                string msg = string.Empty;
                if (checkIn)
                {
                    _detail.CheckInDate = DateTime.Now;
                    msg = string.Format(Application.Context.Resources.GetString(Resource.String.message_checkin_success), _detail.ParticipantName);
                    Util.PlaySound(Application.Context, Resource.Raw.checkedIn);
                }
                else
                {
                    msg = string.Format(Application.Context.Resources.GetString(Resource.String.message_checkout_success), _detail.ParticipantName);
                    Util.PlaySound(this, Resource.Raw.checkedOut);
                }
                Util.ShowToast(msg, false);

                _detail.Status = checkIn ? BarcodeStatus.CheckedIn : BarcodeStatus.OK;
                // Redraws the button text and rebuilds the rows, so the status row's text and
                // colour and the button background follow the new status.
                SetStatus();
                SetAdapter();

                // SearchActivity subscribes RefreshList to ApplicationManager's check-in change
                // event.
                ApplicationManager.Instance.NotifyCheckInEvent();
            }
            else
            {
                // On failure the status, button and rows stay unchanged.
                Util.ShowAlert(this, Resource.String.msg_error_title, Resource.String.msg_error_api);
            }
        }

        /// <summary>
        /// Every menu item, including the Up arrow, is handled the same way and always returns
        /// true: back to CameraActivity when the detail came from a scan, otherwise to
        /// SearchActivity, with ClearTop set on the intent.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (_fromScanner)
            {
                var intent = new Intent(this, typeof(CameraActivity));
                intent.AddFlags(ActivityFlags.ClearTop);
                StartActivity(intent);
                return true;
            }

            var intent2 = new Intent(this, typeof(SearchActivity));
            intent2.AddFlags(ActivityFlags.ClearTop);
            StartActivity(intent2);

            return true;
        }

        /// <summary>
        /// Passes the order detail id and two localized resource strings; on failure nothing is
        /// shown and _details keeps its previous value.
        /// </summary>
        private async void GetDetails()
        {
            var response = await ParticipantService.Instance.GetAttendeeDetails(_detail.OrderDetailID, Application.Context.Resources.GetString(Resource.String.defaultcheckoutturkish), Application.Context.Resources.GetString(Resource.String.str_no));
            if (response.IsSuccess)
            {
                _details = response.Details;
                SetAdapter();
            }
        }

        /// <summary>
        /// Builds the flat row list for AttendeeDetailListAdapter, where each field is a header row
        /// followed by a value row. Example: in access-control mode with two attendee fields that
        /// is 2 (name) + 2 (status) + 8 (date, reference, price, quantity) + 4 = 16 rows.
        /// </summary>
        private List<ParticipantDetail> GetDetailContent(BarCodeDetail data)
        {
            var dataContent = new List<ParticipantDetail>();

            dataContent.Add(new ParticipantDetail { IsHeader = true, Text = Resources.GetString(Resource.String.detail_attendee) });
            dataContent.Add(new ParticipantDetail { Text = data.ParticipantName });

            if (_accessControl)
            {
                dataContent.Add(new ParticipantDetail { IsHeader = true, Text = Resources.GetString(Resource.String.detail_status) });

                var statusData = new ParticipantDetail { Text = Util.GetDetailStatusText(_detail, this), Status = data.Status };
                // Besides the row colour, this switch sets the action button's background, so the
                // background changes only in access-control mode, where the check-in container is
                // visible.
                switch (_detail.Status)
                {
                    case BarcodeStatus.OK:
                        statusData.TextColor = Resources.GetColor(Resource.Color.status_ok);
                        _actionButton.SetBackgroundResource(Resource.Drawable.checkin);
                        break;
                    case BarcodeStatus.CheckedIn:
                        statusData.TextColor = Resources.GetColor(Resource.Color.status_checkedin);
                        _actionButton.SetBackgroundResource(Resource.Drawable.checkout);
                        break;
                    default:
                        statusData.TextColor = Resources.GetColor(Resource.Color.status_error);
                        _actionButton.SetBackgroundResource(Android.Resource.Drawable.ButtonDefault);
                        break;
                }

                dataContent.Add(statusData);
            }

            dataContent.Add(new ParticipantDetail { IsHeader = true, Text = Resources.GetString(Resource.String.detail_orderdate) });
            // The order date is formatted with the current culture and the detail's currency.
            dataContent.Add(new ParticipantDetail { Text = _detail.OrderDate.ToCultureDate(ApplicationManager.Instance.CurrentCulture, _detail.Currency) });

            dataContent.Add(new ParticipantDetail { IsHeader = true, Text = Resources.GetString(Resource.String.detail_reference) });
            dataContent.Add(new ParticipantDetail { Text = _detail.OrderDetailID.ToString() });

            dataContent.Add(new ParticipantDetail { IsHeader = true, Text = Resources.GetString(Resource.String.detail_productprice) });
            dataContent.Add(new ParticipantDetail { Text = data.Price.ToCulturePrice(data.Currency) });

            dataContent.Add(new ParticipantDetail { IsHeader = true, Text = Resources.GetString(Resource.String.detail_quantity) });
            dataContent.Add(new ParticipantDetail { Text = data.Quantity.ToString() });

            // Attendee fields are appended in the order the service returned them, each key
            // becoming a header row.
            if (_details != null)
            {
                foreach (var attend in _details)
                {
                    dataContent.Add(new ParticipantDetail { IsHeader = true, Text = attend.Key });
                    dataContent.Add(new ParticipantDetail { Text = attend.Value });
                }
            }

            return dataContent;
        }

        /// <summary>
        /// Disposes the previous adapter before creating a new one. It needs _listView, which
        /// exists only when _detail was not null in OnCreate.
        /// </summary>
        private void SetAdapter()
        {
            if (_adapter != null)
            {
                _adapter.Dispose();
                _adapter = null;
            }


            var dataContent = GetDetailContent(_detail);
            _adapter = new AttendeeDetailListAdapter(this, dataContent);

            _listView.Adapter = _adapter;
        }

        /// <summary>
        /// OK gives the check-in label, CheckedIn the check-out label, and anything else the error
        /// label with the button disabled; the early return keeps the final Enabled = true from
        /// re-enabling it.
        /// </summary>
        private void SetStatus()
        {
            if (_detail.Status == BarcodeStatus.CheckedIn)
            {
                _actionButton.Text = Resources.GetString(Resource.String.btn_checkout);
            }
            else if (_detail.Status == BarcodeStatus.OK)
            {
                _actionButton.Text = Resources.GetString(Resource.String.btn_checkin);
            }
            else
            {
                _actionButton.Text = Resources.GetString(Resource.String.btn_error_error_has_occurred);
                _actionButton.Enabled = false;
                return;
            }

            _actionButton.Enabled = true;
        }
    }

    /// <summary>
    /// One row of the details list: header rows carry only Text, while value rows may also carry a
    /// colour and a status.
    /// </summary>
    public class ParticipantDetail
    {
        public bool IsHeader { get; set; }
        public string Text { get; set; }
        public Android.Graphics.Color TextColor { get; set; }
        public BarcodeStatus Status { get; set; }

        public ParticipantDetail()
        {
            // Status starts as None, so rows other than the status row still hold a defined value.
            this.Status = BarcodeStatus.None;
        }
    }
}
