/*
 * Lets the user find events for the configured club, filtered by a date option from the spinner
 * and by search text, and then act on the one tapped. An intent flag picks the mode. In one mode a
 * tap opens the event's detail screen. In the other, the tapped event becomes the stored event
 * selection and the screen closes. Loading starts only when a date option is selected or Enter is
 * pressed in the search field. Each load replaces both the list adapter and the `_list` that click
 * positions index into.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidAccessControl.CODE;
using VelviRio.Shared;
using Android.Support.V7.App;
using AndroidAccessControl.Activities;

namespace AndroidAccessControl
{
    [Activity(Label = "@string/page_title_eventselect", Icon = "@drawable/action_icon")]
    public class EventSelectorActivity : AppCompatActivity
    {
        /// <summary>
        /// Holds the events behind the current adapter. Click positions index straight into it, so
        /// it has to be replaced together with the adapter, as `ShowList` does.
        /// </summary>
        private List<Event> _list;

        /// <summary>
        /// Read from the "myEventSelector" extra. When true, taps open detail and loads pass false
        /// as the service's second argument. When false, a tap stores the selection and finishes.
        /// </summary>
        bool _isMyEventSelector;
        Spinner _dateSpinner;
        ListView _listView;
        EditText _searchField;
        int _clubID;
        /// <summary>
        /// Index of the chosen entry in the `spinnerDateValues` array, passed unchanged to the
        /// service.
        /// </summary>
        int _currentDateValue;
        /// <summary>
        /// Switches visibility among the loading view, the list and the no-hits view.
        /// </summary>
        LoadingHelper _loader;
        View _loadingView;
        View _nohitsView;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            ApplicationManager.SetupLanguage(BaseContext);

            _isMyEventSelector = Intent.GetBooleanExtra("myEventSelector", false);
            _clubID = SettingsManager.Instance.ClubID;
            this.SetContentView(Resource.Layout.eventSelectorLayout);
            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.customToolbar);
            this.SetSupportActionBar(toolbar);
            toolbar.SetTitle(Resource.String.mySelectedEvents);
            
          
            _listView = FindViewById<ListView>(Resource.Id.eventListView);
            _dateSpinner = FindViewById<Spinner>(Resource.Id.eventSelectorDateSpinner);
            var adapter = ArrayAdapter.CreateFromResource(this, Resource.Array.spinnerDateValues, Android.Resource.Layout.SimpleSpinnerItem);
            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            _dateSpinner.Adapter = adapter;
            _searchField = FindViewById<EditText>(Resource.Id.eventSelectorSearchField);

            _loadingView = this.FindViewById(Resource.Id.loadingLayout);
            _nohitsView = FindViewById<View>(Resource.Id.nohitsLayout);
            _loader = new LoadingHelper(this, _loadingView, _listView, _nohitsView);
        }

        /// <summary>
        /// Handlers are attached here and detached in `OnPause` so each resume/pause pair stays
        /// balanced. Without the removal, every resume would add another subscription and each
        /// event would run its handler repeatedly.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            _searchField.KeyPress += OnSearchKeyPress;
            _dateSpinner.ItemSelected += OnDateSpinnerItemSelected;
            _listView.ItemClick += OnListViewClick;
        }
        protected override void OnPause()
        {
            base.OnPause();
            _searchField.KeyPress -= OnSearchKeyPress;
            _dateSpinner.ItemSelected -= OnDateSpinnerItemSelected;
            _listView.ItemClick -= OnListViewClick;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _list = null;
        }

        protected void OnSearchKeyPress(object sender, View.KeyEventArgs e)
        {
            // Only Enter on key-down triggers a reload, so one key press loads once rather than on
            // both down and up.
            if (e.Event.Action == KeyEventActions.Down && e.KeyCode == Keycode.Enter)
            {
                LoadEvents();
                e.Handled = true;
                return;
            }
            // Leaving other keys unhandled lets the `EditText` still receive normal typing.
            e.Handled = false;
        }

        protected void OnDateSpinnerItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            _currentDateValue = e.Position;
            LoadEvents();
        }

        protected void OnListViewClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Relies on `_list` being in the same order as the adapter's rows.
            var item = _list[e.Position];
            if (_isMyEventSelector)
            {
                var intent = new Intent(this, typeof(EventDetailActivity));
                intent.PutExtra("eventID", item.ID);
                StartActivity(intent);
            }
            else
            {
                // Replaces any multi-event selection with a one-element list, and also sets the
                // single-event ID and name.
                var selectedEvent = new List<SelectedEvent>() { new SelectedEvent() { EventID = item.ID, EventName = item.Name } };
                SettingsManager.Instance.SetMultiEvents(selectedEvent);
                SettingsManager.Instance.EventID = item.ID;
                SettingsManager.Instance.EventName = item.Name;
                Finish();
            }
        }

        /// <summary>
        /// Fire-and-forget load. The field values are read when the call starts, so a later spinner
        /// change or Enter starts a separate load.
        /// </summary>
        async void LoadEvents()
        {
            _loader.ShowLoad();
            var response = await ClubService.Instance.LoadEvents(_clubID, !_isMyEventSelector, _currentDateValue, _searchField.Text);
            // Called before the success check so the loader leaves its loading state in both
            // outcomes.
            _loader.ShowResult(response);
            if (!response.IsSuccess)
            {
                // Connection failures skip the "no events" message.
                if (response.Error.ErrorMode != ErrorMode.CouldNotConnect)
                {
                    if (_isMyEventSelector)
                    {
                        ShowError(Resources.GetString(Resource.String.noSelectedEvents));
                    }
                    else
                    {
                        ShowError(Resources.GetString(Resource.String.noEvents));
                    }
                }
                // Clearing the adapter removes the previous results from view. `_list` keeps its
                // old value, but with no rows it cannot be clicked.
                _listView.SetAdapter(null);
                return;
            }
            ShowList(response.Value);
        }

        void ShowError(string str)
        {
        }

        void ShowList(List<Event> list)
        {
            _list = list;
            _listView.Adapter = new EventListAdapter(this, list);
        }
    }
}
