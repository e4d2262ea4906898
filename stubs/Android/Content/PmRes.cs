// Stand-in for Mono.Android's Android.Content.PM (PackageManager, Permission, LaunchMode)
// and Android.Content.Res (Resources, Configuration) bindings, and Android.Util
// (Log, DisplayMetrics).
using System;
using Android.Graphics;
using Android.Host;

namespace Android.Content.PM
{
    public abstract class PackageManager : Java.Lang.Object
    {
        public const string FeatureCamera = "android.hardware.camera";
        public abstract bool HasSystemFeature(string name);
    }

    public enum Permission { Granted = 0, Denied = -1 }

    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
}

namespace Android.Content.Res
{
    public sealed class Configuration : Java.Lang.Object
    {
        public Java.Util.Locale Locale { get; set; }
    }

    /// <summary>The app's resources; one shared configuration, so a locale set through any context applies to all.</summary>
    public class Resources : Java.Lang.Object
    {
        public class NotFoundException : Exception
        {
            public NotFoundException(string name) : base(name) { }
        }

        internal static readonly Resources App = new Resources();
        readonly Configuration _config = new Configuration { Locale = new Java.Util.Locale("en", "US") };
        readonly Android.Util.DisplayMetrics _metrics = new Android.Util.DisplayMetrics();

        internal Resources() { }

        static ResourceTable T => ResourceTable.Current;
        internal Java.Util.Locale Locale => _config.Locale;

        public Android.Util.DisplayMetrics DisplayMetrics => _metrics;

        public void UpdateConfiguration(Configuration config, Android.Util.DisplayMetrics metrics)
        {
            // Only a non-null locale is taken here; the other configuration fields and the metrics
            // argument are ignored, unlike Android, which applies both.
            if (config?.Locale != null) _config.Locale = config.Locale;
        }

        public string GetString(int id) => T.GetString(id, Locale);
        public string[] GetStringArray(int id) => T.GetStringArray(id, Locale);
        public Java.Lang.ICharSequence[] GetTextArray(int id) => Android.Runtime.CharSequence.ArrayFromStringArray(GetStringArray(id));
        public Color GetColor(int id) => T.GetColor(id, Locale);
        public Android.Graphics.Drawables.Drawable GetDrawable(int id)
        {
            var r = T.Lookup(id) ?? throw new NotFoundException($"Drawable resource ID #0x{id:x}");
            return new Android.Graphics.Drawables.Drawable { Name = r.name };
        }
    }
}

namespace Android.Util
{
    public sealed class DisplayMetrics : Java.Lang.Object
    {
    }

    /// <summary>Logcat: written to standard error as "I/tag: message".</summary>
    public static class Log
    {
        static int Write(char level, string tag, string msg)
        {
            Console.Error.WriteLine($"{level}/{tag}: {msg}");
            return msg?.Length ?? 0;
        }
        public static int Verbose(string tag, string msg) => Write('V', tag, msg);
        public static int Info(string tag, string msg) => Write('I', tag, msg);
        public static int Warn(string tag, string msg) => Write('W', tag, msg);
        public static int Error(string tag, string msg) => Write('E', tag, msg);
    }
}
