/*
 * Shows one event, looked up by id: participant and free-seat counts, check-in counts when the
 * event has access control, dates, sum and location. The user can also add or remove the event as
 * a favourite and set daily and realtime push options for it. OnCreate finds the id, binds the
 * views and calls LoadEvent, which fetches the detail from ClubService and hands it to ShowEvents
 * to fill the screen and store it in _data. Switch and button handlers are attached in OnResume
 * and removed in OnPause. The _canUpdatePush flag keeps the switch states that ShowEvents sets
 * from being sent back to the service as user changes.
 */
using System;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.V7.App;
using Android.Content;
using VelviRio.Shared;
using AndroidAccessControl.CODE;

namespace AndroidAccessControl.Activities
{
    [Activity(Icon = "@drawable/action_icon", ParentActivity = typeof(FavoritesActivity))]
    public class EventDetailActivity : AppCompatActivity
    {
        /// <summary>
        /// Comes from the "eventID" extra, or from saved state when the extra is 0. OnCreate
        /// finishes the activity for any value below 1.
        /// </summary>
        private int _eventID;
        /// <summary>
        /// Holds the last successfully loaded detail. It stays null until a load succeeds.
        /// UpdatePushOptions, OnShowAttendeesClick and SubscribeToEvent all read it.
        /// </summary>
        private EventDetail _data;
        /// <summary>
        /// True while the event is a favourite, that is FavoriteID &gt; 0. It decides which of the
        /// two panels SetVisibility shows and which branch SubscribeToEvent takes.
        /// </summary>
        private bool _isSubscription;

        private TextView _textNrParticipants;
        private TextView _textFreeSeats;
        private TextView _textAccessCount;
        private TextView _textNoAccessCount;

        private TextView _textHeader;

        private TextView _textSum;
        private TextView _textDate;
        private TextView _textLocation;
        private TextView _textEndDate;
        private TextView _textDeadline;

        private Button _btnShowAttendees;

        private LinearLayout _layoutAccessControl;
        private LinearLayout _mainLayout;

        private CODE.LoadingHelper _loader;
        private View _loadingView;

        private View _notificationView;
        private View _addFavoriteView;

        private Switch _switchDaily;
        private Switch _switchRealtime;
        private Button _btnAddFavorite;

        /// <summary>
        /// Set by OnNewIntent and consumed once by the next OnResume, which clears it and reloads.
        /// </summary>
        private bool _reloadData;

        /// <summary>
        /// Copied from the loaded detail so it can be passed to SearchActivity.
        /// </summary>
        private bool _hasAccessControl;
        /// <summary>
        /// False from the start of each load until ShowEvents has finished a successful one. After
        /// a failed load it stays false, so switch changes are ignored until a reload succeeds.
        /// </summary>
        private bool _canUpdatePush;

        /// <summary>
        /// Runs when an intent reaches this existing instance. Storing it in Intent lets later
        /// reads see the new extras. The reload itself waits for OnResume through _reloadData.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            this.Intent = intent;

            _eventID = intent.GetIntExtra("eventID", 0);
            _reloadData = true;
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            CODE.ApplicationManager.SetupLanguage(this.BaseContext);

            _eventID = this.Intent.GetIntExtra("eventID", 0);
            // The saved bundle is used only when the intent gives 0, as when the activity is
            // recreated; OnSaveInstanceState writes the value it reads.
            if(_eventID == 0 && bundle != null)
            {
                _eventID = bundle.GetInt("eventID", 0);
            }

            if(_eventID < 1)
            {
                // Finishing before SetContentView means no view is bound. The return is needed
                // because every later step looks up views or loads data.
                this.Finish();
                return;
            }

            SetContentView(Resource.Layout.@event);

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.my_toolbar);
            SetSupportActionBar(toolbar);
            toolbar.Title = this.Resources.GetString(Resource.String.title_event);
            
            _mainLayout = FindViewById<LinearLayout>(Resource.Id.mainLayout);

            _loadingView = this.FindViewById(Resource.Id.loadingView);
            // The loading view and the main layout go to LoadingHelper, with null where the other
            // activities pass a no-hits view.
            _loader = new CODE.LoadingHelper(this, _loadingView, _mainLayout, null);
            
