// Stand-in for Android's resource table (aapt's resources.arsc and the compiled XML files): reads
// the app's Resource.designer.cs constants by reflection and its Resources/ files embedded in the
// app assembly. Internal machinery of the device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace Android.Host
{
    internal sealed class ResourceTable
    {
        internal static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        internal static ResourceTable Current { get; private set; }

        sealed class Pkg
        {
            internal Assembly Assembly;
            internal readonly Dictionary<int, (string kind, string name)> ById = new Dictionary<int, (string, string)>();
            internal readonly Dictionary<(string kind, string name), int> ByName = new Dictionary<(string, string), int>();
            // kind -> name -> manifest resource name (layout, menu, xml, drawable, raw, mipmap)
            internal readonly Dictionary<(string kind, string name), string> Files = new Dictionary<(string, string), string>();
            // language ("" = default) -> (kind, name) -> element
            internal readonly Dictionary<string, Dictionary<(string kind, string name), XElement>> Values =
                new Dictionary<string, Dictionary<(string, string), XElement>>();
        }

        readonly Pkg _app, _fw;
        int _nextSyntheticId = 0x7f7f0000;

        internal string PackageName { get; private set; } = "";
        internal string AppLabel { get; private set; }
        internal XDocument Manifest { get; private set; }
        internal Assembly AppAssembly => _app.Assembly;

        ResourceTable(Assembly app)
        {
            _fw = Load(typeof(ResourceTable).Assembly, "android:", typeof(global::Android.Resource));
            var designer = app.GetCustomAttribute<global::Android.Runtime.ResourceDesignerAttribute>();
            var resourceType = designer == null ? null : app.GetType(designer.FullName);
            if (resourceType == null)
                Console.Error.WriteLine("device: the app has no [assembly: ResourceDesigner] naming its Resource class");
            _app = Load(app, "", resourceType);
            using (var s = app.GetManifestResourceStream("AndroidManifest.xml"))
                if (s != null) Manifest = XDocument.Load(s);
            PackageName = Manifest?.Root?.Attribute("package")?.Value ?? app.GetName().Name.ToLowerInvariant();
            AppLabel = Manifest?.Root?.Element("application")?.Attribute(AndroidNs + "label")?.Value;
        }

        internal static ResourceTable Init(Assembly app) => Current = new ResourceTable(app);

        static Pkg Load(Assembly asm, string prefix, Type resourceClass)
        {
            var p = new Pkg { Assembly = asm };
            if (resourceClass != null)
            {
                foreach (var nested in resourceClass.GetNestedTypes())
                {
                    var kind = nested.Name.ToLowerInvariant();
                    foreach (var f in nested.GetFields(BindingFlags.Public | BindingFlags.Static))
                    {
                        if (f.FieldType != typeof(int)) continue;
                        var id = (int)f.GetValue(null);
                        var name = prefix.Length > 0 ? global::Android.Resource.XmlName(f.Name) : f.Name;
                        p.ById[id] = (kind, name);
                        p.ByName[(kind, name)] = id;
                    }
                }
            }
            foreach (var res in asm.GetManifestResourceNames())
            {
                if (!res.StartsWith(prefix + "Resources/")) continue;
                var parts = res.Substring(prefix.Length + "Resources/".Length).Split('/');
                if (parts.Length != 2) continue;
                var dir = parts[0];
                var file = parts[1];
                var dash = dir.IndexOf('-');
                var kind = dash < 0 ? dir : dir.Substring(0, dash);
                var qualifier = dash < 0 ? "" : dir.Substring(dash + 1);
                if (kind == "values")
                {
                    var lang = ValuesLanguage(qualifier);
                    if (lang == null) continue;
                    LoadValues(p, lang, asm, res);
                    continue;
                }
                var name = file.Contains('.') ? file.Substring(0, file.IndexOf('.')) : file;
                // Layout folders with any qualifier other than one starting with v are skipped, so
                // layout-land or layout-sw600dp never load. A version folder such as layout-v21 is
                // taken whatever the API level, whereas Android chooses among such folders by the
                // device's configuration.
                if (kind == "layout" && qualifier.Length > 0 && !qualifier.StartsWith("v")) continue;
                // For other kinds, such as drawable or mipmap, the unqualified folder wins, and
                // otherwise the first qualified one found is kept. Android instead chooses among
                // them by screen density and other configuration.
                if (!p.Files.ContainsKey((kind, name)) || qualifier.Length == 0)
                    p.Files[(kind, name)] = res;
            }
            return p;
        }

        /// <summary>The language of a values folder's qualifiers ("" for the default), or null if it does not apply on this phone.</summary>
        static string ValuesLanguage(string qualifier)
        {
            if (qualifier.Length == 0) return "";
            string lang = "";
            foreach (var q in qualifier.Split('-'))
            {
                // Any qualifier other than a language, a region or a version drops the whole
                // values folder, so values-night or values-land never load. Version-qualified
                // folders count whatever the API level. Android instead selects all of these by
                // the current configuration.
                if (q.Length is 2 or 3 && q.All(char.IsLower)) lang = q;
                else if (q.Length == 3 && q[0] == 'r' && char.IsUpper(q[1])) lang += "-" + q;
                else if (q.Length > 1 && q[0] == 'v' && q.Skip(1).All(char.IsDigit)) { }
                else return null;
            }
            return lang;
        }

        static void LoadValues(Pkg p, string lang, Assembly asm, string res)
        {
            XDocument doc;
            using (var s = asm.GetManifestResourceStream(res)) doc = XDocument.Load(s);
            if (!p.Values.TryGetValue(lang, out var table)) p.Values[lang] = table = new Dictionary<(string, string), XElement>();
            foreach (var e in doc.Root?.Elements() ?? Enumerable.Empty<XElement>())
            {
                var name = e.Attribute("name")?.Value;
                if (name == null) continue;
                var kind = e.Name.LocalName switch
                {
                    "string-array" or "integer-array" or "array" => "array",
                    "item" => e.Attribute("type")?.Value ?? "item",
                    var k => k,
                };
                table[(kind, name)] = e;
            }
        }

        // ---------------------------------------------------------------- ids and names

        internal (string kind, string name, bool framework)? Lookup(int id)
        {
            if (_app.ById.TryGetValue(id, out var a)) return (a.kind, a.name, false);
            if (_fw.ById.TryGetValue(id, out var f)) return (f.kind, f.name, true);
            return null;
        }

        internal string NameOf(int id) => Lookup(id)?.name;

        internal int GetIdentifier(string kind, string name, bool framework)
        {
            var p = framework ? _fw : _app;
            if (p.ByName.TryGetValue((kind, name), out var id)) return id;
            // A name not in the table gets a new id counting up from 0x7f7f0000 and is remembered.
            // Android's Resources.getIdentifier returns 0 for an unknown name.
            id = _nextSyntheticId++;
            p.ById[id] = (kind, name);
            p.ByName[(kind, name)] = id;
            return id;
        }

        /// <summary>Parses "@+id/x", "@id/x", "@android:id/x", "@string/x" ... into (kind, name, framework).</summary>
        internal static (string kind, string name, bool framework)? ParseRef(string value)
        {
            if (string.IsNullOrEmpty(value) || value[0] != '@' || !value.Contains('/')) return null;
            var body = value.Substring(1).TrimStart('+');
            bool fw = false;
            if (body.StartsWith("android:")) { fw = true; body = body.Substring(8); }
            var slash = body.IndexOf('/');
            return (body.Substring(0, slash), body.Substring(slash + 1), fw);
        }

        internal int ResolveId(string value)
        {
            var r = ParseRef(value);
            return r == null ? 0 : GetIdentifier(r.Value.kind, r.Value.name, r.Value.framework);
        }

        // ---------------------------------------------------------------- files

        internal XDocument OpenXml(int id, string expectedKind = null)
        {
            var r = Lookup(id) ?? throw new global::Android.Content.Res.Resources.NotFoundException($"Resource ID #0x{id:x}");
            if (expectedKind != null && r.kind != expectedKind)
                throw new global::Android.Content.Res.Resources.NotFoundException($"Resource ID #0x{id:x} is a {r.kind}, not a {expectedKind}");
            return OpenXml(r.kind, r.name, r.framework);
        }

        internal XDocument OpenXml(string kind, string name, bool framework)
        {
            var p = framework ? _fw : _app;
            if (!p.Files.TryGetValue((kind, name), out var res))
                throw new global::Android.Content.Res.Resources.NotFoundException($"{(framework ? "android:" : "")}{kind}/{name} is not among the app's resource files");
            using var s = p.Assembly.GetManifestResourceStream(res);
            return XDocument.Load(s, LoadOptions.PreserveWhitespace);
        }

        internal bool HasFile(int id)
        {
            var r = Lookup(id);
            return r != null && (r.Value.framework ? _fw : _app).Files.ContainsKey((r.Value.kind, r.Value.name));
        }

        // ---------------------------------------------------------------- values

        static IEnumerable<string> LanguageChain(Java.Util.Locale locale)
        {
            var lang = locale?.Language ?? "";
            var country = locale?.Country ?? "";
            var langs = new List<string> { lang };
            if (lang == "nb") langs.Add("no");
            if (lang == "no") langs.Add("nb");
            foreach (var l in langs)
            {
                if (country.Length > 0) yield return l + "-r" + country;
                yield return l;
            }
            yield return "";
        }

        XElement FindValue(string kind, string name, bool framework, Java.Util.Locale locale)
        {
            var p = framework ? _fw : _app;
            foreach (var lang in LanguageChain(locale))
                if (p.Values.TryGetValue(lang, out var t) && t.TryGetValue((kind, name), out var e))
                    return e;
            throw new global::Android.Content.Res.Resources.NotFoundException(
                $"{(framework ? "android:" : "")}{kind}/{name} is not in the values XML");
        }

        XElement FindValue(int id, string kind, Java.Util.Locale locale)
        {
            var r = Lookup(id) ?? throw new global::Android.Content.Res.Resources.NotFoundException($"String resource ID #0x{id:x}");
            if (r.kind != kind)
                throw new global::Android.Content.Res.Resources.NotFoundException($"Resource ID #0x{id:x} ({r.kind}/{r.name}) is not a {kind}");
            return FindValue(kind, r.name, r.framework, locale);
        }

        internal string GetString(int id, Java.Util.Locale locale) => Text(FindValue(id, "string", locale), locale);

        internal string[] GetStringArray(int id, Java.Util.Locale locale)
            => FindValue(id, "array", locale).Elements("item").Select(i => Text(i, locale)).ToArray();

        internal global::Android.Graphics.Color GetColor(int id, Java.Util.Locale locale)
        {
            var r = Lookup(id) ?? throw new global::Android.Content.Res.Resources.NotFoundException($"Color resource ID #0x{id:x}");
            return ColorOf("color", r.name, r.framework, locale);
        }

        global::Android.Graphics.Color ColorOf(string kind, string name, bool framework, Java.Util.Locale locale)
        {
            var raw = FindValue(kind, name, framework, locale).Value.Trim();
            var r = ParseRef(raw);
            if (r != null) return ColorOf(r.Value.kind, r.Value.name, r.Value.framework, locale);
            return global::Android.Graphics.Color.ParseColor(raw);
        }

        /// <summary>The text of a string or array item, with Android's escapes and @string/ references resolved.</summary>
        string Text(XElement e, Java.Util.Locale locale)
        {
            var s = Unescape(e.Value);
            var r = ParseRef(s);
            if (r != null && r.Value.kind == "string")
                return Text(FindValue("string", r.Value.name, r.Value.framework, locale), locale);
            return s;
        }

        /// <summary>Resolves a layout or menu attribute: "@string/x" gives the string, other text is taken as it is.</summary>
        internal string ResolveText(string value, Java.Util.Locale locale)
        {
            if (value == null) return null;
            var r = ParseRef(value);
            if (r != null && r.Value.kind == "string")
                return Text(FindValue("string", r.Value.name, r.Value.framework, locale), locale);
            return Unescape(value);
        }

        /// <summary>aapt's processing of string text: quotes keep whitespace, backslash escapes, whitespace runs collapse.</summary>
        internal static string Unescape(string s)
        {
            var sb = new StringBuilder();
            bool quoted = false, lastSpace = false;
            for (int i = 0; i < s.Length; i++)
            {
                var c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    var n = s[++i];
                    switch (n)
                    {
                        case 'n': sb.Append('\n'); break;
                        case 't': sb.Append('\t'); break;
                        case 'u' when i + 4 < s.Length:
                            sb.Append((char)Convert.ToInt32(s.Substring(i + 1, 4), 16)); i += 4; break;
                        default: sb.Append(n); break;
                    }
                    lastSpace = false;
                }
                else if (c == '"') quoted = !quoted;
                else if (!quoted && char.IsWhiteSpace(c))
                {
                    if (!lastSpace) sb.Append(' ');
                    lastSpace = true;
                }
                else { sb.Append(c); lastSpace = false; }
            }
            var t = sb.ToString();
            var trimmed = s.Trim();
            if (!(trimmed.StartsWith("\"") && trimmed.EndsWith("\""))) t = t.Trim();
            return t;
        }

        // ---------------------------------------------------------------- manifest

        internal IEnumerable<string> ManifestPermissions(string element)
        {
            var fromXml = Manifest?.Root?.Elements(element).Select(e => e.Attribute(AndroidNs + "name")?.Value)
                ?? Enumerable.Empty<string>();
            return fromXml.Where(n => n != null).Select(n => n.Replace("@PACKAGE_NAME@", PackageName));
        }
    }
}
