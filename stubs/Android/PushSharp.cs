// Stand-in for PushSharp's GCM client for Xamarin.Android (PushSharp.Client: PushClient,
// PushHandlerServiceBase, PushHandlerBroadcastReceiverBase<T>, GCMConstants). Registration gives a
// made-up registration id kept in shared preferences; messages come from the device's `push` command.
using System;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Host;

namespace PushSharp.Client
{
    public static class GCMConstants
    {
        public const string INTENT_FROM_GCM_REGISTRATION_CALLBACK = "com.google.android.c2dm.intent.REGISTRATION";
        public const string INTENT_FROM_GCM_LIBRARY_RETRY = "com.google.android.gcm.intent.RETRY";
        public const string INTENT_FROM_GCM_MESSAGE = "com.google.android.c2dm.intent.RECEIVE";
        public const string EXTRA_REGISTRATION_ID = "registration_id";
        public const string EXTRA_UNREGISTERED = "unregistered";
        public const string PERMISSION_GCM_INTENTS = "com.google.android.c2dm.permission.SEND";
    }

    public static class PushClient
    {
        const string PrefsName = "com.google.android.gcm";
        const string RegIdKey = "regId";

        /// <summary>
        /// Does nothing here, where PushSharp's CheckDevice throws when the device lacks the Google
        /// services that GCM needs.
        /// </summary>
        public static void CheckDevice(Context context) { }

