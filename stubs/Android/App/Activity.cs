// Stand-in for Mono.Android's Android.App bindings: Application, Activity, ListActivity, ActionBar,
// Service. The lifecycle is driven by the device's activity manager (Host/ActivityManager.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Host;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        public Application() : base(null) { }
        public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>The application context, set when the app starts.</summary>
        public static Context Context { get; internal set; }

        public virtual void OnCreate() { }
    }

    public class ActionBar : Java.Lang.Object
    {
        /// <summary>
        /// Does nothing in this stub; Android switches the action bar to the given tab or list item
        /// and notifies its navigation listener.
        /// </summary>
        public virtual void SetSelectedNavigationItem(int position) { }
    }

    public abstract class Service : ContextWrapper
    {
        protected Service() : base(null) { }
        public virtual void OnCreate() { }
        public virtual void OnDestroy() { }
    }

    internal enum ActivityState { Initialized, Created, Started, Resumed, Destroyed }

    public class Activity : ContextThemeWrapper
    {
        internal ActivityRecord Record;
        internal ActivityState State = ActivityState.Initialized;
        internal readonly FrameLayout Decor;
        internal readonly FrameLayout ContentFrame;
        internal readonly List<Dialog> Dialogs = new List<Dialog>();
        internal ActionModeImpl ActionModeImpl;
        internal MenuImpl OptionsMenu;
        internal bool OptionsMenuInvalid = true;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;
        internal readonly FragmentHost Fragments;
        Intent _intent;
        string _title;

        public Activity()
        {
            Decor = new DecorView(this);
            ContentFrame = new FrameLayout(this) { Id = Android.Resource.Id.Content };
            Decor.AddView(ContentFrame);
            Fragments = new FragmentHost(this);
        }

        sealed class DecorView : FrameLayout { internal DecorView(Context c) : base(c) { } }

        // ---------------------------------------------------------------- lifecycle callbacks
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        protected virtual void OnRestoreInstanceState(Bundle savedInstanceState) { }

        /// <summary>
        /// Only fragment state is saved here; Android's default also saves the state of each view
        /// in the hierarchy that has an id, and OnRestoreInstanceState, empty in this stub, puts it
        /// back.
        /// </summary>
        protected virtual void OnSaveInstanceState(Bundle outState)
        {
            var fragments = Fragments.SaveState();
            if (fragments != null) outState.PutBundle("android:fragments", fragments);
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnBackPressed() => Finish();
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        // ---------------------------------------------------------------- API
        public virtual Intent Intent { get => _intent; set => _intent = value; }
        public bool IsFinishing { get; internal set; }
        public bool IsDestroyed => State == ActivityState.Destroyed;

        /// <summary>
        /// Read-only in this stub and filled only from the record's label when the activity is
        /// attached; Android also lets code set the title.
        /// </summary>
        public string Title
        {
            get => _title;
        }

        public virtual LayoutInflater LayoutInflater => LayoutInflater.FromContext(this);
        public virtual MenuInflater MenuInflater => new MenuInflater(this);
        /// <summary>
        /// A new FragmentManager on each call, though all of them share the activity's
        /// FragmentHost; Android returns the same manager for the activity every time.
        /// </summary>
        public virtual FragmentManager FragmentManager => new FragmentManager(Fragments);
        /// <summary>
        /// Always null in this stub, so code that calls into the action bar gets a
        /// NullReferenceException; Android returns the window's action bar when the theme has one.
        /// </summary>
        public virtual ActionBar ActionBar => null;

        public virtual void SetContentView(int layoutResID)
        {
            ContentFrame.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, ContentFrame, true);
            OnContentChangedInternal();
        }

        public virtual void SetContentView(View view)
        {
            ContentFrame.RemoveAllViews();
            ContentFrame.AddView(view);
            OnContentChangedInternal();
        }

        internal virtual void OnContentChangedInternal() { }

        public virtual View FindViewById(int id) => Decor.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => Decor.FindViewById<T>(id);

        public override void StartActivity(Intent intent) => ActivityManager.StartActivity(this, intent, -1);
        public void StartActivityForResult(Intent intent, int requestCode) => ActivityManager.StartActivity(this, intent, requestCode);

        public void SetResult(Result resultCode, Intent data) { ResultCode = resultCode; ResultData = data; }

        public virtual void Finish() => ActivityManager.Finish(this);
        public virtual void Recreate() => ActivityManager.Recreate(this);

        internal ActionMode CurrentActionMode => ActionModeImpl;

        public virtual ActionMode StartActionMode(ActionMode.ICallback callback)
        {
            ActionModeImpl?.Finish();
            var mode = new ActionModeImpl(this, callback);
            if (!callback.OnCreateActionMode(mode, mode.Menu)) return null;
            callback.OnPrepareActionMode(mode, mode.Menu);
            ActionModeImpl = mode;
            return mode;
        }

        internal void ActionModeFinished(ActionModeImpl mode)
        {
            if (ActionModeImpl != mode) return;
            ActionModeImpl = null;
            foreach (var list in Walk(Decor).OfType<AbsListView>())
                if (list.ChoiceMode == ChoiceMode.MultipleModal && list.CheckedPositions.Count > 0) { list.ClearChoices(); list.InvalidateViews(); }
        }

        static IEnumerable<View> Walk(View v) => new[] { v }.Concat(v.Children.SelectMany(Walk));

        // ---------------------------------------------------------------- driven by the activity manager
        internal void Attach(ActivityRecord record, Context baseContext)
        {
            Record = record;
            Attach(baseContext);
            _intent = record.Intent;
            _title = record.Label;
        }

        internal void PerformCreate(Bundle saved)
        {
            Fragments.Restore(saved?.GetBundle("android:fragments"));
            OnCreate(saved);
            State = ActivityState.Created;
            Fragments.SetHostState(FragmentHost.ActivityCreated);
        }

        internal void PerformStart()
        {
            Fragments.ExecPending();
            OnStart();
            State = ActivityState.Started;
            Fragments.SetHostState(FragmentHost.Started);
        }

        internal void PerformRestoreInstanceState(Bundle saved) => OnRestoreInstanceState(saved);

        internal void PerformResume()
        {
            OnResume();
            State = ActivityState.Resumed;
            Fragments.SetHostState(FragmentHost.Resumed);
            ActivityManager.RequestLayout();
        }

        internal void PerformPause()
        {
            Fragments.SetHostState(FragmentHost.Started);
            OnPause();
            State = ActivityState.Started;
        }

        internal void PerformStop()
        {
            Fragments.SetHostState(FragmentHost.ActivityCreated);
            OnStop();
            State = ActivityState.Created;
        }

        internal void PerformDestroy()
        {
            ActionModeImpl?.Finish();
            foreach (var d in Dialogs.ToList()) d.DismissLeaked();
            Fragments.SetHostState(FragmentHost.Initializing);
            OnDestroy();
            State = ActivityState.Destroyed;
        }

        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
        internal void PerformSaveInstanceState(Bundle outState) => OnSaveInstanceState(outState);

        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        /// <summary>Builds the options menu when it is missing or invalidated (Android does this once the activity shows).</summary>
        internal void EnsureOptionsMenu()
        {
            if (!OptionsMenuInvalid) return;
            OptionsMenuInvalid = false;
            var menu = new MenuImpl();
            OptionsMenu = OnCreateOptionsMenu(menu) ? menu : null;
        }

        internal bool MenuItemSelected(IMenuItem item) => OnOptionsItemSelected(item);
    }

    public class ListActivity : Activity
    {
        ListView _list;

        public ListView ListView { get { EnsureList(); return _list; } }

        public IListAdapter ListAdapter
        {
            set => ListView.Adapter = value;
        }

        internal override void OnContentChangedInternal()
        {
            _list = FindViewById(Android.Resource.Id.List) as ListView
                ?? throw new InvalidOperationException("Your content must have a ListView whose id attribute is 'android.R.id.list'");
        }

        void EnsureList()
        {
            if (_list != null) return;
            SetContentView(new ListView(this) { Id = Android.Resource.Id.List });
        }
    }
}
