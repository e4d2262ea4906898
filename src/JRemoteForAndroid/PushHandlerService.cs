/*
 * Handles push registration and incoming push messages. On registration it reports the new
 * registration ID, together with the previous one and the stored device number, to the participant
 * service, then saves both locally. An incoming message carries a total count, a mode and a packed
 * list of events. These are parsed into private `Event` records and turned into one notification.
 * A tap on that notification opens either the favorites screen or a single event's detail screen,
 * depending on how many events arrived.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using PushSharp.Client;
using AndroidAccessControl.CODE;
using VelviRio.Shared;
using AndroidAccessControl.Activities;
using Android.Support.V4.App;
using Android.Graphics;
using System.Collections.Generic;

namespace JRemoteForAndroid
{
	[Service] //Must use the service tag
	public class PushHandlerService : PushHandlerServiceBase
	{
        /// <summary>
        /// The sender IDs come from the broadcast receiver, so registration uses the same senders
        /// it listens for.
        /// </summary>
        public PushHandlerService() : base(PushHandlerBroadcastReceiver.SENDER_IDS)
        {
        }

        protected async override void OnRegistered(Context context, string registrationId)
        {
            Log.Verbose("PushSharp-GCM", "GCM Registered: " + registrationId);
            var oldDeviceID = SettingsManager.Instance.DeviceID;
            var response = await ParticipantService.Instance.RegisterDeviceID(oldDeviceID, registrationId, DevicePlatform.Android, true, SettingsManager.Instance.DID);
            // The new registration ID is saved whatever the response. `DID` changes only when the
            // server returns a positive device number; otherwise the earlier one is kept.
            SettingsManager.Instance.DeviceID = registrationId;
            if (response.IsSuccess && response.DeviceID > 0)
            {
                SettingsManager.Instance.DID = response.DeviceID;
            }
        }

        protected async override void OnUnRegistered(Context context, string registrationId)
        {
            Log.Verbose("PushSharp-GCM", "GCM Unregistered: " + registrationId);
            await ParticipantService.Instance.UnRegisterDeviceID(registrationId, DevicePlatform.Android, SettingsManager.Instance.DID);
        }

        protected override void OnMessage(Context context, Intent intent)
        {
            Log.Info("PushSharp-GCM", "GCM Message Received!");

            // Defaults when a key is missing. A missing "Mode" therefore falls into case 0 below.
            var count = 0;
            var mode = 0;
            var events = new List<Event>();

            var ev = string.Empty;

            if (intent != null && intent.Extras != null)
            {
                // Keys other than the three below are ignored. Values are converted to strings
                // first, then to numbers where needed.
                foreach (var key in intent.Extras.KeySet())
                {
                    switch (key)
                    {
                        case "Count":
                            count = intent.Extras.Get(key).ToString().ToInt();
                            break;
                        case "Mode":
                            mode = intent.Extras.Get(key).ToString().ToInt();
                            break;
                        case "Events":
                            ev = intent.Extras.Get(key).ToString();
                            break;
                    }
                }
            }

            // Without an "Events" value no notification is shown, even if "Count" was sent.
            if (string.IsNullOrEmpty(ev))
                return;
            // Expected shape: entries separated by commas, fields separated by "**" as name, ID,
            // count. For example, "Alpha**12**3,Beta**40**1" gives two events, Alpha with ID "12"
            // and count "3", and Beta with ID "40" and count "1".
            var parts = ev.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            foreach (var part in parts)
            {
                var pushEvent = new Event();
                var values = part.Split(new string[] { "**" }, System.StringSplitOptions.RemoveEmptyEntries);
                pushEvent.Name = values[0];
                pushEvent.ID = values[1];
                pushEvent.Count = values[2];
                events.Add(pushEvent);
            }

            createNotification(count, mode, events);
        }

        void createNotification(int count, int mode, List<Event> events)
        {

            // More than one event gives an inbox-style notification that opens favorites. Exactly
            // one gives a plain notification that opens that event's detail.
            var multipleEvents = events.Count > 1;
            var mod = string.Empty;
            // Any mode outside 0–2 leaves the title empty.
            switch (mode)
            {
                case 0:
                    mod = Resources.GetString(Resource.String.countingScan);
                    break;
                case 1:
                    mod = Resources.GetString(Resource.String.countingLeave);
                    break;
                case 2:
                    mod = Resources.GetString(Resource.String.countingLate);
                    break;
            }

            // Created for detail first; for several events `SetClass` retargets the same intent to
            // favorites.
            var resultIntent = new Intent(this, typeof(EventDetailActivity));
            // The stack builder adds the target's declared parent activities, so Back from the
            // opened screen goes through them.
            Android.Support.V4.App.TaskStackBuilder stackBuilder = Android.Support.V4.App.TaskStackBuilder.Create(this);
            if (multipleEvents)
            {
                resultIntent.SetClass(this, typeof(FavoritesActivity));
                stackBuilder.AddParentStack(Java.Lang.Class.FromType(typeof(FavoritesActivity)));
            }
            else
            {
                var evID = events[0].ID.ToInt();
                resultIntent.PutExtra("eventID", evID);
                stackBuilder.AddParentStack(Java.Lang.Class.FromType(typeof(EventDetailActivity)));
            }
            stackBuilder.AddNextIntent(resultIntent);
            // With request code 0 and `UpdateCurrent`, an existing matching pending intent is
            // reused and takes this intent's extras.
            var resultPendingIntent = stackBuilder.GetPendingIntent(0, (int)PendingIntentFlags.UpdateCurrent);

            var builder = new NotificationCompat.Builder(this)
                .SetAutoCancel(true)
                .SetContentIntent(resultPendingIntent)
                .SetContentTitle(mod)
                .SetSmallIcon(Resource.Drawable.xamarin_logo)
                .SetContentInfo(count.ToString());

            // Filled with the number of events and the total count, e.g. 2 and 4 for two events
            // totalling four.
            var summary = string.Format(this.Resources.GetString(Resource.String.countEvents), events.Count, count);

            if (multipleEvents)
            {
                builder.SetContentText(summary);
                var inboxStyle = new NotificationCompat.InboxStyle();
                inboxStyle.SetBigContentTitle(mod);
                inboxStyle.SetSummaryText(summary);
                foreach (var ev in events)
                {
                    // Renders like "(3) Alpha".
                    var line = string.Format("({0}) {1}", ev.Count, ev.Name);
                    inboxStyle.AddLine(line);
                }
                builder.SetStyle(inboxStyle);
            }
            else
            {
                var ev = events[0];
                builder.SetContentText(ev.Name);
                // The badge number comes from the event's count string.
                builder.SetNumber(ev.Count.ToInt());
            }

            var notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
            // The mode doubles as the notification ID. A new message with the same mode replaces
            // the shown notification; different modes appear side by side.
            notificationManager.Notify(mode, builder.Build());

        }

        protected override bool OnRecoverableError(Context context, string errorId)
        {
            Log.Warn("PushSharp-GCM", "Recoverable Error: " + errorId);
            // The base class decides whether the error is retried.
            return base.OnRecoverableError(context, errorId);
        }

        protected override void OnError(Context context, string errorId)
        {
            Log.Error("PushSharp-GCM", "GCM Error: " + errorId);
        }

        /// <summary>
        /// Keeps fields as the strings received in the push. They are converted with `ToInt` only
        /// where a number is needed.
        /// </summary>
        private class Event
        {
            public string Name { get; set; }
            public string Count { get; set; }
            public string ID { get; set; }
        }
    }
}
