/*
 * Lists the device's favourite events and opens EventDetailActivity for a tapped row. The edit
 * action starts a contextual action mode in which checked rows collect their FavoriteIDs in
 * _selectedItems. Delete sends those ids to the service and reloads. _events, filled by LoadEvents
 * on every resume, maps list positions to events for both the click handler and the checked-state
 * callback.
 */
using System;

using Android.App;
using Android.OS;

using Android.Widget;
using Android.Content;
using VelviRio.Shared;
using System.Collections.Generic;
using Android.Support.V7.App;
using Android.Views;
using AndroidAccessControl.CODE;

namespace AndroidAccessControl.Activities
{
    [Activity(Label = "@string/page_title_favorites", LaunchMode = Android.Content.PM.LaunchMode.SingleTop, Icon = "@drawable/action_icon", ParentActivity = typeof(MainActivitySwipe))]
    public class FavoritesActivity : AppCompatActivity, Android.Views.ActionMode.ICallback, AbsListView.IMultiChoiceModeListener
    {
        private ListView _listView;
        /// <summary>
        /// Holds the events from the last successful load, indexed by list position. It is null
        /// before the first success.
        /// </summary>
        private List<FavoriteEvent> _events;
        private CODE.LoadingHelper _loader;
        private View _loadingView;
        private View _nohitsView;
        /// <summary>
        /// Holds the FavoriteIDs checked in the current action mode, without duplicates. A new list
        /// is made each time the mode is created.
        /// </summary>
        private List<int> _selectedItems;
        /// <summary>
        /// True from OnCreateActionMode to OnDestroyActionMode. It turns a row tap from opening the
        /// event into toggling its check.
        /// </summary>
        private bool _editMode;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            CODE.ApplicationManager.SetupLanguage(this.BaseContext);

            SetContentView(Resource.Layout.favorites);

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.my_toolbar);
            SetSupportActionBar(toolbar);

            toolbar.SetTitle(Resource.String.page_title_favorites);

            _listView = FindViewById<ListView>(Resource.Id.listView);
            // Registers this activity for the multi-choice callbacks implemented below.
            _listView.SetMultiChoiceModeListener(this);

            _loadingView = this.FindViewById(Resource.Id.loadingView);
            _nohitsView = FindViewById<View>(Resource.Id.nohitsView);
            _loader = new CODE.LoadingHelper(this, _loadingView, _listView, _nohitsView);

            System.Console.WriteLine(PushSharp.Client.PushClient.GetRegistrationId(this));

        }


        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            this.MenuInflater.Inflate(Resource.Menu.favorites, menu);
            return true;
        }
        
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            System.Console.WriteLine(item.ItemId);
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    Finish();
                    break;
                case Resource.Id.action_edit:
                    // Passes this activity as the ICallback, so OnCreateActionMode sets up edit
                    // mode and a fresh selection.
                    StartActionMode(this);
                    break;
            }

            return true;
        }

        /// <summary>
        /// Nothing is sent when the selection is empty. The reload runs after the removal without
        /// reading its result.
        /// </summary>
        async void RemoveFavorites()
        {
            if(_selectedItems.Count > 0)
            {
                await ParticipantService.Instance.RemoveFavoriteEvents(_selectedItems);
                LoadEvents();
            }
        }

        bool Android.Views.ActionMode.ICallback.OnActionItemClicked(ActionMode mode, IMenuItem item)
        {
            if(item.ItemId == Resource.Id.action_delete)
            {
                RemoveFavorites();
                // The mode finishes while the removal is still running. The list being sent is
                // unaffected, since OnCreateActionMode later makes a new list instead of clearing
                // this one.
                mode.Finish();
            }
            return true;
        }

        bool Android.Views.ActionMode.ICallback.OnCreateActionMode(ActionMode mode, IMenu menu)
        {
            _editMode = true;
            _selectedItems = new List<int>();
            mode.MenuInflater.Inflate(Resource.Menu.favorites_actions, menu);
            return true;
        }

        void Android.Views.ActionMode.ICallback.OnDestroyActionMode(ActionMode mode)
        {
            _editMode = false;
            mode = null;
        }

        bool Android.Views.ActionMode.ICallback.OnPrepareActionMode(ActionMode mode, IMenu menu)
        {
            // Returning false reports that the menu needed no change.
            return false;
        }

        /// <summary>
        /// Keeps _selectedItems in step with the checked rows and shows the count in the mode
        /// title. For example, three checked rows give "3 events selected".
        /// </summary>
        void Android.Widget.AbsListView.IMultiChoiceModeListener.OnItemCheckedStateChanged(ActionMode mode, int position, long id, bool @checked)
        {
            
            // Selection is keyed by FavoriteID, the id RemoveFavoriteEvents sends.
            var item = _events[position];

            if(@checked)
            {
                if (_selectedItems.Contains(item.FavoriteID) == false)
                    _selectedItems.Add(item.FavoriteID);
            }
            else
            {
                if (_selectedItems.Contains(item.FavoriteID))
                    _selectedItems.Remove(item.FavoriteID);
            }
            
            mode.Title = string.Format("{0} events selected", _selectedItems.Count);
        }

        protected override void OnResume()
        {
            _listView.ItemClick += OnItemClick;
            // Reloads on every resume, so changes made in the detail screen show on return.
            LoadEvents();
            base.OnResume();
        }

        protected override void OnPause()
        {
            _listView.ItemClick -= OnItemClick;
            base.OnPause();

        }

        private void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var item = _events[e.Position];

            if (_editMode)
            {
                // In edit mode, a tap reads the row's state from _selectedItems and sets the
                // opposite on the list view.
                bool @checked = _selectedItems.Contains(item.FavoriteID);
                _listView.SetItemChecked(e.Position, !@checked);

                System.Console.WriteLine("Item was handled");
                return;
            }
            // Start event detail
            var intent = new Intent(this, typeof(EventDetailActivity));
            intent.PutExtra("eventID", item.EventID);

            this.StartActivity(intent);
        }
        

        /// <summary>
        /// On failure the adapter is cleared so no old rows stay visible. On success, _events and
        /// the adapter share the same list, so positions match.
        /// </summary>
        async void LoadEvents()
        {

            _loader.ShowLoad();
            FavoriteEventList res = await ParticipantService.Instance.GetFavoriteEvents(SettingsManager.Instance.DeviceID);
            _loader.ShowResult(res);

            if(res.IsSuccess == false)
            {
                _listView.Adapter = null;
                return;
            }
            _events = res.Events;
            _listView.Adapter = new CODE.FavoriteListAdapter(this, res.Events);

        }
    }
}
