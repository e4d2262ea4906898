// Stand-in for Android's SharedPreferencesImpl: key/value files in the data folder's shared_prefs/,
// in Android's XML format, with editors and change listeners. Internal machinery of the device.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;

namespace Android.Host
{
    internal sealed class SharedPrefs : Java.Lang.Object, ISharedPreferences
    {
        static readonly Dictionary<string, SharedPrefs> s_all = new Dictionary<string, SharedPrefs>();
        internal static string Folder;

        readonly string _file;
        readonly Dictionary<string, object> _map = new Dictionary<string, object>();
        readonly List<ISharedPreferencesOnSharedPreferenceChangeListener> _listeners = new List<ISharedPreferencesOnSharedPreferenceChangeListener>();

        internal static SharedPrefs Get(string name)
        {
            lock (s_all)
            {
                if (!s_all.TryGetValue(name, out var p)) s_all[name] = p = new SharedPrefs(Path.Combine(Folder, name + ".xml"));
                return p;
            }
        }

        SharedPrefs(string file)
        {
            _file = file;
            if (!File.Exists(file)) return;
            foreach (var e in XDocument.Load(file).Root.Elements())
            {
                var name = e.Attribute("name")?.Value;
                var v = e.Attribute("value")?.Value;
                if (name == null) continue;
                _map[name] = e.Name.LocalName switch
                {
                    "string" => e.Value,
                    "int" => int.Parse(v, CultureInfo.InvariantCulture),
                    "long" => long.Parse(v, CultureInfo.InvariantCulture),
                    "float" => float.Parse(v, CultureInfo.InvariantCulture),
                    "boolean" => v == "true",
                    "set" => (object)e.Elements("string").Select(s => s.Value).ToList(),
                    _ => null,
                };
            }
        }

        void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            var root = new XElement("map");
            foreach (var kv in _map.OrderBy(k => k.Key))
            {
                var n = new XAttribute("name", kv.Key);
                root.Add(kv.Value switch
                {
                    string s => new XElement("string", n, s),
                    int i => new XElement("int", n, new XAttribute("value", i)),
                    long l => new XElement("long", n, new XAttribute("value", l)),
                    float f => new XElement("float", n, new XAttribute("value", f.ToString(CultureInfo.InvariantCulture))),
                    bool b => new XElement("boolean", n, new XAttribute("value", b ? "true" : "false")),
                    ICollection<string> set => new XElement("set", n, set.Select(s => new XElement("string", s))),
                    _ => null,
                });
            }
            using var w = System.Xml.XmlWriter.Create(_file, new System.Xml.XmlWriterSettings { Indent = true, Encoding = new System.Text.UTF8Encoding(false) });
            new XDocument(new XDeclaration("1.0", "utf-8", "yes"), root).Save(w);
        }

        T Get<T>(string key, T def)
        {
            lock (_map)
            {
                if (!_map.TryGetValue(key, out var v) || v == null) return def;
                if (v is T t) return t;
                throw new InvalidCastException($"java.lang.ClassCastException: {v.GetType().Name} cannot be cast to {typeof(T).Name} (key {key})");
            }
        }

        public bool Contains(string key) { lock (_map) return _map.ContainsKey(key); }
        public bool GetBoolean(string key, bool defValue) => Get(key, defValue);
        public int GetInt(string key, int defValue) => Get(key, defValue);
        public string GetString(string key, string defValue) => Get(key, defValue);

        public void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener)
        {
            // Listeners are held by strong reference here. Android keeps them in a weak map, so a
            // listener referenced nowhere else can be collected there but stays registered here.
            lock (_listeners) if (!_listeners.Contains(listener)) _listeners.Add(listener);
        }

        public void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener)
        {
            lock (_listeners) _listeners.Remove(listener);
        }

        public ISharedPreferencesEditor Edit() => new Editor(this);

        /// <summary>Applies an editor's changes; listeners hear each key whose value changed (on the UI loop).</summary>
        void Apply(Dictionary<string, object> changes)
        {
            var changed = new List<string>();
            lock (_map)
            {
                foreach (var kv in changes)
                {
                    _map.TryGetValue(kv.Key, out var old);
                    if (kv.Value == null)
                    {
                        if (_map.Remove(kv.Key)) changed.Add(kv.Key);
                    }
                    else if (!ValueEquals(old, kv.Value))
                    {
                        _map[kv.Key] = kv.Value;
                        changed.Add(kv.Key);
                    }
                }
                // The file is written synchronously on every Apply and Commit alike, whereas
                // Android's apply writes to disk in the background.
                Save();
            }
            if (changed.Count == 0) return;
            List<ISharedPreferencesOnSharedPreferenceChangeListener> listeners;
            lock (_listeners) listeners = _listeners.ToList();
            if (listeners.Count == 0) return;
            void Notify()
            {
                foreach (var key in Enumerable.Reverse(changed))
                    foreach (var l in listeners) l.OnSharedPreferenceChanged(this, key);
            }
            if (UiLoop.Main?.IsUiThread != false) Notify(); else UiLoop.Main.Post(Notify);
        }

        static bool ValueEquals(object a, object b)
            => a is ICollection<string> x && b is ICollection<string> y ? x.SequenceEqual(y) : Equals(a, b);

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPrefs _prefs;
            readonly Dictionary<string, object> _changes = new Dictionary<string, object>();
            internal Editor(SharedPrefs prefs) { _prefs = prefs; }

            ISharedPreferencesEditor Put(string key, object value) { lock (_changes) _changes[key] = value; return this; }
            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            public ISharedPreferencesEditor Remove(string key) => Put(key, null);
            /// <summary>
            /// The editor's changes are not cleared after Commit or Apply, so calling either again
            /// reapplies them. Android's editor empties its pending changes once they are committed
            /// to memory.
            /// </summary>
            public bool Commit() { _prefs.Apply(_changes); return true; }
            public void Apply() => _prefs.Apply(_changes);
        }
    }
}
