// Stand-in for an Android phone running the app: a console program that loads the app assembly as
// Android loads an APK, runs it on one UI loop and lets a person use it by typed commands.
//
//   dotnet run --project stubs/Device [-- --data DIR]
//
// DIR is the phone's storage for this app: shared_prefs/, files/ (the app's
// Environment.SpecialFolder.Personal, with its SQLite file), granted permissions; default:
// ./devicedata under the current directory. A fresh DIR
// is a fresh install. The app reaches its web service at APPSERVICE_URL (read by the app).
//
// After every command the device waits until the app is idle (nothing posted to the UI loop, no
// async void method running, no HTTP request in flight; at most 30 s), then draws the screen on
// standard output. Logs (Android.Util.Log, Console output of the app) go to standard error.
//
// Commands (one a line on standard input; ID is a layout id without @+id/):
//   tap ID [N]          click a button/image button/view; with N: the view ID inside list row N;
//                       a preference (its key is its ID): click it
//   type ID TEXT        set an EditText's text (TEXT is the rest of the line, may be empty)
//   enter ID            press Enter in an EditText (key down, then up)
//   pick ID N           click row N of a list (in an action mode a multi-choice list toggles the row)
//   select ID N         choose item N of a spinner, or entry N of a list preference
//   check ID on|off     set a switch, check box or switch/check-box preference
//   tab N               show page N of the view pager
//   menu ID             choose an item of the open action mode, else of the options menu
//   up                  the toolbar's home arrow (Android.Resource.Id.Home); ends an action mode
//   back                Back: answers "deny" to a permission prompt, cancels the scanner (the scan
//                       returns null), cancels a dialog, ends an action mode, else finishes the
//                       top activity
//   allow | deny        answer the permission prompt
//   scan TEXT [FORMAT]  the scanner's camera sees a barcode of FORMAT (ZXing BarcodeFormat name,
//                       default CODE_128) holding TEXT
//   push KEY=VALUE ...  a GCM message with these (string) extras reaches the app's push service;
//                       a value with spaces is double-quoted: Events="Jazz Night**100**40"
//                       (\" and \\ inside quotes; unquoted values are taken as they are)
//   notification N      open posted notification N (its id, as the screen lists it)
//   start ACTIVITY [KEY=VALUE ...]  start an app activity by class name; values that are
//                       integers or true/false are passed as int/bool extras, others as strings
//                       (quoted as for push)
//   rotate              configuration change of the top activity (saved, destroyed, recreated)
//   screen              draw again
//   quit                stop (so does the end of input)
//
// Dialogs: an AlertDialog's buttons are [positive] [negative] [neutral] (tap positive) and its
// list is [items] (pick items N); "dialog" names the first list of the top dialog (pick dialog N).
// A dialog is modal: while one shows, only its views can be used (back cancels it).
//
// Screen format (stable, one fact a line):
//   == ActivityClassName ==                 (== home == when no activity runs)
//   title: "Text" [up]                      toolbar title (else the activity label); [up] = home arrow shown
//   subtitle: "Text"
//   menu: [id] "Title" | [id] "Title"      the options menu
//   tab N: "Title" (selected)
//   [id] Kind "text" qualifiers             a visible view: EditText adds hint "..", check boxes and
//                                           switches on|off, disabled views "disabled", image views <drawable>
//   [id] Spinner "selected" (item S of N: "a" | "b")
//   [id] ListView (N rows)
//     row N: "text" | "text" | <drawable>   a row's visible texts and images; "row N (checked):" when checked
//   [key] ListPreference "Title" summary "..." value "v" / [key] SwitchPreference "Title" on / [key] Preference "Title"
//   - TextView "text"                       a view without id that shows text
//   -- dialog: "Title" --                   an open dialog, its views follow
//   -- action mode: "Title" --              then menu: [id] "Title" | ...
//   -- permission prompt: android.permission.CAMERA (allow | deny) --
//   -- scanner: "top text" / "bottom text" (scan TEXT [FORMAT] | back) --
//   -- events --                            what happened since the last screen:
//   toast: "text" [background #RRGGBB]      sound: NAME      browser: URL
//   notification N posted: "title" | "text" | ...     result: Activity Ok key=value (SetResult at finish)
//   crash: Type: message     error: (a bad command)
//   notifications: 0, 2                     the notifications in the status bar
//   == end ==
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Host;
using Android.Preferences;
using Android.Support.Design.Widget;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;

