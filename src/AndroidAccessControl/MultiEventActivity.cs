/*
 * Lists the events stored as selected in MyEvents and lets the user open the event picker or
 * remove events in a multi-choice action mode. OnResume attaches the click handlers and reloads
 * the list, and OnPause detaches them. Choosing edit from the menu creates the action mode, which
 * resets the selection list, and checked rows add or remove their EventID from it. Deleting
 * removes each selected id from MyEvents, rebuilds the list and ends the mode.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidAccessControl.CODE;
using VelviRio.Shared;
using static Android.Views.ActionMode;
using static Android.Widget.AbsListView;
using Android.Support.V7.App;

namespace AndroidAccessControl
{
    [Activity(Label = "MultiEventActivity")]
    public class MultiEventActivity : AppCompatActivity, ICallback, IMultiChoiceModeListener
    {
        /// <summary>
        /// Snapshot from the last LoadEvents; positions from the list view index into it.
        /// </summary>
        List<SelectedEvent> _events;
        /// <summary>
        /// Created anew in OnCreateActionMode, so it exists only once edit mode has started; the
        /// item-check callbacks rely on that.
        /// </summary>
        List<int> _selectedItems;

        bool _editMode;

        Button _buttonShow;
        View _viewEmpty;
        ListView _listView;

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);

            // Applies the stored language to this context's resources before the layout is
            // inflated, so the screen's strings use it.
            ApplicationManager.SetupLanguage(BaseContext);

            SetContentView(Resource.Layout.activity_multiEventView);

            //Our Toolbar
            Android.Support.V7.Widget.Toolbar toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            toolbar.SetTitle(Resource.String.str_dynamic_sources);

            _listView = FindViewById<ListView>(Resource.Id.listViewEvents);
            // Registers this activity to hear row check changes during the action mode.
            _listView.SetMultiChoiceModeListener(this);

            _buttonShow = FindViewById<Button>(Resource.Id.buttonShowEvents);
            _viewEmpty = FindViewById<View>(Resource.Id.viewEmpty);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.settings_menu, menu);

            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            Console.WriteLine(item.ItemId);
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    //home button was pressed

                    Finish();
                    break;
                case Resource.Id.action_edit:
                    //edit button pressed
                    StartActionMode(this);
                    break;
                default:
                    break;
            }

            return true;
        }

        #region ActionBar

        bool ICallback.OnActionItemClicked(ActionMode mode, IMenuItem item)
        {
            // Deletes by EventID, then reloads from MyEvents so the list shows what remains before
            // the mode closes.
            if (item.ItemId == Resource.Id.menu_delete)
            {
                //delete event(s)
                foreach (var eventID in _selectedItems)
                {
                    MyEvents.Instance.RemoveSelectedEvent(eventID);
                }

                LoadEvents();
                mode.Finish();
            }

            return true;
        }

        bool ICallback.OnCreateActionMode(ActionMode mode, IMenu menu)
        {
            //Action mode has been created
            _editMode = true;
            _selectedItems = new List<int>();
            mode.MenuInflater.Inflate(Resource.Menu.delete_menu, menu);

            return true;
        }

        void ICallback.OnDestroyActionMode(ActionMode mode)
        {
            //Action mode has been destroyed
            _editMode = false;
            mode = null;

        }

        bool ICallback.OnPrepareActionMode(ActionMode mode, IMenu menu)
        {
            return false;
        }

        #endregion #ActionBar
        void IMultiChoiceModeListener.OnItemCheckedStateChanged(ActionMode mode, int position, long id, bool @checked)
        {
            //Our Item has been checked/selected
            var currentItem = _events[position];
            // The Contains checks keep the list free of duplicates; checking the same event a
            // second time does not add it twice.
            if (@checked)
            {
                if (!_selectedItems.Contains(currentItem.EventID))
                {
                    _selectedItems.Add(currentItem.EventID);
                }
            }
            else
            {
                if (_selectedItems.Contains(currentItem.EventID))
                {
                    _selectedItems.Remove(currentItem.EventID);
                }
            }
            // The title shows the live count, e.g. "2 events selected".
            mode.Title = $"{_selectedItems.Count} events selected";
        }

        protected override void OnResume()
        {
            // Handlers are attached here and removed in OnPause, so they are not added twice
            // across resume cycles.
            _listView.ItemClick += OnItemClick;
            _buttonShow.Click += buttonShow_Click;

            // Reloading on each resume picks up changes made while this screen was paused, e.g. in
            // EventSelectorActivity.
            LoadEvents();

            base.OnResume();
        }
        protected override void OnPause()
        {
            _listView.ItemClick -= OnItemClick;
            _buttonShow.Click -= buttonShow_Click;

            base.OnPause();
        }

        void buttonShow_Click(object sender, System.EventArgs e)
        {
            StartEventSelector();
        }

        private void OnItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var currentItem = _events[e.Position];
            // In edit mode a tap flips the row's checked state, taking the current state from the
            // selected ids; outside edit mode, the tap opens the event picker just like the show
            // button.
            if (_editMode)
            {
                var isItemChecked = _selectedItems.Contains(currentItem.EventID);
                _listView.SetItemChecked(e.Position, !isItemChecked);
                Console.WriteLine("Item was handled");
            }
            else
            {
                StartEventSelector();
            }
        }

        private void StartEventSelector()
        {
            var intent = new Android.Content.Intent(this, typeof(EventSelectorActivity));
            StartActivity(intent);
        }

        private void LoadEvents()
        {
            _events = MyEvents.Instance.GetSelectedEventsAsList();
            _listView.Adapter = new MultiEventAdapter(this, _events);

            // An empty list shows the empty view and hides the list; otherwise the reverse.
            if (_events.Count > 0)
            {
                _viewEmpty.Visibility = ViewStates.Gone;
                _listView.Visibility = ViewStates.Visible;
            }
            else
            {
                _viewEmpty.Visibility = ViewStates.Visible;
                _listView.Visibility = ViewStates.Gone;
            }

        }

    }
}
