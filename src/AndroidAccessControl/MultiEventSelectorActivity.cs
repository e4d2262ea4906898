/*
 * Lists a club's events, filtered by a date choice and a search text, in one of two modes set by
 * the myEventSelector extra. In my-events mode a tap opens EventDetailActivity. Otherwise a tap
 * toggles the event in the access-control selection and closes the screen. That selection is kept
 * in _multiEvents, mirrored into MyEvents and written to SettingsManager after each toggle. Events
 * load when Enter is pressed in the search field and on each date spinner selection, and
 * LoadingHelper switches between the loading, list and no-hits views.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.V7.App;
using Android.Runtime;

using VelviRio.Shared;

using AndroidAccessControl.CODE;
using Android.Views.InputMethods;
using AndroidAccessControl.Activities;

namespace AndroidAccessControl
{
	[Activity(Label = "@string/page_title_eventselect", Icon = "@drawable/action_icon")]
	public class MultiEventSelectorActivity : AppCompatActivity
	{
		private List<Event> _list;

		private bool _isMyEventSelector;

		private Spinner _dateSpinner;
		private ListView _listView;
		private EditText _searchField;
		private int _clubID;
		/// <summary>
		/// The spinner position is sent unchanged as the date value, e.g. the third entry sends 2.
		/// </summary>
		private int _currentDateValue;

		private LoadingHelper _loader;
		private View _loadingView;
		private View _nohitsView;

		/// <summary>
		/// Keyed by event ID, so a toggle tests membership by key and the list saved to settings
		/// comes out in ID order.
		/// </summary>
		private SortedDictionary<int, SelectedEvent> _multiEvents;

		protected override void OnCreate(Bundle bundle)
		{			
			base.OnCreate(bundle);

			ApplicationManager.SetupLanguage(BaseContext);

			_isMyEventSelector = Intent.GetBooleanExtra("myEventSelector", false);
			_clubID = SettingsManager.Instance.ClubID;

			SetContentView(Resource.Layout.EventSelector);

			var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
			SetSupportActionBar(toolbar);
			toolbar.SetTitle(Resource.String.title_allevents);

			_listView = FindViewById<ListView>(Resource.Id.listview);
			_dateSpinner = FindViewById<Spinner>(Resource.Id.clubspin);
			var adapt = ArrayAdapter.CreateFromResource(this, Resource.Array.datelist_array, Android.Resource.Layout.SimpleSpinnerItem);
			adapt.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
			_dateSpinner.Adapter = adapt;

			_searchField = FindViewById<EditText>(Resource.Id.searchfield);

			// Info views
			_loadingView = FindViewById(Resource.Id.LoadingView);
			_nohitsView = FindViewById(Resource.Id.NoHitsView);
			_loader = new LoadingHelper(this, _loadingView, _listView, _nohitsView);

			// _multiEvents stays null in my-events mode; its only user,
			// OnAccessControlEventSelected, is reached only from the other mode.
			if(_isMyEventSelector==false)
			{
				_multiEvents = MyEvents.Instance.GetSelectedEvents();
			}
		}

		protected override void OnResume()
		{
			base.OnResume();

			_searchField.KeyPress += OnSearchKeyPress;
			// Android spinners report their initial selection once laid out, and since OnCreate
			// never calls LoadEvents, that callback starts the first load.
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
			//Only interested in the event once, not the Down and Up events
			//We're only doing anything if the key pressed is Enter
			if (e.Event.Action == KeyEventActions.Down && e.KeyCode == Keycode.Enter)
			{
				LoadEvents();

				e.Handled = true;
			}
			else
			{
				e.Handled = false;
			}
		}

		protected void OnDateSpinnerItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
		{			
			_currentDateValue = e.Position;
			LoadEvents();
		}

		protected void OnListViewClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			// The position indexes _list, which ShowList sets together with the adapter.
			var ev = _list[e.Position];

			if(_isMyEventSelector)
			{
				var intent = new Intent(this, typeof(EventDetailActivity));
				intent.PutExtra("eventID", ev.ID);
				StartActivity(intent);
			}
			else
			{ 				
				OnAccessControlEventSelected(ev);
				Finish();
			}
		}

		private void OnAccessControlEventSelected(VelviRio.Shared.Event theEvent)
		{
			// An already selected event is removed from both MyEvents and the local dictionary,
			// and a new one is added to both, keeping the two in step.
			if (_multiEvents.ContainsKey(theEvent.ID))
			{
				MyEvents.Instance.RemoveSelectedEvent(theEvent.ID);
				_multiEvents.Remove(theEvent.ID);
			}
			else
			{
				MyEvents.Instance.AddSelectedEvent(theEvent.ID, theEvent.Name);
				_multiEvents.Add(theEvent.ID, new SelectedEvent { EventID = theEvent.ID, EventName = theEvent.Name });
			}

			// After each toggle, the whole selection is written out as a new list of the
			// dictionary values, in event ID order.
			SettingsManager.Instance.SetMultiEvents(new List<SelectedEvent>(_multiEvents.Values));
		}

		private async void LoadEvents()
		{
			_loader.ShowLoad();

			// The second argument is true in access-control mode, and the search text is passed as
			// typed, possibly empty.
			var response = await ClubService.Instance.LoadEvents(_clubID, _isMyEventSelector==false, _currentDateValue, _searchField.Text);
			// ShowResult receives the response before the success check, so the helper switches
			// views for both outcomes.
			_loader.ShowResult(response);

			if (!response.IsSuccess)
			{
				// Connection failures produce no message text here; other failures pick their
				// message by mode.
				if (response.Error.ErrorMode != ErrorMode.CouldNotConnect)
				{
					if (_isMyEventSelector)
					{
						ShowError(Resources.GetString(Resource.String.dlg_error_load_events_with_sales));
					}
					else
					{
						ShowError(Resources.GetString(Resource.String.dlg_error_load_events));
					}
				}

				// Clearing the adapter removes the results of a previous load when this one fails.
				_listView.SetAdapter(null);
				return;
			}

			ShowList(response.Value);			
		}

		private void ShowError(string str)
		{
		}

		private void ShowList(List<Event> list)
		{
			_list = list;

			_listView.Adapter = new EventListAdapter(this, list);
		}
	}
}
