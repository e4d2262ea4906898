/*
 * Lists the participants of an event and narrows them by name text, price group and sort order,
 * all on the device. OnCreate reads the event from the intent, or from saved state when the intent
 * carries none, builds the views and starts one unfiltered server search. Its result is kept in
 * _result, and every later filter or sort change rebuilds _filteredResult from it and replaces the
 * list adapter. Access-control mode uses a barcode order search and SearchListAdapter; otherwise
 * it uses an attendee search and AttendeeListAdapter. Tapping a row opens Participant with the
 * tapped line stored in ApplicationManager.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using AndroidAccessControl.CODE;
using VelviRio.Shared;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AndroidAccessControl
{
    [Activity(Label = "@string/page_title_search", LaunchMode = Android.Content.PM.LaunchMode.SingleInstance, Icon = "@drawable/action_icon")]
    [IntentFilter(new[] { "android.intent.action.SEARCH" })]
    [MetaData("android.app.searchable", Resource = "@xml/searchable")]
    public class SearchActivity : AppCompatActivity
    {
        private const int Dialog_Progress = 1;
        private string _eventName = string.Empty;
        private bool _allowEdit = true;
        private bool _isAccessControl = true;

        private ListView _list;
        // The full unfiltered server result; null until GetAttendees succeeds, and SearchData does
        // nothing while it is null.
        private BarcodeResult _result;
        // The rows currently shown. List positions index into it, so it must be replaced together
        // with the adapter, as ShowData does.
        private List<BarCodeDetail> _filteredResult;

        // Index 0 is the local "all" entry with Id 0, followed by the server's price groups in the
        // order received. Spinner positions map one-to-one to this list because SetPriceAdapter
        // builds the spinner's items from it.
        private List<PriceGroup> _priceGroups;
        // The selected group; Id 0 means no price filtering.
        private PriceGroup _currentPriceGroup;

        private Android.Support.V7.Widget.Toolbar _toolbar;

        private int _eventID;
        private LoadingHelper _loader;

        private Android.Views.View _loadingView;
        private Android.Views.View _nohitsView;

        private EditText _searchView;
        private Spinner _searchFilterSpinner;
        private Spinner _sortSpinner;

        private bool _singleEvent;
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            ApplicationManager.SetupLanguage(this.BaseContext);
            // Subscribed in OnCreate and removed in OnDestroy, unlike the view handlers, so
            // RefreshList also runs while the activity is paused.
            ApplicationManager.Instance.OnCheckingChangeEvent += RefreshList;


            _currentPriceGroup = new PriceGroup() { Id = 0, Name = this.Resources.GetString(Resource.String.defaultcheckuoticketfilter) };
            _priceGroups = new List<PriceGroup>();
            _priceGroups.Add(_currentPriceGroup);

            _eventID = Intent.GetIntExtra("eventID", 0);
            _eventName = Intent.GetStringExtra("eventName");
            _allowEdit = Intent.GetBooleanExtra("allowEdit", true);
            _isAccessControl = Intent.GetBooleanExtra("isAccessControl", true);

            _singleEvent = Intent.GetBooleanExtra("singleEvent", false);

            // Saved state is used only when the intent carries no event id (0), and it holds what
            // OnSaveInstanceState writes.
            if (_eventID == 0 && bundle != null)
            {
                _eventID = bundle.GetInt("eventID", 0);
                _eventName = bundle.GetString("eventName");
            }

            SetContentView(Resource.Layout.activity_search);

            _toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(_toolbar);
            _toolbar.Title = _eventName;
            // ShowData replaces this subtitle with the participant count once data arrive.
            _toolbar.Subtitle = _eventName;

            _list = FindViewById<ListView>(Resource.Id.searchListView);

            _loadingView = this.FindViewById(Resource.Id.loadingView);
            _loadingView.Visibility = ViewStates.Gone;
            _nohitsView = FindViewById<Android.Views.View>(Resource.Id.noHitsView);
            _loader = new LoadingHelper(this, _loadingView, _list, _nohitsView, 0);

            _searchFilterSpinner = FindViewById<Spinner>(Resource.Id.spinnerFilter);
            _searchView = FindViewById<EditText>(Resource.Id.editSearch);

            _sortSpinner = FindViewById<Spinner>(Resource.Id.spinnerSort);
            var sortadapter = ArrayAdapter.CreateFromResource(
                this, Resource.Array.searchsort, Android.Resource.Layout.SimpleSpinnerItem);
            sortadapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            _sortSpinner.Adapter = sortadapter;

            // Not awaited; the loader shows its loading view until the search finishes.
            GetAttendees();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            outState.PutInt("eventID", _eventID);
            outState.PutString("eventName", _eventName);
        }

        protected override void OnResume()
        {
            base.OnResume();

            // These handlers are attached in OnResume and removed in OnPause, so input arrives
            // only while the activity is in front.
            _list.ItemClick += OnListClick;
            _searchView.KeyPress += OnSearchKeyPress;
            _searchFilterSpinner.ItemSelected += OnFilterChanged;
            _sortSpinner.ItemSelected += OnSortChanged;
        }

        protected override void OnPause()
        {
            base.OnPause();
            _list.ItemClick -= OnListClick;
            _searchView.KeyPress -= OnSearchKeyPress;
            _searchFilterSpinner.ItemSelected -= OnFilterChanged;
            _sortSpinner.ItemSelected -= OnSortChanged;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            ApplicationManager.Instance.OnCheckingChangeEvent -= RefreshList;
        }

        // Serializes the current price groups to JSON for PriceSelectActivity and starts it with
        // request code 1.
        private void PriceSelectClick(object sender, EventArgs e)
        {
            var intent = new Intent(this, typeof(PriceSelectActivity));
            var prices = JsonConvert.SerializeObject(_priceGroups);
            intent.PutExtra("prices", prices);
            StartActivityForResult(intent, 1);
        }

        private void OnFilterChanged(object sender, AdapterView.ItemSelectedEventArgs args)
        {
            // The position is a valid index because the spinner items and _priceGroups share the
            // same order.
            _currentPriceGroup = _priceGroups[args.Position];
            SearchData();
        }

        private void OnSortChanged(object sender, AdapterView.ItemSelectedEventArgs args)
        {
            SearchData();
        }

        private void OnListClick(object sender, AdapterView.ItemClickEventArgs args)
        {
            var detail = _filteredResult[args.Position];
            var intent = new Intent(this, typeof(Participant));
            intent.PutExtra("orderID", _result.OrderID);
            intent.PutExtra("detailID", detail.OrderDetailID);
            intent.PutExtra("singleEvent", _singleEvent);
            intent.PutExtra("accesscontrol", _isAccessControl);
            ApplicationManager.Instance.LastBarcodeDetail = detail;

            StartActivity(intent);
        }

        private void OnSearchKeyPress(object sender, View.KeyEventArgs e)
        {
            // Only Enter on key-down starts the search; every other key is marked unhandled, so
            // the EditText still receives the typed characters.
            if (e.Event.Action == KeyEventActions.Down && e.KeyCode == Keycode.Enter)
            {
                SearchData();
                e.Handled = true;
            }
            else
                e.Handled = false;
        }

        private void SetPriceAdapter()
        {
            var adapter = new ArrayAdapter(
                this, Android.Resource.Layout.SimpleSpinnerItem, _priceGroups.Select(c => c.Name).ToArray());
            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            _searchFilterSpinner.Adapter = adapter;
        }

        private async void GetAttendees()
        {
            BarcodeResult response = null;
            _loader.ShowLoad();
            if (_isAccessControl)
            {
                // The search text is empty, so all participants are fetched. The event scope is
                // the configured multi-event ids, or only this event when singleEvent is set.
                var multiEventIds = SettingsManager.Instance.MultiEventIds;
                if (_singleEvent)
                    multiEventIds = _eventID.ToString();

                response = await ParticipantService.Instance.SearchBarcodeOrders("", SearchMode.ParticipantName, multiEventIds);
            }
            else
            {
                response = await ParticipantService.Instance.SearchAttendees("", _eventID);
            }

            if (response.IsSuccess)
            {
                // The server's price groups are appended after the "all" entry before the spinner
                // adapter is built from the list.
                foreach (var price in response.Prices)
                {
                    _priceGroups.Add(price);
                }
                SetPriceAdapter();

                _result = response;
                // Select/ToList makes a new list, so the first view keeps the server's order,
                // while SearchData always applies a sort.
                _filteredResult = _result.Details.Select(x => x).ToList();
                ShowData();
            }
            else
            {
                _list.Adapter = null;
            }

            // Called after both branches, so the loader can choose between the list and the
            // no-hits view from the response.
            _loader.ShowResult(response);
        }

        private void SearchData()
        {
            if (_result == null)
                return;

            // Matching is a case-insensitive substring test on ParticipantName; for example, "an"
            // matches both "Anna" and "Jan".
            var searchText = _searchView.Text.ToLower();

            List<BarCodeDetail> list;
            if (!string.IsNullOrEmpty(_searchView.Text))
            {
                list = _result.Details.Where(c => c.ParticipantName.ToLower().Contains(searchText)).ToList();
            }
            else
                list = _result.Details;

            // An Id above 0 keeps only details whose PriceID equals it.
            if (_currentPriceGroup.Id > 0)
            {
                list = list.Where(c => c.PriceID.Equals(_currentPriceGroup.Id)).ToList();
            }

            // Position 0 sorts by order date, 1 by last name, and anything else by first name; all
            // three sort descending, so names run from Z to A.
            if (_sortSpinner.SelectedItemPosition == 0)
                list = list.OrderByDescending(c => c.OrderDate).ToList();
            else if (_sortSpinner.SelectedItemPosition == 1)
                list = list.OrderByDescending(c => c.LastName).ToList();
            else
                list = list.OrderByDescending(c => c.FirstName).ToList();

            _filteredResult = list;
            ShowData();
        }

        private void ShowData()
        {
            // The subtitle shows the count after filtering; if 12 of 40 participants match, it
            // shows 12.
            _toolbar.Subtitle = string.Format(this.Resources.GetString(Resource.String.message_participants_subtitle), _filteredResult.Count);

            var prices = _result.Prices.ToDictionary(c => c.Id, c => c.Name);

            // Access-control rows get the event scope and the allowEdit flag, while the attendee
            // adapter receives only the rows and prices.
            if (_isAccessControl)
            {
                var multiEventIds = SettingsManager.Instance.MultiEventIds;
                if (_singleEvent)
                    multiEventIds = _eventID.ToString();

                var adapter = new SearchListAdapter(this, _filteredResult, prices, multiEventIds, _allowEdit);
                _list.Adapter = adapter;
            }
            else
            {
                var adapter = new AttendeeListAdapter(this, _filteredResult, prices);
                _list.Adapter = adapter;
            }
        }

        // Does nothing before an adapter exists; otherwise it redraws the current rows from the
        // same data without a new search.
        public void RefreshList()
        {
            if (_list.Adapter != null)
                (_list.Adapter as BaseAdapter).NotifyDataSetChanged();
        }
    }

}
