// Stand-in for Android's activity manager: one task's back stack, launch modes and intent flags,
// the lifecycle in Android's order, results, recreation. Internal machinery of the device.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.Host
{
    internal sealed class ActivityRecord
    {
        internal Type Type;
        internal Intent Intent;
        internal Activity Instance;
        internal Bundle Saved;
        internal ActivityRecord ResultTo;
        internal int RequestCode = -1;
        internal ActivityAttribute Info;

        internal ActivityRecord(Type type, Intent intent)
        {
            Type = type;
            Intent = intent;
            Info = type.GetCustomAttribute<ActivityAttribute>() ?? new ActivityAttribute();
        }

        internal bool NoHistory => Info.NoHistory;
        /// <summary>Dialog-themed activities leave the one below visible (paused, not stopped).</summary>
        internal bool Translucent => Info.Theme?.Contains("Dialog") == true || Info.Theme?.Contains("Translucent") == true;
        internal string Label
        {
            get
            {
                var label = Info.Label ?? Phone.AppLabel;
                try { return ResourceTable.Current.ResolveText(label, Android.Content.Res.Resources.App.Locale); }
                catch (Exception) { return label; }
            }
        }
    }

    internal static class ActivityManager
    {
        internal static readonly List<ActivityRecord> Stack = new List<ActivityRecord>();
        static bool s_layoutRequested = true;

        internal static ActivityRecord Top => Stack.LastOrDefault();
        internal static Activity TopActivity => Top?.Instance;

        internal static void RequestLayout() => s_layoutRequested = true;

        /// <summary>The layout pass over what is visible: the top activity and its dialogs.</summary>
        internal static bool Layout()
        {
            var top = TopActivity;
            if (top == null || top.State != ActivityState.Resumed) return false;
            bool any = false;
            if (s_layoutRequested) { s_layoutRequested = false; any = true; }
            top.EnsureOptionsMenu();
            any |= top.Decor.OnLayoutPass();
            foreach (var d in top.Dialogs.ToList()) any |= d.Content.OnLayoutPass();
            return any;
        }

        static ActivityRecord RecordOf(Context c) => Phone.ActivityOf(c)?.Record;

        internal static Type ResolveActivity(Intent intent)
        {
            var t = intent.ComponentType;
            // Only explicit intents resolve: an intent without a component type throws here,
            // except for the web-link case in StartActivity, whereas Android would match it
            // against declared intent filters.
            if (t == null || !typeof(Activity).IsAssignableFrom(t) || t.IsAbstract)
                throw new ActivityNotFoundException($"No Activity found to handle {intent}");
            if (t.GetCustomAttribute<ActivityAttribute>() == null)
                throw new ActivityNotFoundException($"Unable to find explicit activity class {t.FullName}; have you declared this activity in your AndroidManifest.xml ([Activity])?");
            return t;
        }

        /// <summary>startActivity: checked now, carried out on the UI loop as Android does.</summary>
        internal static void StartActivity(Context caller, Intent intent, int requestCode)
        {
            if (intent.ComponentType == null && intent.Action == Intent.ActionView && intent.Data != null
                && (intent.Data.Scheme == "http" || intent.Data.Scheme == "https"))
            {
                Phone.Event($"browser: {intent.Data}");
                return;
            }
            var type = ResolveActivity(intent);
            var from = RecordOf(caller);
            var copy = new Intent(intent);
            UiLoop.Main.Post(() => DoStart(type, copy, requestCode >= 0 ? from : null, requestCode));
        }

        internal static void Finish(Activity a)
        {
            a.IsFinishing = true;
            UiLoop.Main.Post(() => DoFinish(a.Record));
        }

        static void DoStart(Type type, Intent intent, ActivityRecord resultTo, int requestCode)
        {
            var rec = new ActivityRecord(type, intent) { ResultTo = resultTo, RequestCode = requestCode };
            var flags = intent.Flags;
            // This models a single task, so NewTask alone changes nothing and only empties the
            // stack when combined with ClearTask, whereas Android can place the activity in
            // another task.
            if (flags.HasFlag(ActivityFlags.NewTask) && flags.HasFlag(ActivityFlags.ClearTask))
            {
                ClearAll();
                Launch(rec);
                return;
            }
            var existing = Stack.LastOrDefault(r => r.Type == type && r.Instance?.IsFinishing != true);
            var mode = rec.Info.LaunchMode;
            // SingleInstance is handled like SingleTask within the one stack, whereas Android
            // gives it a task of its own. With ClearTop on a standard-mode activity, the existing
            // instance receives OnNewIntent here, whereas Android finishes and recreates it unless
            // the single-top flag is also set.
            if (existing != null && (mode == LaunchMode.SingleTask || mode == LaunchMode.SingleInstance || flags.HasFlag(ActivityFlags.ClearTop)))
            {
                foreach (var above in Stack.Skip(Stack.IndexOf(existing) + 1).Reverse().ToList()) Remove(above);
                Deliver(existing, intent);
                return;
            }
            // Only the declared SingleTop launch mode leads here; Android also honours a
            // single-top intent flag, which this flag set lacks.
            if (Top != null && Top.Type == type && Top.Instance?.IsFinishing != true && mode == LaunchMode.SingleTop)
            {
                Deliver(Top, intent);
                return;
            }
            Launch(rec);
        }

        /// <summary>An existing instance comes forward and gets OnNewIntent.</summary>
        static void Deliver(ActivityRecord rec, Intent intent)
        {
            if (rec.Instance == null) { rec.Intent = intent; SyncTop(); return; }
            var a = rec.Instance;
            if (a.State == ActivityState.Resumed) a.PerformPause();
            if (a.State == ActivityState.Created) a.PerformStart();
            a.PerformNewIntent(intent);
            SyncTop();
        }

        /// <summary>Creates the activity on top: the one below pauses, the new one is created, started and resumed, then the one below stops.</summary>
        static void Launch(ActivityRecord rec)
        {
            var prev = Top;
            if (prev?.Instance?.State == ActivityState.Resumed) prev.Instance.PerformPause();
            Stack.Add(rec);
            if (!Create(rec))
            {
                SyncTop();
                return;
            }
            SyncTop();
            if (prev?.Instance != null && Stack.Contains(prev) && !rec.Translucent && Top == rec)
            {
                if (prev.Instance.State == ActivityState.Started) prev.Instance.PerformStop();
                if (prev.NoHistory) Remove(prev);
            }
        }

        /// <summary>Instantiates and creates the record's activity; false if it finished in OnCreate (then it is gone).</summary>
        static bool Create(ActivityRecord rec)
        {
            var a = (Activity)Activator.CreateInstance(rec.Type);
            rec.Instance = a;
            a.Attach(rec, new ContextImpl());
            var saved = rec.Saved;
            rec.Saved = null;
            a.PerformCreate(saved);
            if (a.IsFinishing)
            {
                Stack.Remove(rec);
                a.PerformDestroy();
                return false;
            }
            a.PerformStart();
            if (saved != null) a.PerformRestoreInstanceState(saved);
            return true;
        }

        /// <summary>Brings the top activity to the state the screen allows: resumed, or paused under a prompt, or stopped under the scanner.</summary>
        internal static void SyncTop()
        {
            var rec = Top;
            if (rec == null) return;
            if (rec.Instance == null && !Create(rec)) { SyncTop(); return; }
            var a = rec.Instance;
            var target = Phone.Scanner != null ? ActivityState.Created : Phone.Prompt != null ? ActivityState.Started : ActivityState.Resumed;
            if (a.State == ActivityState.Resumed && target < ActivityState.Resumed) a.PerformPause();
            if (a.State == ActivityState.Started && target < ActivityState.Started) a.PerformStop();
            if (a.State == ActivityState.Created && target >= ActivityState.Started) a.PerformStart();
            if (a.State == ActivityState.Started && target == ActivityState.Resumed) a.PerformResume();
            RequestLayout();
        }

        static void DoFinish(ActivityRecord rec)
        {
            if (rec == null || !Stack.Contains(rec)) return;
            var wasTop = rec == Top;
            var a = rec.Instance;
            if (a?.State == ActivityState.Resumed) a.PerformPause();
            Stack.Remove(rec);
            if (a != null && (a.ResultCode != Result.Canceled || a.ResultData != null))
                Phone.Event($"result: {rec.Type.Name} {a.ResultCode}" + string.Concat(
                    (a.ResultData?.Extras?.Map ?? new Dictionary<string, object>()).Select(kv => $" {kv.Key}={kv.Value}")));
            if (wasTop)
            {
                var next = Top;
                if (next != null && rec.ResultTo == next && next.Instance != null && a != null)
                {
                    if (next.Instance.State == ActivityState.Created) next.Instance.PerformStart();
                    next.Instance.PerformActivityResult(rec.RequestCode, a.ResultCode, a.ResultData);
                }
                SyncTop();
            }
            if (a != null) Destroy(a);
        }

        static void Destroy(Activity a)
        {
            if (a.State == ActivityState.Resumed) a.PerformPause();
            if (a.State == ActivityState.Started) a.PerformStop();
            if (a.State != ActivityState.Destroyed) a.PerformDestroy();
        }

        /// <summary>Finishes an activity below the top (or any) without resuming anything.</summary>
        static void Remove(ActivityRecord rec)
        {
            Stack.Remove(rec);
            if (rec.Instance != null) { rec.Instance.IsFinishing = true; Destroy(rec.Instance); }
        }

        static void ClearAll()
        {
            foreach (var r in Stack.AsEnumerable().Reverse().ToList()) Remove(r);
        }

        /// <summary>A configuration change: the activity is saved, destroyed and created anew with the saved state.</summary>
        internal static void Rotate()
        {
            var rec = Top;
            if (rec?.Instance == null) return;
            DoRecreate(rec);
        }

        internal static void Recreate(Activity a) => UiLoop.Main.Post(() => { if (Stack.Contains(a.Record)) DoRecreate(a.Record); });

        static void DoRecreate(ActivityRecord rec)
        {
            var a = rec.Instance;
            var wasTop = rec == Top;
            if (a.State == ActivityState.Resumed) a.PerformPause();
            var state = new Bundle();
            a.PerformSaveInstanceState(state);
            Destroy(a);
            rec.Instance = null;
            rec.Saved = state;
            rec.Intent = a.Intent ?? rec.Intent;
            if (!wasTop) return;
            if (!Create(rec)) { SyncTop(); return; }
            SyncTop();
        }

        /// <summary>Back with nothing over the activity.</summary>
        internal static void Back()
        {
            var a = TopActivity;
            a?.OnBackPressed();
        }

        /// <summary>A pending intent is sent: a single activity is started; a back stack replaces the task, its lower activities made only when reached.</summary>
        internal static void StartFromPendingIntent(PendingIntent pi)
        {
            var intents = pi.Intents;
            if (intents.Length == 1) { StartActivity(Application.Context, intents[0], -1); return; }
            foreach (var i in intents) ResolveActivity(i);
            UiLoop.Main.Post(() =>
            {
                if (intents[0].Flags.HasFlag(ActivityFlags.ClearTask)) ClearAll();
                else if (Top?.Instance?.State == ActivityState.Resumed) Top.Instance.PerformPause();
                foreach (var i in intents.Take(intents.Length - 1))
                    Stack.Add(new ActivityRecord(ResolveActivity(i), new Intent(i)));
                var last = intents[intents.Length - 1];
                Launch(new ActivityRecord(ResolveActivity(last), new Intent(last)));
            });
        }

        /// <summary>The toolbar's up arrow: the activity hears Home; unhandled, it goes to its declared parent.</summary>
        internal static bool NavigateUp()
        {
            var a = TopActivity;
            var bar = (a as Android.Support.V7.App.AppCompatActivity)?.SupportActionBar;
            if (a == null || bar == null || !bar.HomeAsUp) return false;
            var home = new Android.Views.MenuItemImpl(Android.Resource.Id.Home, "Up");
            if (a.MenuItemSelected(home)) return true;
            var parent = a.Record.Info.ParentActivity;
            if (parent != null)
            {
                a.StartActivity(new Intent(a, parent).AddFlags(ActivityFlags.ClearTop));
                a.Finish();
            }
            return true;
        }
    }

    /// <summary>The base context of the app's components.</summary>
    internal sealed class ContextImpl : Context
    {
        public override Android.Content.Res.Resources Resources => Android.Content.Res.Resources.App;
        public override Context ApplicationContext => (Context)Phone.App ?? this;
        public override PackageManager PackageManager => PackageManagerImpl.Instance;
        public override string PackageName => ResourceTable.Current.PackageName;
        public override Java.Lang.Object GetSystemService(string name) => Phone.GetSystemService(name);
        public override void StartActivity(Intent intent) => ActivityManager.StartActivity(this, intent, -1);
    }

    internal sealed class PackageManagerImpl : PackageManager
    {
        internal static readonly PackageManagerImpl Instance = new PackageManagerImpl();
        /// <summary>This phone has a camera.</summary>
        public override bool HasSystemFeature(string name) => name == FeatureCamera || name == "android.hardware.camera.any";
    }
}
