// Stand-in for Mono.Android's Android.Content.PM (PackageManager, Permission, LaunchMode, ConfigChanges,
// ScreenOrientation) and Android.Content.Res (Resources, Configuration) bindings, and Android.Util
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

    [Flags]
    public enum ConfigChanges
    {
        Mcc = 1, Mnc = 2, Locale = 4, Touchscreen = 8, Keyboard = 16, KeyboardHidden = 32, Navigation = 64,
        Orientation = 128, ScreenLayout = 256, UiMode = 512, ScreenSize = 1024, SmallestScreenSize = 2048,
        Density = 4096, LayoutDirection = 8192, FontScale = 1073741824,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1, Landscape = 0, Portrait = 1, User = 2, Behind = 3, Sensor = 4, Nosensor = 5,
        SensorLandscape = 6, SensorPortrait = 7, ReverseLandscape = 8, ReversePortrait = 9, FullSensor = 10,
        UserLandscape = 11, UserPortrait = 12, FullUser = 13, Locked = 14,
    }
}

namespace Android.Content.Res
{
    public sealed class Configuration : Java.Lang.Object
    {
        public Configuration() { }
        public Configuration(Configuration o) { Locale = o.Locale; }
        public Java.Util.Locale Locale { get; set; }
        public void SetLocale(Java.Util.Locale loc) { Locale = loc; }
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

        public Configuration Configuration => new Configuration(_config);
        public Android.Util.DisplayMetrics DisplayMetrics => _metrics;

        public void UpdateConfiguration(Configuration config, Android.Util.DisplayMetrics metrics)
        {
            if (config?.Locale != null) _config.Locale = config.Locale;
        }

        public string GetString(int id) => T.GetString(id, Locale);
        public string GetString(int id, params Java.Lang.Object[] formatArgs)
            => JavaFormat(GetString(id), formatArgs);
        public Java.Lang.ICharSequence GetText(int id) => new Java.Lang.String(GetString(id));
        public string[] GetStringArray(int id) => T.GetStringArray(id, Locale);
        public Java.Lang.ICharSequence[] GetTextArray(int id) => Android.Runtime.CharSequence.ArrayFromStringArray(GetStringArray(id));
        public int[] GetIntArray(int id) => T.GetIntArray(id, Locale);
        public Color GetColor(int id) => T.GetColor(id, Locale);
        public Color GetColor(int id, Theme theme) => T.GetColor(id, Locale);
        public int GetInteger(int id) => int.Parse(T.GetRawValue(id, Locale));
        public bool GetBoolean(int id) => bool.Parse(T.GetRawValue(id, Locale));
        public Android.Graphics.Drawables.Drawable GetDrawable(int id)
        {
            var r = T.Lookup(id) ?? throw new NotFoundException($"Drawable resource ID #0x{id:x}");
            return new Android.Graphics.Drawables.Drawable { Name = r.name };
        }
        public Android.Graphics.Drawables.Drawable GetDrawable(int id, Theme theme) => GetDrawable(id);
        public string GetResourceEntryName(int resid) => T.NameOf(resid) ?? throw new NotFoundException($"Unable to find resource ID #0x{resid:x}");
        public int GetIdentifier(string name, string defType, string defPackage) => T.GetIdentifier(defType, name, defPackage == "android");

        public sealed class Theme : Java.Lang.Object { }

        /// <summary>Java's String.format for the %s / %d / %1$s forms Android string resources use.</summary>
        static string JavaFormat(string format, Java.Lang.Object[] args)
        {
            int next = 0;
            return System.Text.RegularExpressions.Regex.Replace(format, @"%(?:(\d+)\$)?([sd%])", m =>
            {
                if (m.Groups[2].Value == "%") return "%";
                var i = m.Groups[1].Success ? int.Parse(m.Groups[1].Value) - 1 : next++;
                return i < args.Length ? args[i]?.ToString() ?? "null" : m.Value;
            });
        }
    }
}

namespace Android.Util
{
    public sealed class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 2f;
        public int WidthPixels { get; set; } = 720;
        public int HeightPixels { get; set; } = 1280;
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
        public static int Debug(string tag, string msg) => Write('D', tag, msg);
        public static int Info(string tag, string msg) => Write('I', tag, msg);
        public static int Warn(string tag, string msg) => Write('W', tag, msg);
        public static int Error(string tag, string msg) => Write('E', tag, msg);
    }
}