static class Program
{
    static TextWriter Screen;
    static readonly TimeSpan IdleTimeout = TimeSpan.FromSeconds(30);

    static int Main(string[] args)
    {
        var data = "devicedata";
        for (int i = 0; i < args.Length; i++)
            if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
        data = Path.GetFullPath(data);
        Directory.CreateDirectory(data);
        // The app's Environment.SpecialFolder.Personal is DIR/files, as /data/data/PACKAGE/files on
        // a phone. On Linux .NET gives Personal as the XDG documents folder under $HOME.
        Environment.SetEnvironmentVariable("HOME", data);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(data, ".config"));
        Directory.CreateDirectory(Path.Combine(data, ".config"));
        Directory.CreateDirectory(Path.Combine(data, "files"));
        File.WriteAllText(Path.Combine(data, ".config", "user-dirs.dirs"), "XDG_DOCUMENTS_DIR=\"$HOME/files\"\n");

        Screen = new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true };
        Console.SetOut(Console.Error);

        var app = Assembly.Load("AndroidAccessControl");
        Phone.Boot(app, data);
        UiLoop.Main.OnCrash = Crash;
        Settle();
        Draw();

        string line;
        while ((line = Console.In.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Screen.WriteLine("> " + line);
            if (line == "quit") break;
            try
            {
                var error = Execute(line);
                if (error != null) Phone.Event("error: " + error);
            }
            catch (Exception e) { Crash(e); }
            Settle();
            Draw();
        }
        return 0;
    }

    static void Crash(Exception e)
    {
        Console.Error.WriteLine("E/AndroidRuntime: FATAL EXCEPTION: main\n" + e);
        Phone.Event($"crash: {e.GetType().FullName}: {e.Message}");
    }

    static void Settle()
    {
        if (!UiLoop.Main.RunUntilIdle(IdleTimeout))
            Phone.Event($"error: the app was still busy after {IdleTimeout.TotalSeconds:0} s");
    }

    // ------------------------------------------------------------------ commands

    static string Execute(string line)
    {
        var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var cmd = parts[0];
        string Arg(int i) => i < parts.Length ? parts[i] : null;
        string Rest(int from) => string.Join(" ", line.Split(' ', from + 1).Skip(from));
        int? Num(int i) => int.TryParse(Arg(i), out var n) ? n : null;

        if (Phone.Prompt != null && cmd is not ("allow" or "deny" or "back" or "screen"))
            return "a permission prompt is open: allow or deny";
        if (Phone.Scanner != null && cmd is not ("scan" or "back" or "screen" or "push" or "notification"))
            return "the scanner is open: scan TEXT [FORMAT] or back";

        switch (cmd)
        {
            case "screen": return null;
            case "tap":
            {
                if (Arg(1) == null) return "usage: tap ID [N]";
                var v = Num(2) is int row ? FindInRow(Arg(1), row, out var err) : Find(Arg(1), out err);
                if (v == null) return err;
                if (v is PreferenceView pv) { pv.Preference.PerformClick(); return null; }
                if (!v.Enabled) return $"{Arg(1)} is disabled";
                v.PerformClick();
                return null;
            }
            case "type":
            {
                if (Arg(1) == null) return "usage: type ID TEXT";
                if (!(Find(Arg(1), out var err) is View v)) return err;
                if (!(v is EditText et)) return $"{Arg(1)} is a {v.KindName}, not an EditText";
                if (!et.Enabled) return $"{Arg(1)} is disabled";
                et.Text = parts.Length > 2 ? Rest(2) : "";
                return null;
            }
            case "enter":
            {
                if (!(Find(Arg(1), out var err) is View v)) return err;
                if (!(v is EditText et)) return $"{Arg(1)} is a {v.KindName}, not an EditText";
                et.DispatchKey(new KeyEvent(KeyEventActions.Down, Keycode.Enter));
                et.DispatchKey(new KeyEvent(KeyEventActions.Up, Keycode.Enter));
                return null;
            }
            case "pick":
            {
                if (Arg(1) == null || Num(2) == null) return "usage: pick ID N";
                var list = (Arg(1) == "dialog" ? TopDialogList() : Find(Arg(1), out var err)) as AdapterView;
                if (list == null) return $"no list {Arg(1)} on the screen";
                var n = Num(2).Value;
                if (n < 0 || n >= list.Count) return $"{Arg(1)} has no row {n} ({list.Count} rows)";
                if (list.RawAdapter is IListAdapter la && !la.IsEnabled(n)) return $"row {n} of {Arg(1)} is disabled";
                list.PerformItemClick(list.RowAt(n), n, list.RawAdapter.GetItemId(n));
                return null;
            }
            case "select":
            {
                if (Arg(1) == null || Num(2) == null) return "usage: select ID N";
                if (!(Find(Arg(1), out var err) is View v)) return err;
                var n = Num(2).Value;
                if (v is PreferenceView { Preference: ListPreference lp }) { lp.Choose(n); return null; }
                if (!(v is Spinner sp)) return $"{Arg(1)} is a {v.KindName}, not a Spinner";
                if (!sp.Enabled) return $"{Arg(1)} is disabled";
                if (n < 0 || n >= sp.Count) return $"{Arg(1)} has no item {n} ({sp.Count} items)";
                sp.SetSelection(n);
                return null;
            }
            case "check":
            {
                if (Arg(1) == null || Arg(2) is not ("on" or "off")) return "usage: check ID on|off";
                if (!(Find(Arg(1), out var err) is View v)) return err;
                var want = Arg(2) == "on";
                if (v is PreferenceView { Preference: TwoStatePreference tp }) { if (tp.Checked != want) tp.PerformClick(); return null; }
                if (!(v is CompoundButton cb)) return $"{Arg(1)} is a {v.KindName}, not a switch or check box";
                if (!cb.Enabled) return $"{Arg(1)} is disabled";
                if (cb.Checked != want) cb.PerformClick();
                return null;
            }
            case "tab":
            {
                if (Num(1) == null) return "usage: tab N";
                var tabs = Shown(ActivityManager.TopActivity?.Decor, false).OfType<TabLayout>().FirstOrDefault();
                if (tabs != null)
                {
                    if (Num(1) < 0 || Num(1) >= tabs.TabCount) return $"no tab {Num(1)}";
                    tabs.SelectTab(Num(1).Value);
                    return null;
                }
                var pager = Shown(ActivityManager.TopActivity?.Decor, false).OfType<ViewPager>().FirstOrDefault();
                if (pager == null) return "no tabs on the screen";
                pager.SetCurrentItem(Num(1).Value, true);
                return null;
            }
            case "menu":
            {
                if (Arg(1) == null) return "usage: menu ID";
                var a = ActivityManager.TopActivity;
                if (a == null) return "no activity";
                if (a.ActionModeImpl is ActionModeImpl mode)
                {
                    var mi = mode.MenuImpl.Items.FirstOrDefault(i => Name(i.ItemId) == Arg(1));
                    if (mi == null) return $"the action mode has no item {Arg(1)}";
                    mode.Callback.OnActionItemClicked(mode, mi);
                    return null;
                }
                var item = a.OptionsMenu?.Items.FirstOrDefault(i => Name(i.ItemId) == Arg(1));
                if (item == null) return $"the options menu has no item {Arg(1)}";
                a.MenuItemSelected(item);
                return null;
            }
            case "up":
            {
                var a = ActivityManager.TopActivity;
                if (a?.ActionModeImpl != null) { a.ActionModeImpl.Finish(); return null; }
                return ActivityManager.NavigateUp() ? null : "no up arrow on this screen";
            }
            case "back":
            {
                if (Phone.Prompt != null) { Phone.AnswerPrompt(false); return null; }
                if (Phone.Scanner != null) { Phone.CloseScanner(null); return null; }
                var a = ActivityManager.TopActivity;
                if (a == null) return "no activity";
                var dialog = a.Dialogs.LastOrDefault();
                if (dialog != null) { dialog.OnBack(); return null; }
                if (a.ActionModeImpl != null) { a.ActionModeImpl.Finish(); return null; }
                ActivityManager.Back();
                return null;
            }
            case "allow":
            case "deny":
                if (Phone.Prompt == null) return "no permission prompt is open";
                Phone.AnswerPrompt(cmd == "allow");
                return null;
            case "scan":
            {
                if (Phone.Scanner == null) return "the scanner is not open";
                if (Arg(1) == null) return "usage: scan TEXT [FORMAT]";
                var format = ZXing.BarcodeFormat.CODE_128;
                var text = Rest(1);
                if (parts.Length > 2 && Enum.TryParse<ZXing.BarcodeFormat>(parts[^1], true, out var f) && !int.TryParse(parts[^1], out _))
                {
                    format = f;
                    text = string.Join(" ", parts.Skip(1).Take(parts.Length - 2));
                }
                var msg = Phone.Scan(text, format);
                if (msg != null) Phone.Event(msg);
                return null;
            }
            case "push":
            {
                var intent = new Intent(PushSharp.Client.GCMConstants.INTENT_FROM_GCM_MESSAGE);
                foreach (var kv in Pairs(line).Skip(1))
                {
                    var eq = kv.IndexOf('=');
                    if (eq <= 0) return "usage: push KEY=VALUE ...";
                    intent.PutExtra(kv.Substring(0, eq), kv.Substring(eq + 1));
                }
                UiLoop.Main.Post(() => PushSharp.Client.PushClient.Deliver(intent));
                return null;
            }
            case "notification":
                if (Num(1) == null) return "usage: notification N";
                return Phone.OpenNotification(Num(1).Value);
            case "start":
            {
                if (Arg(1) == null) return "usage: start ACTIVITY [KEY=VALUE ...]";
                var type = ResourceTable.Current.AppAssembly.GetTypes().FirstOrDefault(t =>
                    typeof(Activity).IsAssignableFrom(t) && (t.Name == Arg(1) || t.FullName == Arg(1)));
                if (type == null) return $"the app has no activity {Arg(1)}";
                var intent = new Intent(Application.Context, type).AddFlags(ActivityFlags.NewTask);
                foreach (var kv in Pairs(line).Skip(2))
                {
                    var eq = kv.IndexOf('=');
                    if (eq <= 0) return "usage: start ACTIVITY [KEY=VALUE ...]";
                    var key = kv.Substring(0, eq);
                    var value = kv.Substring(eq + 1);
                    if (int.TryParse(value, out var i)) intent.PutExtra(key, i);
                    else if (value is "true" or "false") intent.PutExtra(key, value == "true");
                    else intent.PutExtra(key, value);
                }
                Application.Context.StartActivity(intent);
                return null;
            }
            case "rotate":
                ActivityManager.Rotate();
                return null;
            default:
                return $"unknown command {cmd}";
        }
    }

    /// <summary>Words of a line. A value may be double-quoted to hold spaces (KEY="a b", with \" and \\ inside); unquoted words are taken as they are.</summary>
    static List<string> Pairs(string line)
    {
        var words = new List<string>();
        int i = 0, n = line.Length;
        while (i < n)
        {
            while (i < n && line[i] == ' ') i++;
            if (i >= n) break;
            var sb = new System.Text.StringBuilder();
            while (i < n && line[i] != ' ')
            {
                if (line[i] == '"' && (sb.Length == 0 || sb[sb.Length - 1] == '='))
                {
                    for (i++; i < n && line[i] != '"'; i++)
                        sb.Append(line[i] == '\\' && i + 1 < n ? line[++i] : line[i]);
                    i++;
                    continue;
                }
                sb.Append(line[i++]);
            }
            words.Add(sb.ToString());
        }
        return words;
    }

    static string Name(int id) => id == -1 ? null : ResourceTable.Current.NameOf(id);

    /// <summary>The visible views under root in layout order: the current page of a pager, list rows only if asked.</summary>
    static IEnumerable<View> Shown(View root, bool rows)
    {
        if (root == null || root.Visibility != ViewStates.Visible || root.Alpha <= 0) yield break;
        yield return root;
        IEnumerable<View> children = root switch
        {
            ViewPager vp => vp.CurrentPageView == null ? Enumerable.Empty<View>() : new[] { vp.CurrentPageView },
            AdapterView when !rows => Enumerable.Empty<View>(),
            _ => root.Children,
        };
        foreach (var c in children.ToList())
            foreach (var v in Shown(c, rows)) yield return v;
    }

    /// <summary>The roots the person can touch, top first: the open dialogs, then the activity.</summary>
    static IEnumerable<View> Roots()
    {
        var a = ActivityManager.TopActivity;
        if (a == null) yield break;
        // A dialog is modal: while one shows, only it can be touched.
        var dialog = a.Dialogs.LastOrDefault();
        yield return dialog != null ? dialog.Content : a.Decor;
    }

    static View Find(string id, out string error)
    {
        error = null;
        foreach (var root in Roots())
        {
            var v = Shown(root, false).FirstOrDefault(x => Name(x.Id) == id);
            if (v != null) return v;
        }
        var inRow = Roots().SelectMany(r => Shown(r, true)).Any(x => Name(x.Id) == id);
        error = inRow ? $"{id} is inside list rows: tap {id} N"
            : ActivityManager.TopActivity?.Dialogs.Count > 0 ? $"no view {id} in the open dialog" : $"no view {id} on the screen";
        return null;
    }

    static View FindInRow(string id, int row, out string error)
    {
        error = null;
        foreach (var root in Roots())
            foreach (var list in Shown(root, false).OfType<AdapterView>())
            {
                var r = list.RowAt(row);
                var v = r == null ? null : Shown(r, true).FirstOrDefault(x => Name(x.Id) == id);
                if (v != null) return v;
            }
        error = $"no view {id} in row {row} of a list on the screen";
        return null;
    }

    static View TopDialogList()
    {
        var d = ActivityManager.TopActivity?.Dialogs.LastOrDefault();
        return d == null ? null : Shown(d.Content, false).OfType<AdapterView>().FirstOrDefault();
    }

    // ------------------------------------------------------------------ the screen

    static readonly List<string> Out = new List<string>();
    static void W(string s) => Out.Add(s);
    static string Q(string s) => Phone.Quote(s);

    static void Draw()
    {
        Out.Clear();
        var a = ActivityManager.TopActivity;
        if (a == null) W("== home ==");
        else
        {
            W($"== {a.GetType().Name} ==");
            var bar = (a as Android.Support.V7.App.AppCompatActivity)?.SupportActionBar;
            var titleBar = bar?.Toolbar ?? Shown(a.Decor, false).OfType<Android.Support.V7.Widget.Toolbar>().FirstOrDefault();
            var title = titleBar != null ? titleBar.Title : a.Title;
            W($"title: {Q(title)}{(bar?.HomeAsUp == true ? " [up]" : "")}");
            if (!string.IsNullOrEmpty(titleBar?.Subtitle)) W($"subtitle: {Q(titleBar.Subtitle)}");
            if (a.OptionsMenu != null && a.OptionsMenu.Items.Any())
                W("menu: " + string.Join(" | ", a.OptionsMenu.Items.Select(i => $"[{Name(i.ItemId)}] {Q(i.Title)}")));
            foreach (var tabs in Shown(a.Decor, false).OfType<TabLayout>())
                foreach (var t in tabs.Tabs)
                    W($"tab {t.Position}: {Q(t.Text)}{(t.Position == tabs.SelectedTabPosition ? " (selected)" : "")}");
            DrawViews(a.Decor, titleBar);
            foreach (var d in a.Dialogs.ToList())
            {
                W($"-- dialog: {Q(d.TitleText)} --");
                DrawViews(d.Content, null);
            }
            if (a.ActionModeImpl is ActionModeImpl mode)
            {
                W($"-- action mode: {Q(mode.Title)} --");
                if (mode.MenuImpl.Items.Any())
                    W("menu: " + string.Join(" | ", mode.MenuImpl.Items.Select(i => $"[{Name(i.ItemId)}] {Q(i.Title)}")));
            }
        }
        if (Phone.Prompt is PermissionPrompt p)
            W($"-- permission prompt: {p.Permissions[p.Current]} (allow | deny) --");
        if (Phone.Scanner is ScannerOverlay s)
            W($"-- scanner: {Q(s.Scanner.TopText)} / {Q(s.Scanner.BottomText)} (scan TEXT [FORMAT] | back) --");
        W("-- events --");
        lock (Phone.Events)
        {
            Out.AddRange(Phone.Events);
            Phone.Events.Clear();
        }
        if (Phone.Notifications.Count > 0) W("notifications: " + string.Join(", ", Phone.Notifications.Keys));
        W("== end ==");
        foreach (var l in Out) Screen.WriteLine(l);
    }

    static void DrawViews(View root, View skip)
    {
        foreach (var v in Shown(root, false))
        {
            if (v == skip || v is TabLayout || v is ViewPager || v.Id == Android.Resource.Id.Content) continue;
            var id = Name(v.Id);
            var tag = id != null ? $"[{id}]" : "-";
            switch (v)
            {
                case PreferenceView pv:
                    W($"{tag} {Describe(pv.Preference)}");
                    break;
                case Spinner sp:
                {
                    var items = sp.Children.Select(RowText).ToList();
                    var sel = sp.SelectedItemPosition;
                    W($"{tag} Spinner {(sel >= 0 && sel < items.Count ? items[sel] : "(nothing)")} (item {sel} of {items.Count}: {string.Join(" | ", items)}){(sp.Enabled ? "" : " disabled")}");
                    break;
                }
                case AdapterView list:
                {
                    W(list.RawAdapter == null ? $"{tag} {v.KindName} (no adapter)" : $"{tag} {v.KindName} ({list.Count} rows)");
                    int i = 0;
                    foreach (var row in list.Children.ToList())
                    {
                        var checkedRow = list is AbsListView alv && alv.IsItemChecked(i);
                        W($"  row {i}{(checkedRow ? " (checked)" : "")}: {RowText(row)}");
                        i++;
                    }
                    break;
                }
                case ViewGroup g:
                    if (id != null) W($"{tag} {(g is UnknownView u ? u.Tag_ : g.KindName)}{(g is Android.Support.V7.Widget.Toolbar tb ? " " + Q(tb.Title) : "")}");
                    break;
                default:
                    var state = ViewState(v);
                    if (id != null || (v is TextView tv && tv.Text.Length > 0))
                        W($"{tag} {v.KindName}{state}");
                    break;
            }
        }
    }

    static string ViewState(View v)
    {
        var s = "";
        if (v is TextView tv)
        {
            s += " " + Q(tv.Text);
            if (v is EditText && !string.IsNullOrEmpty(tv.Hint)) s += " hint " + Q(tv.Hint);
        }
        if (v is CompoundButton cb) s += cb.Checked ? " on" : " off";
        if (v is CheckedTextView ctv && ctv.Checked) s += " on";
        if (v is ImageView iv && iv.Image != null) s += $" <{iv.Image}>";
        if (!v.Enabled) s += " disabled";
        return s;
    }

    static string RowText(View row)
    {
        var parts = new List<string>();
        foreach (var v in Shown(row, true))
        {
            if (v is TextView tv && tv.Text.Length > 0) parts.Add(Q(tv.Text) + (v is CompoundButton cb ? (cb.Checked ? " on" : " off") : ""));
            else if (v is CompoundButton cb2) parts.Add(cb2.Checked ? "on" : "off");
            else if (v is ImageView iv && iv.Image != null) parts.Add($"<{iv.Image}>");
        }
        return string.Join(" | ", parts);
    }

    static string Describe(Preference p)
    {
        var s = $"{p.GetType().Name} {Q(p.Title)}";
        if (!string.IsNullOrEmpty(p.Summary)) s += " summary " + Q(p.Summary);
        if (p is ListPreference lp) s += " value " + Q(lp.Value);
        if (p is TwoStatePreference tp) s += tp.Checked ? " on" : " off";
        if (!p.Enabled) s += " disabled";
        return s;
    }
}