            _textNrParticipants = FindViewById<TextView>(Resource.Id.textNrParticipants);
            _textFreeSeats = FindViewById<TextView>(Resource.Id.textFreeSeats);
            _textAccessCount = FindViewById<TextView>(Resource.Id.textAccessCount);
            _textNoAccessCount = FindViewById<TextView>(Resource.Id.textNoAccessCount);
            _textHeader = FindViewById<TextView>(Resource.Id.textHeader);
            _layoutAccessControl = FindViewById<LinearLayout>(Resource.Id.layoutAccessControl);
            _notificationView = FindViewById<View>(Resource.Id.notificationView);
            _addFavoriteView = FindViewById<View>(Resource.Id.mainbuttonview);
            _textDate = FindViewById<TextView>(Resource.Id.textDate);
            _textSum = FindViewById<TextView>(Resource.Id.textSum);
            _textLocation = FindViewById<TextView>(Resource.Id.textLocation);
            _textEndDate = FindViewById<TextView>(Resource.Id.textEndDate);
            _textDeadline = FindViewById<TextView>(Resource.Id.textDeadline);
            _btnShowAttendees = FindViewById<Button>(Resource.Id.btnShowAttendees);
            _btnAddFavorite = FindViewById<Button>(Resource.Id.btnMainSubscribe);
            _switchDaily = FindViewById<Switch>(Resource.Id.switchDaily);
            _switchRealtime = FindViewById<Switch>(Resource.Id.switchRealtime);

            // Later resumes reload only when _reloadData is set or the reload action is chosen.
            LoadEvent();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // Lets OnCreate restore the id when the recreating intent carries 0.
            outState.PutInt("eventID", _eventID);
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Handlers are added here and removed in OnPause. The two must stay paired, or each
            // resume would add another subscription and one click would run the handler several
            // times.
            _switchDaily.CheckedChange += UpdateSync;
            _switchRealtime.CheckedChange += UpdateSync;

            _btnAddFavorite.Click += SubscribeOnClick;
            _btnShowAttendees.Click += OnShowAttendeesClick;
            
