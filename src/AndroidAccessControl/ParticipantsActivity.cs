/*
 * Lists every line of a single scanned order and checks the whole order in or out at once.
 * OnCreate uses the result the scanner already stored in ApplicationManager, or otherwise verifies
 * the "barcode" extra with the participant service. Either way, LoadList sets the two buttons from
 * the order status and fills the list. Tapping a line stores it as ApplicationManager's last
 * barcode detail and opens the Participant screen, which reads it from there. Handlers are
 * attached in OnResume and removed in OnPause.
 */
using Android.App;
using Android.OS;
using AndroidAccessControl.CODE;
using VelviRio.Shared;
using System;
using System.Linq;

namespace AndroidAccessControl
{
    [Activity(Label = "@string/page_title_participants", Icon = "@drawable/action_icon")]
    public class ParticipantsActivity : Android.Support.V7.App.AppCompatActivity
    {
        /// <summary>
        /// Used only when no scanned result is stored in ApplicationManager.
        /// </summary>
        private string _barcode;
        private Android.Widget.ListView _listView;
        private Android.Widget.Button _checkinButton;
        private Android.Widget.Button _checkoutButton;
        /// <summary>
        /// The order being shown, holding its lines, price groups and overall status; it gets its
        /// value just before LoadList runs.
        /// </summary>
        private BarcodeResult _dataContent;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            ApplicationManager.SetupLanguage(this.BaseContext);

            SetContentView(Resource.Layout.activity_participants);

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            toolbar.SetTitle(Resource.String.page_title_participants);

            _listView = FindViewById<Android.Widget.ListView>(Resource.Id.searchListView);
            _checkinButton = FindViewById<Android.Widget.Button>(Resource.Id.btnOK);
            _checkoutButton = FindViewById<Android.Widget.Button>(Resource.Id.btnOk2);

            _barcode = Intent.GetStringExtra("barcode");

            // A stored scan result takes priority over the barcode extra, and in that case no
            // server call is made.
            if (ApplicationManager.Instance.LastScannedBarcodeResult != null)
            {
                _dataContent = ApplicationManager.Instance.LastScannedBarcodeResult;
                LoadList();
            }
            else
                DoSearch();
        }

        protected void OnListClick(object sender, Android.Widget.AdapterView.ItemClickEventArgs e)
        {
            // The tapped position indexes straight into _dataContent.Details, because LoadList
            // gives the adapter that same list.
            var detail = _dataContent.Details[e.Position];

            // No "fromscanner" extra is set, so Participant reads the line from LastBarcodeDetail.
            // It gets no "accesscontrol" extra either, so it opens without the status row and the
            // check-in container.
            var intent = new Android.Content.Intent(this, typeof(Participant));
            intent.PutExtra("orderID", _dataContent.OrderID);
            intent.PutExtra("detailID", detail.OrderDetailID);
            intent.PutExtra("orderdate", _dataContent.OrderDate.ToNeutralString());
            // Must be stored before StartActivity, because Participant reads it in its OnCreate.
            ApplicationManager.Instance.LastBarcodeDetail = detail;
            StartActivity(intent);
        }

        protected override void OnResume()
        {
            base.OnResume();
            _listView.ItemClick += OnListClick;
            _checkinButton.Click += SetEntryStatusCheckin;
            _checkoutButton.Click += SetEntryStatusCheckOut;
        }


        protected override void OnPause()
        {
            base.OnPause();
            _listView.ItemClick -= OnListClick;
            _checkinButton.Click -= SetEntryStatusCheckin;
            _checkoutButton.Click -= SetEntryStatusCheckOut;
        }

        private void SetEntryStatusCheckin(object sender, EventArgs e)
        {
            // A thin wrapper matching the click signature; true means check in.
            ChangeEntryStatus(true);
        }

        private void SetEntryStatusCheckOut(object sender, EventArgs e)
        {
            // A thin wrapper matching the click signature; false means check out.
            ChangeEntryStatus(false);
        }