        /// <summary>Checks the app declares what GCM needs: the C2D_MESSAGE permission and a receiver guarded by the GCM permission for the message and registration actions.</summary>
        public static void CheckManifest(Context context)
        {
            var res = ResourceTable.Current;
            var permission = res.PackageName + ".permission.C2D_MESSAGE";
            if (!res.ManifestPermissions("permission").Contains(permission))
                throw new InvalidOperationException("Application does not define permission " + permission);
            var receivers = res.AppAssembly.GetTypes().Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t)
                && t.GetCustomAttribute<BroadcastReceiverAttribute>()?.Permission == GCMConstants.PERMISSION_GCM_INTENTS).ToList();
            if (receivers.Count == 0)
                throw new InvalidOperationException("No receiver allowed to receive " + GCMConstants.PERMISSION_GCM_INTENTS);
            foreach (var action in new[] { GCMConstants.INTENT_FROM_GCM_MESSAGE, GCMConstants.INTENT_FROM_GCM_REGISTRATION_CALLBACK })
            {
                bool found = receivers.Any(r => r.GetCustomAttributes<IntentFilterAttribute>().Any(f =>
                    f.Actions.Contains(action) && (f.Categories ?? new string[0]).Select(c => c.Replace("@PACKAGE_NAME@", res.PackageName)).Contains(res.PackageName)));
                if (!found)
                    throw new InvalidOperationException($"No receiver for action {action} and category {res.PackageName}");
            }
        }

        static ISharedPreferences Prefs => SharedPrefs.Get(PrefsName);

        public static string GetRegistrationId(Context context) => Prefs.GetString(RegIdKey, "");
        public static bool IsRegistered(Context context) => GetRegistrationId(context).Length > 0;

        /// <summary>Registers with GCM: the receiver hears the registration callback on the UI loop.</summary>
        public static void Register(Context context, params string[] senderIds)
        {
            if (senderIds == null || senderIds.Length == 0 || senderIds.Any(string.IsNullOrEmpty))
                throw new ArgumentException("No senderIds");
            var id = GetRegistrationId(context);
            // Reuses a stored id, or else makes one from 16 hex characters of a new GUID; no
            // request goes to GCM, whereas PushSharp's Register sends one.
            if (id.Length == 0) id = "gcm-" + Guid.NewGuid().ToString("N").Substring(0, 16);
            UiLoop.Main.Post(() => Deliver(new Intent(GCMConstants.INTENT_FROM_GCM_REGISTRATION_CALLBACK)
                .PutExtra(GCMConstants.EXTRA_REGISTRATION_ID, id)));
        }

        public static void UnRegister(Context context)
        {
            UiLoop.Main.Post(() => Deliver(new Intent(GCMConstants.INTENT_FROM_GCM_REGISTRATION_CALLBACK)
                .PutExtra(GCMConstants.EXTRA_UNREGISTERED, "true")));
        }

        /// <summary>A GCM message or callback reaches the app's receiver.</summary>
        internal static void Deliver(Intent intent)
        {
            var receiverType = ResourceTable.Current.AppAssembly.GetTypes().FirstOrDefault(t => !t.IsAbstract && Base(t) != null);
            if (receiverType == null)
            {
                Android.Util.Log.Error("GCMBroadcastReceiver", "the app has no PushHandlerBroadcastReceiverBase<T> receiver: intent dropped");
                return;
            }
            var receiver = (BroadcastReceiver)Activator.CreateInstance(receiverType);
            receiver.OnReceive(Application.Context, intent);
        }

        static Type Base(Type t)
        {
            for (var b = t.BaseType; b != null; b = b.BaseType)
                if (b.IsGenericType && b.GetGenericTypeDefinition() == typeof(PushHandlerBroadcastReceiverBase<>)) return b;
            return null;
        }

        internal static void Handle(PushHandlerServiceBase service, Context context, Intent intent)
        {
            // Only registration and message intents are handled here, so an error extra or the
            // retry action never reaches OnError or OnRecoverableError, unlike PushSharp.
            if (intent.Action == GCMConstants.INTENT_FROM_GCM_REGISTRATION_CALLBACK)
            {
                var id = intent.GetStringExtra(GCMConstants.EXTRA_REGISTRATION_ID);
                if (id != null)
                {
                    Prefs.Edit().PutString(RegIdKey, id).Commit();
                    service.Registered(context, id);
                }
                else if (intent.GetStringExtra(GCMConstants.EXTRA_UNREGISTERED) != null)
                {
                    var old = GetRegistrationId(context);
                    Prefs.Edit().Remove(RegIdKey).Commit();
                    service.UnRegistered(context, old);
                }
            }
            else if (intent.Action == GCMConstants.INTENT_FROM_GCM_MESSAGE)
            {
                if (!IsRegistered(context))
                {
                    Phone.Event("push: dropped, the device is not registered with GCM");
                    return;
                }
                service.Message(context, intent);
            }
        }
    }

    public abstract class PushHandlerServiceBase : Service
    {
        /// <summary>
        /// The sender ids are ignored.
        /// </summary>
        protected PushHandlerServiceBase(params string[] senderIds) { }

        protected abstract void OnMessage(Context context, Intent intent);
        protected abstract void OnError(Context context, string errorId);
        protected abstract void OnRegistered(Context context, string registrationId);
        protected abstract void OnUnRegistered(Context context, string registrationId);
        protected virtual bool OnRecoverableError(Context context, string errorId) => true;

        internal void Registered(Context c, string id) => OnRegistered(c, id);
        internal void UnRegistered(Context c, string id) => OnUnRegistered(c, id);
        internal void Message(Context c, Intent i) => OnMessage(c, i);
    }

    /// <summary>Receives GCM intents and hands them to a new instance of the push service T.</summary>
    public abstract class PushHandlerBroadcastReceiverBase<TIntentService> : BroadcastReceiver where TIntentService : PushHandlerServiceBase
    {
        public override void OnReceive(Context context, Intent intent)
        {
            // Runs a new service instance synchronously on the caller and destroys it afterwards,
            // where PushSharp's receiver takes a wake lock and starts the service.
            var service = Activator.CreateInstance<TIntentService>();
            service.Attach(new ContextImpl());
            service.OnCreate();
            try { PushClient.Handle(service, context, intent); }
            finally { service.OnDestroy(); }
        }
    }
}
