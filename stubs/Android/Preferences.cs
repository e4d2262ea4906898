// Stand-in for Mono.Android's Android.Preferences bindings: PreferenceFragment (screen built from the
// app's preferences XML), Preference, ListPreference, SwitchPreference,
// PreferenceManager. Preference values persist in the default shared preferences.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Host;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context)
            => SharedPrefs.Get(context.PackageName + "_preferences");
    }

    public class Preference : Java.Lang.Object
    {
        public interface IOnPreferenceClickListener : Android.Runtime.IJavaObject
        {
            bool OnPreferenceClick(Preference preference);
        }

        public Preference(Context context) { Context = context; }

        public Context Context { get; }
        public string Key { get; set; }
        public string Title { get; set; }
        public string Summary { get; set; }
        public bool Enabled { get; set; } = true;
        public IOnPreferenceClickListener OnPreferenceClickListener { get; set; }
        internal string DefaultValue;

        protected ISharedPreferences SharedPreferences => PreferenceManager.GetDefaultSharedPreferences(Context);

        /// <summary>A tap on the preference.</summary>
        internal void PerformClick()
        {
            if (!Enabled) return;
            // The click listener runs first here, and returning true skips OnClick; Android's
            // performClick calls onClick before it consults the listener.
            if (OnPreferenceClickListener?.OnPreferenceClick(this) == true) return;
            OnClick();
        }

        internal virtual void OnClick() { }

        /// <summary>Reads the persisted value, persisting the XML default first if there is none (as Android does on attach).</summary>
        internal virtual void Attach() { }

        internal virtual void ApplyAttributes(XElement e, ResourceTable res, Java.Util.Locale locale)
        {
            var A = ResourceTable.AndroidNs;
            Key = e.Attribute(A + "key")?.Value;
            Title = res.ResolveText(e.Attribute(A + "title")?.Value, locale);
            Summary = res.ResolveText(e.Attribute(A + "summary")?.Value, locale);
            DefaultValue = e.Attribute(A + "defaultValue")?.Value;
            if (e.Attribute(A + "enabled")?.Value == "false") Enabled = false;
        }
    }

    public class PreferenceGroup : Preference
    {
        internal readonly List<Preference> Items = new List<Preference>();
        public PreferenceGroup(Context context) : base(context) { }
        public Preference FindPreference(string key)
        {
            foreach (var p in Items)
            {
                if (p.Key == key) return p;
                if (p is PreferenceGroup g && g.FindPreference(key) is Preference found) return found;
            }
            return null;
        }
    }

    public class PreferenceScreen : PreferenceGroup
    {
        public PreferenceScreen(Context context) : base(context) { }
    }

    public abstract class TwoStatePreference : Preference
    {
        bool _checked;
        protected TwoStatePreference(Context context) : base(context) { }

        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value) return;
                _checked = value;
                if (Key != null) SharedPreferences.Edit().PutBoolean(Key, value).Apply();
            }
        }

        internal override void OnClick()
        {
            var v = !Checked;
            // Toggles without asking any change listener; Android's TwoStatePreference calls
            // callChangeListener first and keeps its state if that returns false.
            Checked = v;
        }

        internal override void Attach()
        {
            if (Key == null) return;
            var prefs = SharedPreferences;
            if (!prefs.Contains(Key) && DefaultValue != null)
                prefs.Edit().PutBoolean(Key, DefaultValue == "true").Apply();
            _checked = prefs.GetBoolean(Key, DefaultValue == "true");
        }
    }

    public class SwitchPreference : TwoStatePreference
    {
        public SwitchPreference(Context context) : base(context) { }
    }

    public class ListPreference : Preference
    {
        string _value;
        public ListPreference(Context context) : base(context) { }

        internal string[] Entries = new string[0], EntryValues = new string[0];

        public string Value
        {
            get => _value;
            set
            {
                _value = value;
                if (Key != null) SharedPreferences.Edit().PutString(Key, value).Apply();
            }
        }

        /// <summary>The person chose entry N (from the list dialog or the device's select command).</summary>
        internal void Choose(int index)
        {
            if (index < 0 || index >= EntryValues.Length) throw new ArgumentOutOfRangeException(nameof(index), $"{Key} has {EntryValues.Length} entries");
            var v = EntryValues[index];
            // Stores the value directly, asking no change listener as Android's ListPreference
            // does before setValue.
            Value = v;
        }

        internal override void OnClick()
        {
            var current = Array.IndexOf(EntryValues, _value);
            AlertDialog dialog = null;
            dialog = new AlertDialog.Builder(Context)
                .SetTitle(Title)
                .SetSingleChoiceItems(Entries, current, (s, e) => { dialog.Dismiss(); Choose(e.Which); })
                .SetNegativeButton(Android.Resource.String.Cancel, null)
                .Create();
            dialog.Show();
        }

        internal override void Attach()
        {
            if (Key == null) return;
            var prefs = SharedPreferences;
            if (!prefs.Contains(Key) && DefaultValue != null)
                prefs.Edit().PutString(Key, DefaultValue).Apply();
            _value = prefs.GetString(Key, DefaultValue);
        }

        internal override void ApplyAttributes(XElement e, ResourceTable res, Java.Util.Locale locale)
        {
            base.ApplyAttributes(e, res, locale);
            var A = ResourceTable.AndroidNs;
            var entries = e.Attribute(A + "entries")?.Value;
            if (entries != null) Entries = res.GetStringArray(res.ResolveId(entries), locale);
            var values = e.Attribute(A + "entryValues")?.Value;
            if (values != null) EntryValues = res.GetStringArray(res.ResolveId(values), locale);
            DefaultValue = res.ResolveText(DefaultValue, locale);
        }
    }

    /// <summary>One preference drawn in the screen's list; its id is the preference's key.</summary>
    internal sealed class PreferenceView : View
    {
        internal PreferenceView(Context context, Preference p) : base(context)
        {
            Preference = p;
            Id = p.Key == null ? -1 : ResourceTable.Current.GetIdentifier("id", p.Key, false);
        }
        internal Preference Preference { get; }
        public override bool PerformClick() { Preference.PerformClick(); return true; }
    }

    public abstract class PreferenceFragment : Fragment
    {
        PreferenceScreen _screen;

        public void AddPreferencesFromResource(int preferencesResId)
        {
            var res = ResourceTable.Current;
            var doc = res.OpenXml(preferencesResId, "xml");
            var ctx = (Context)Activity ?? Application.Context;
            _screen ??= new PreferenceScreen(ctx);
            foreach (var e in doc.Root.Elements()) _screen.Items.Add(Build(e, ctx, res));
        }

        static Preference Build(XElement e, Context ctx, ResourceTable res)
        {
            var name = e.Name.LocalName;
            if (name.Contains('.')) name = name.Substring(name.LastIndexOf('.') + 1);
            var type = typeof(Preference).Assembly.GetType("Android.Preferences." + name);
            // Unknown or abstract element names fall back to a plain Preference with a warning,
            // while Android's preference inflater throws.
            if (type == null || !typeof(Preference).IsAssignableFrom(type) || type.IsAbstract)
            {
                Android.Util.Log.Warn("PreferenceInflater", $"no preference class for <{e.Name.LocalName}>: shown as a plain preference");
                type = typeof(Preference);
            }
            var p = (Preference)Activator.CreateInstance(type, ctx);
            p.ApplyAttributes(e, res, ctx.Resources.Locale);
            if (p is PreferenceGroup g) foreach (var c in e.Elements()) g.Items.Add(Build(c, ctx, res));
            p.Attach();
            return p;
        }

        public Preference FindPreference(string key) => _screen?.FindPreference(key);

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Each preference becomes one view in a LinearLayout, with a nested group's items
            // flattened right after the group; Android's PreferenceFragment shows them in a
            // ListView.
            var list = new LinearLayout(Activity);
            void AddAll(PreferenceGroup g)
            {
                foreach (var p in g.Items)
                {
                    list.AddView(new PreferenceView(Activity, p));
                    if (p is PreferenceGroup sub) AddAll(sub);
                }
            }
            if (_screen != null) AddAll(_screen);
            return list;
        }
    }
}