        /// <summary>
        /// Sends all lines of the order in one request, scoped to the configured multi-event ids.
        /// The sound and toast differ by direction, and a failure separates a connection problem
        /// from any other API error.
        /// </summary>
        private async void ChangeEntryStatus(bool checkIn)
        {
            var response = await ParticipantService.Instance.ChangeMultiEntryStatus(_dataContent, checkIn, SettingsManager.Instance.MultiEventIds);

            if (response.IsSuccess)
            {
                if (checkIn)
                {
                    Util.PlaySound(this, Resource.Raw.checkedIn);
                    Util.ShowToast(Resource.String.msg_action_success);
                }
                else
                {
                    Util.PlaySound(this, Resource.Raw.checkedOut);
                    Util.ShowToast(Resource.String.msg_undocheckin_success);
                }
            }
            else
            {
                if (response.Error.ErrorMode == ErrorMode.CouldNotConnect)
                    Util.ShowConnectionAlert(this);
                else
                    Util.ShowAlert(this, Resource.String.msg_error_title, Resource.String.msg_error_api);
            }

            // Runs after both success and failure: the buttons are picked again from
            // _dataContent.Status, and the rows are redrawn from the adapter's current data
            // without a new request.
            SetStatus();
            _listView.InvalidateViews();
        }

        /// <summary>
        /// Picks the buttons from the order status: all checked in shows only check-out, none
        /// checked in shows only check-in, partial shows both, and any other status hides both. A
        /// single visible button matches its parent in both directions.
        /// </summary>
        private void SetStatus()
        {
            if (_dataContent.Status == BarcodeOrderStatus.AllCheckedIn)
            {
                _checkoutButton.Visibility = Android.Views.ViewStates.Visible;
                _checkoutButton.LayoutParameters = new Android.Widget.LinearLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent);
                _checkinButton.Visibility = Android.Views.ViewStates.Gone;
            }
            else if (_dataContent.Status == BarcodeOrderStatus.NotCheckedIn)
            {
                _checkinButton.Visibility = Android.Views.ViewStates.Visible;
                _checkinButton.LayoutParameters = new Android.Widget.LinearLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent);
                _checkoutButton.Visibility = Android.Views.ViewStates.Gone;
            }
            else if (_dataContent.Status == BarcodeOrderStatus.PartialCheckin)
            {
                _checkinButton.Visibility = Android.Views.ViewStates.Visible;
                _checkoutButton.Visibility = Android.Views.ViewStates.Visible;

                // The width wraps the content, so in the partial state the two buttons share the
                // row. One LayoutParams object is used by both buttons.
                var layoutParameters = new Android.Widget.LinearLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.WrapContent, Android.Views.ViewGroup.LayoutParams.MatchParent);
                _checkinButton.LayoutParameters = layoutParameters;
                _checkoutButton.LayoutParameters = layoutParameters;
            }
            else
            {
                _checkinButton.Visibility = Android.Views.ViewStates.Gone;
                _checkoutButton.Visibility = Android.Views.ViewStates.Gone;
            }
        }

        /// <summary>
        /// Verifies the barcode against the configured events, and on success the result becomes
        /// the page's data. A failure other than CouldNotConnect shows no message and leaves the
        /// list empty.
        /// </summary>
        private async void DoSearch()
        {
            var data = await ParticipantService.Instance.VerifyBarcode(_barcode, SettingsManager.Instance.MultiEventIds);
            if (data.IsSuccess)
            {
                _dataContent = data;
                LoadList();
            }
            else if (data.Error.ErrorMode == ErrorMode.CouldNotConnect)
                Util.ShowConnectionAlert(this);
        }

        private void LoadList()
        {
            // The buttons are set before the list is filled.
            SetStatus();

            // Prices become an id-to-name map for the adapter; ToDictionary throws if two price
            // groups share an Id.
            var prices = _dataContent.Prices.ToDictionary(c => c.Id, c => c.Name);
            // The last argument is a fixed true here, whereas SearchActivity passes its allowEdit
            // value in the same place.
            var adapter = new SearchListAdapter(this, _dataContent.Details, prices, SettingsManager.Instance.MultiEventIds, true);
            _listView.Adapter = adapter;
        }
    }
}
