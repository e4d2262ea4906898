// Stand-in for Mono.Android's Android.OS (Bundle, Debug) and
// Android.Net (Uri) bindings.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Android.OS
{
    public class BaseBundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Map = new Dictionary<string, object>();

        internal BaseBundle() { }
        internal BaseBundle(BaseBundle other) { if (other != null) foreach (var kv in other.Map) Map[kv.Key] = kv.Value; }

        T Get<T>(string key, T defaultValue)
        {
            if (key != null && Map.TryGetValue(key, out var v))
            {
                if (v is T t) return t;
                if (v != null)
                    Android.Util.Log.Warn("Bundle", $"Key {key} expected {typeof(T).Name} but value was a {v.GetType().Name}. The default value {defaultValue} was returned.");
            }
            return defaultValue;
        }

        public ICollection<string> KeySet() => Map.Keys.ToList();
        public Java.Lang.Object Get(string key) => Map.TryGetValue(key, out var v) ? Java.Lang.Object.Wrap(v) : null;

        public void PutInt(string key, int value) => Map[key] = value;
        public void PutString(string key, string value) => Map[key] = value;
        public void PutBoolean(string key, bool value) => Map[key] = value;

        public int GetInt(string key) => Get(key, 0);
        public int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public string GetString(string key) => Get<string>(key, null);
        public bool GetBoolean(string key, bool defaultValue) => Get(key, defaultValue);

        public override string ToString() => "Bundle[{" + string.Join(", ", Map.Select(kv => kv.Key + "=" + kv.Value)) + "}]";
    }

    public sealed class Bundle : BaseBundle
    {
        public Bundle() { }
        public Bundle(Bundle b) : base(b) { }
        public void PutBundle(string key, Bundle value) => Map[key] = value;
        public Bundle GetBundle(string key) => Map.TryGetValue(key, out var v) ? v as Bundle : null;
    }

    public sealed class Debug : Java.Lang.Object
    {
        /// <summary>
        /// Gives the process's private memory minus the managed heap here, whereas Android's Debug
        /// reports the bytes allocated in the native heap.
        /// </summary>
        public static long NativeHeapAllocatedSize => System.Diagnostics.Process.GetCurrentProcess().PrivateMemorySize64 - GC.GetTotalMemory(false);
    }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        readonly string _value;
        Uri(string value) { _value = value; }
        public static Uri Parse(string uriString) => new Uri(uriString ?? throw new ArgumentNullException(nameof(uriString)));
        public string Scheme => _value.Contains(':') ? _value.Substring(0, _value.IndexOf(':')) : null;
        public override string ToString() => _value;
    }
}
