// Stand-in for Mono.Android's Android.Content bindings: Context, ContextWrapper, Intent,
// ActivityFlags, BroadcastReceiver, shared preferences interfaces, dialog interfaces.
using System;
using System.Collections.Generic;
using Android.OS;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";

        protected Context() { }
        protected Context(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }

        public abstract Android.Content.Res.Resources Resources { get; }
        public abstract Context ApplicationContext { get; }
        public abstract Android.Content.PM.PackageManager PackageManager { get; }
        public abstract string PackageName { get; }
        public abstract Java.Lang.Object GetSystemService(string name);
        public abstract void StartActivity(Intent intent);

        public string GetString(int resId) => Resources.GetString(resId);
        public void StartActivity(Type type) => StartActivity(new Intent(this, type));
    }

    public class ContextWrapper : Context
    {
        Context _base;

        public ContextWrapper(Context @base) { _base = @base; }
        protected ContextWrapper(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        protected virtual void AttachBaseContext(Context @base) { _base = @base; }
        internal void Attach(Context @base) => AttachBaseContext(@base);

        public virtual Context BaseContext => _base;

        /// <summary>
        /// An unattached wrapper throws InvalidOperationException here, where Android's
        /// ContextWrapper throws NullPointerException from its null base.
        /// </summary>
        Context Base => _base ?? throw new InvalidOperationException("This context is not attached yet (used before OnCreate?)");
        public override Android.Content.Res.Resources Resources => Base.Resources;
        public override Context ApplicationContext => Base.ApplicationContext;
        public override Android.Content.PM.PackageManager PackageManager => Base.PackageManager;
        public override string PackageName => Base.PackageName;
        public override Java.Lang.Object GetSystemService(string name) => Base.GetSystemService(name);
        /// <summary>
        /// The start goes straight to the activity manager with this wrapper as the caller, instead
        /// of through the base context as in Android's ContextWrapper.
        /// </summary>
        public override void StartActivity(Intent intent) => Android.Host.ActivityManager.StartActivity(this, intent, -1);
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
        ClearTop = 0x04000000,
        ClearTask = 0x00008000,
        TaskOnHome = 0x00004000,
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionMain = "android.intent.action.MAIN";

        Bundle _extras;

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, Type type) { SetClass(packageContext, type); }
        public Intent(Intent o)
        {
            Action = o.Action; Data = o.Data; Flags = o.Flags; ComponentType = o.ComponentType;
            if (o._extras != null) _extras = new Bundle(o._extras);
        }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public ActivityFlags Flags { get; set; }
        internal Type ComponentType { get; set; }

        /// <summary>
        /// The package context is ignored and only the type is kept, whereas Android stores a
        /// component name built from the context's package and the class name.
        /// </summary>
        public Intent SetClass(Context packageContext, Type type) { ComponentType = type; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

        Bundle E => _extras ??= new Bundle();
        /// <summary>A copy of the extras, or null when there are none (as Android's getExtras()).</summary>
        public Bundle Extras => _extras == null ? null : new Bundle(_extras);

        public Intent PutExtra(string name, string value) { E.PutString(name, value); return this; }
        public Intent PutExtra(string name, int value) { E.PutInt(name, value); return this; }
        public Intent PutExtra(string name, bool value) { E.PutBoolean(name, value); return this; }

        public string GetStringExtra(string name) => _extras?.GetString(name);
        public int GetIntExtra(string name, int defaultValue) => _extras == null ? defaultValue : _extras.GetInt(name, defaultValue);
        public bool GetBooleanExtra(string name, bool defaultValue) => _extras == null ? defaultValue : _extras.GetBoolean(name, defaultValue);

        /// <summary>
        /// Flags print as enum names and the extras print in full, unlike Android's toString, which
        /// shows flags in hex and extras only as a marker.
        /// </summary>
        public override string ToString() => $"Intent {{ act={Action} dat={Data} cmp={ComponentType?.Name} flg={Flags} {_extras} }}";
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        protected BroadcastReceiver() { }
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public string Permission { get; set; }
    }

    public interface ISharedPreferences : Android.Runtime.IJavaObject
    {
        bool Contains(string key);
        ISharedPreferencesEditor Edit();
        bool GetBoolean(string key, bool defValue);
        int GetInt(string key, int defValue);
        string GetString(string key, string defValue);
        void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);
        void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);
    }

    public interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
    {
        void Apply();
        bool Commit();
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Remove(string key);
    }

    public interface ISharedPreferencesOnSharedPreferenceChangeListener : Android.Runtime.IJavaObject
    {
        void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key);
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public enum DialogButtonType { Positive = -1, Negative = -2, Neutral = -3 }
}
