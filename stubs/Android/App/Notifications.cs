// Stand-in for Mono.Android's Android.App notification bindings (Notification, NotificationManager,
// PendingIntent, PendingIntentFlags) and Android.Media.MediaPlayer.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Host;

namespace Android.App
{
    public class Notification : Java.Lang.Object
    {
        internal string Title, Text, Info;
        internal readonly List<string> Lines = new List<string>();
        internal int Number;
        internal bool AutoCancel;
        internal PendingIntent ContentIntent;
    }

    public class NotificationManager : Java.Lang.Object
    {
        internal NotificationManager() { }
        public void Notify(int id, Notification notification) => Phone.Notify(id, notification);
    }

    [Flags]
    public enum PendingIntentFlags { UpdateCurrent = 0x08000000 }

    /// <summary>Intents to start later: one activity, or a back stack of them (TaskStackBuilder).</summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        internal readonly Intent[] Intents;
        PendingIntent(Intent[] intents) { Intents = intents; }

        internal static PendingIntent ForActivities(Intent[] intents) => new PendingIntent(intents);

        public void Send() => ActivityManager.StartFromPendingIntent(this);
    }
}

namespace Android.Media
{
    /// <summary>Plays a raw resource: the device reports "sound: NAME".</summary>
    public class MediaPlayer : Java.Lang.Object
    {
        string _name;
        public event EventHandler Completion;

        public static MediaPlayer Create(Context context, int resid)
        {
            var name = ResourceTable.Current.NameOf(resid);
            if (name == null || !ResourceTable.Current.HasFile(resid))
            {
                Android.Util.Log.Error("MediaPlayer", $"create failed: no raw resource 0x{resid:x}");
                return null;
            }
            return new MediaPlayer { _name = name };
        }

        public void Start()
        {
            Phone.Event($"sound: {_name}");
            // Completion is posted to the UI loop at once, with no playback time, while Android
            // raises it only when the sound has finished playing.
            UiLoop.Main.Post(() => Completion?.Invoke(this, EventArgs.Empty));
        }
        /// <summary>
        /// Does nothing here; Android frees the player.
        /// </summary>
        public void Release() { }
    }
}