            if (_reloadData)
            {
                // The flag is cleared before the load starts, so one new intent causes exactly one
                // reload.
                _reloadData = false;
                LoadEvent();
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            this.MenuInflater.Inflate(Resource.Menu.event_activity_actions, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The reload action runs LoadEvent again, which blocks push updates until the new data
            // is shown.
            if (item.ItemId == Resource.Id.action_reload)
            {
                LoadEvent();
            }
            return true;
        }

        protected override void OnPause()
        {
            base.OnPause();

            _switchDaily.CheckedChange -= UpdateSync;
            _switchRealtime.CheckedChange -= UpdateSync;

            _btnAddFavorite.Click -= SubscribeOnClick;
            _btnShowAttendees.Click -= OnShowAttendeesClick;
        }

        /// <summary>
        /// Both switches share this handler. It does nothing while _canUpdatePush is false, which
        /// covers the programmatic changes made in ShowEvents.
        /// </summary>
        void UpdateSync(object sender, EventArgs e)
        {
            if (_canUpdatePush == false)
                return;

            UpdatePushOptions();
        }

        /// <summary>
        /// Copies both switch states into _data first, then sends the device id, event id, both
        /// flags and the favourite id. On failure, a NoResults error shows the save-error alert and
        /// any other error mode shows the connection alert.
        /// </summary>
        public async void UpdatePushOptions()
        {
            _data.PushDaily = _switchDaily.Checked;    
            _data.PushRealtime = _switchRealtime.Checked;          
                
            Response res = await ParticipantService.Instance.SetEventPushOptions(
                    SettingsManager.Instance.DeviceID,
                    _eventID,
                    _data.PushDaily,
                    _data.PushRealtime,
                    _data.FavoriteID);

            if (res.IsSuccess == false)
            {
                if (res.Error.ErrorMode != ErrorMode.NoResults)
                {
                    Util.ShowConnectionAlert(this);
                }
                else
                {
                    Util.ShowAlert(this, Resource.String.action_save_error, Resource.String.error_not_data);
                }
            }
        }

        void OnShowAttendeesClick(object sender, EventArgs e)
        {
            // Opens SearchActivity limited to this event through the singleEvent flag, passing the
            // event name and whether access control applies.
            Intent intent = new Intent(this, typeof(SearchActivity));
            intent.PutExtra("eventID", _eventID);
            intent.PutExtra("eventName", _data.Name);

            intent.PutExtra("isAccessControl", _hasAccessControl);
            intent.PutExtra("singleEvent", true);
            this.StartActivity(intent);
        }

        /// <summary>
        /// _isSubscription is recomputed from _data when data exists. The notification panel and
        /// the subscribe panel are always shown one at a time, and the attendees button is hidden
        /// when the participant count is below 1.
        /// </summary>
        void SetVisibility()
        {
            if (_data != null)
            {
                _isSubscription = (_data.FavoriteID > 0);
            }
            if (_isSubscription == false)
            {
                _notificationView.Visibility = ViewStates.Gone;
            }
            else
            {
                _notificationView.Visibility = ViewStates.Visible;
            }

            // The subscribe button shows only when there is no subscription.
            if(_isSubscription)
            {
                _addFavoriteView.Visibility = ViewStates.Gone;
            }
            else
            {
                _addFavoriteView.Visibility = ViewStates.Visible;
            }

            if(_data.ParticipantCount < 1)
            {
                _btnShowAttendees.Visibility = ViewStates.Gone;
            }
            else
            {
                _btnShowAttendees.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// Push updates are switched off before the request and turned on again only by a
        /// successful ShowEvents. ShowResult gets the success flag before the data is drawn.
        /// </summary>
        async void LoadEvent()
        {
            _canUpdatePush = false;
            _loader.ShowLoad();
            EventDetail res = await ClubService.Instance.GetEventDetail(_eventID, SettingsManager.Instance.DeviceID);
            _loader.ShowResult(res.IsSuccess, false);

            ShowEvents(res);
        }
        
        /// <summary>
        /// A null result does nothing. A failed result shows an alert only for CouldNotConnect and
        /// leaves the previous contents and _data in place. Only a successful result replaces _data
        /// and redraws.
        /// </summary>
        void ShowEvents(EventDetail data)
        {
            if (data == null)
                return;

            if(data.IsSuccess == false)
            {
                if(data.Error.ErrorMode == ErrorMode.CouldNotConnect)
                {
                    Util.ShowConnectionAlert(this);
                }
                return;
            }

            _data = data;

            _textHeader.Text = data.Name;
            // A reload or another event starts from the plain text colour, so only the highlights
            // below that apply to this data show.
            var textColor = this.Resources.GetColor(Resource.Color.text);
            _textNrParticipants.SetTextColor(textColor);
            _textFreeSeats.SetTextColor(textColor);
            _textAccessCount.SetTextColor(textColor);
            _textNoAccessCount.SetTextColor(textColor);
            _textNrParticipants.Text = data.ParticipantCount.ToString();
            if(data.ParticipantCount > 0)
            {
                _textNrParticipants.SetTextColor(this.Resources.GetColor(Resource.Color.highlight));
            }

            // A positive MaxParticipants is a cap. For example, max 50 with 45 participants shows
            // "5" in orange, and 50 participants shows "0" in the plain colour. A max of 0 or less
            // shows "∞" in orange.
            if (data.MaxParticipants > 0)
            {
                int free = data.MaxParticipants - data.ParticipantCount;
                _textFreeSeats.Text = free.ToString();
                if(free > 0)
                {
                    _textFreeSeats.SetTextColor(this.Resources.GetColor(Resource.Color.darkOrange));
                }
            }
            else
            {
                _textFreeSeats.Text = "∞";
                _textFreeSeats.SetTextColor(this.Resources.GetColor(Resource.Color.darkOrange));
            }

            _hasAccessControl = data.HasAccessControl;
            // Example: 40 participants with 25 check-ins shows "25" highlighted and "15" not
            // checked in, in red. With no access control the whole block is hidden.
            if (data.HasAccessControl)
            {
                _layoutAccessControl.Visibility = ViewStates.Visible;
                if(data.CheckinCount > 0)
                {
                    _textAccessCount.SetTextColor(this.Resources.GetColor(Resource.Color.highlight));
                }
                _textAccessCount.Text = data.CheckinCount.ToString();

                var noCheck = data.ParticipantCount - data.CheckinCount;
                _textNoAccessCount.Text = noCheck.ToString();
                if(noCheck > 0)
                {
                    _textNoAccessCount.SetTextColor(this.Resources.GetColor(Resource.Color.avcRed));
                }
            }
            else
            {
                _layoutAccessControl.Visibility = ViewStates.Gone;
            }


            // All three dates are formatted with the app's current culture.
            var culture = ApplicationManager.Instance.CurrentCulture;
            _textDate.Text = _data.Schedule.ToCultureDate(culture, _data.Currency);
            _textSum.Text = _data.TotalSum.ToCulturePrice(_data.Currency);
            _textLocation.Text = _data.Location;

            _textEndDate.Text = _data.Enddate.ToCultureDate(culture, _data.Currency);
            _textDeadline.Text =  data.Deadline.ToCultureDate(culture, _data.Currency);

            // Setting Checked here raises CheckedChange when the handlers are attached.
            // _canUpdatePush is still false at this point, so UpdateSync ignores it.
            _switchDaily.Checked = data.PushDaily;
            _switchRealtime.Checked = data.PushRealtime;

            // Runs after _data is assigned so _isSubscription reflects the new FavoriteID.
            SetVisibility();
            _canUpdatePush = true;
        }

        private void SubscribeOnClick(object sender, EventArgs e)
        {
            SubscribeToEvent();
        }

        /// <summary>
        /// Toggles between the two panels once the service has removed or added the favourite.
        /// </summary>
        private async void SubscribeToEvent()
        {
            if (_isSubscription == true)
            {
                // If removal fails, the method returns with the flag and both panels unchanged and
                // no message shown.
                Response res = await ParticipantService.Instance.RemoveFavoriteEvent(_data.FavoriteID);
                if (res.IsSuccess == false)
                {
                    return;
                }

                _isSubscription = false;
                // The subscribe panel is made visible at alpha 0 and faded in while the
                // notification panel fades out. The EndListener then sets the notification panel
                // to Gone.
                _addFavoriteView.Alpha = 0;
                _addFavoriteView.Visibility = ViewStates.Visible;
                _notificationView.Animate()
                    .Alpha(0)
                    .SetDuration(2)
                    .SetListener(null);
                _addFavoriteView.Animate()
                    .Alpha(1)
                    .SetDuration(2)
                    .SetListener(new EndListener(_notificationView));
            }
            else
            {
                // Set before the request and cleared again when the add fails, as the subscribe
                // button then stays on screen.
                _isSubscription = true;
                AddFavoriteResponse res = await ParticipantService.Instance.AddFavoriteEvent(_data.ID);
                
                // A failed call and a FavoriteID below 1 are both treated as failure.
                if (res.IsSuccess == false || res.FavoriteID < 1)
                {
                    _isSubscription = false;
                    return;
                }

                Util.ShowToast(Resource.String.notification_add_favorite);
                // Storing the new id lets a later unsubscribe and UpdatePushOptions use it.
                _data.FavoriteID = res.FavoriteID;
                _notificationView.Alpha = 0;
                _notificationView.Visibility = ViewStates.Visible;
                // A view's animator keeps its listener between animations. Passing null removes an
                // EndListener left on this view by an earlier unsubscribe, which would otherwise
                // hide the notification panel at the end of this fade.
                _addFavoriteView.Animate()
                        .Alpha(0)
                        .SetDuration(1)
                        .SetListener(null);
                _notificationView.Animate()
                        .Alpha(1)
                        .SetDuration(2)
                        .SetListener(new EndListener(_addFavoriteView));
            }
        }

        /// <summary>
        /// When the fade-in it is attached to ends, it sets the panel that faded out to Gone, so
        /// that panel takes no space and no touches.
        /// </summary>
        class EndListener : Android.Animation.AnimatorListenerAdapter
        {
            readonly View _hideView;
            public EndListener(View hideView)
            {
                _hideView = hideView;
            }

            public override void OnAnimationEnd(Android.Animation.Animator animation)
            {
                base.OnAnimationEnd(animation);
                _hideView.Visibility = ViewStates.Gone;
            }
        }
    }
}
