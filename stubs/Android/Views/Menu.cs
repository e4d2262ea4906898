// Stand-in for Mono.Android's Android.Views menu bindings (IMenu, IMenuItem, MenuInflater,
// ActionMode) and LayoutInflater, which builds views from the app's layout XML.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Host;

namespace Android.Views
{
    public interface IMenuItem : Android.Runtime.IJavaObject
    {
        int ItemId { get; }
    }

    public interface IMenu : Android.Runtime.IJavaObject
    {
        IMenuItem Add(int groupId, int itemId, int order, Java.Lang.ICharSequence title);
    }

    internal sealed class MenuItemImpl : Java.Lang.Object, IMenuItem
    {
        internal MenuItemImpl(int id, string title) { ItemId = id; Title = title; }
        public int ItemId { get; }
        internal string Title { get; set; }
    }

    internal sealed class MenuImpl : Java.Lang.Object, IMenu
    {
        internal readonly List<MenuItemImpl> Items = new List<MenuItemImpl>();
        public IMenuItem Add(int groupId, int itemId, int order, Java.Lang.ICharSequence title)
        {
            // groupId and order are ignored and items stay in the order added; the library sorts
            // items by their order.
            var item = new MenuItemImpl(itemId, title?.ToString());
            Items.Add(item);
            return item;
        }
    }

    public class MenuInflater : Java.Lang.Object
    {
        readonly Context _context;
        public MenuInflater(Context context) { _context = context; }

        public void Inflate(int menuRes, IMenu menu)
        {
            var res = ResourceTable.Current;
            var doc = res.OpenXml(menuRes, "menu");
            var A = ResourceTable.AndroidNs;
            // Descendants flattens items nested in submenus into this one menu, and only id and
            // title are read; the library builds submenus and applies attributes such as icon and
            // showAsAction.
            foreach (var e in doc.Root.Descendants("item"))
            {
                menu.Add(0, res.ResolveId(e.Attribute(A + "id")?.Value), 0,
                    new Java.Lang.String(res.ResolveText(e.Attribute(A + "title")?.Value, _context.Resources.Locale) ?? ""));
            }
        }
    }

    public abstract class ActionMode : Java.Lang.Object
    {
        public interface ICallback : Android.Runtime.IJavaObject
        {
            bool OnActionItemClicked(ActionMode mode, IMenuItem item);
            bool OnCreateActionMode(ActionMode mode, IMenu menu);
            void OnDestroyActionMode(ActionMode mode);
            bool OnPrepareActionMode(ActionMode mode, IMenu menu);
        }

        public abstract string Title { get; set; }
        public abstract IMenu Menu { get; }
        public abstract MenuInflater MenuInflater { get; }
        public abstract void Finish();
    }

    /// <summary>The contextual action bar of an activity.</summary>
    internal sealed class ActionModeImpl : ActionMode
    {
        internal readonly Android.App.Activity Owner;
        internal readonly ICallback Callback;
        readonly MenuImpl _menu = new MenuImpl();
        internal bool Finished;

        internal ActionModeImpl(Android.App.Activity owner, ICallback callback) { Owner = owner; Callback = callback; }

        public override string Title { get; set; }
        public override IMenu Menu => _menu;
        internal MenuImpl MenuImpl => _menu;
        public override MenuInflater MenuInflater => new MenuInflater(Owner);
        public override void Finish()
        {
            if (Finished) return;
            Finished = true;
            Callback.OnDestroyActionMode(this);
            Owner.ActionModeFinished(this);
        }
    }

    public abstract class LayoutInflater : Java.Lang.Object
    {
        protected LayoutInflater(Context context) { Context = context; }
        public Context Context { get; }

        public static LayoutInflater FromContext(Context context) => new LayoutInflaterImpl(context);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var doc = ResourceTable.Current.OpenXml(resource, "layout");
            return Inflate(doc.Root, root, attachToRoot);
        }

        internal View Inflate(XElement rootElement, ViewGroup root, bool attachToRoot)
        {
            if (rootElement.Name.LocalName == "merge")
            {
                if (root == null || !attachToRoot) throw new InvalidOperationException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                AddChildren(rootElement, root);
                return root;
            }
            var view = CreateView(rootElement);
            // A root given with attachToRoot false goes unused here, where the library takes the
            // view's layout params from it.
            if (root != null && attachToRoot) { root.AddView(view); return root; }
            return view;
        }

        void AddChildren(XElement e, ViewGroup parent)
        {
            foreach (var child in e.Elements())
            {
                var name = child.Name.LocalName;
                if (name == "requestFocus") continue;
                if (name == "include")
                {
                    var layout = child.Attribute("layout")?.Value;
                    var doc = ResourceTable.Current.OpenXml(ResourceTable.Current.ResolveId(layout), "layout");
                    if (doc.Root.Name.LocalName == "merge") { AddChildren(doc.Root, parent); continue; }
                    var included = CreateView(doc.Root);
                    // Only id and visibility pass from the include tag; the library also applies
                    // its layout_ attributes.
                    included.ApplyAttributes(new XElement(doc.Root.Name, child.Attributes().Where(a => a.Name.LocalName is "id" or "visibility")),
                        ResourceTable.Current, Context.Resources.Locale);
                    parent.AddView(included);
                    continue;
                }
                parent.AddView(CreateView(child));
            }
        }

        View CreateView(XElement e)
        {
            var name = e.Name.LocalName;
            if (name == "view") name = e.Attribute("class")?.Value ?? "View";
            var type = ViewType(name);
            // A tag with no matching class becomes an UnknownView after a warning, where the
            // library throws an InflateException.
            View view = type != null
                ? (View)Activator.CreateInstance(type, Context)
                : new UnknownView(Context, name);
            view.ApplyAttributes(e, ResourceTable.Current, Context.Resources.Locale);
            // Children of an adapter view are skipped; in the library adding them fails, as
            // AdapterView does not support AddView.
            if (view is ViewGroup g && !(view is Android.Widget.AdapterView)) AddChildren(e, g);
            return view;
        }

        static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();

        /// <summary>Short names are framework widgets or views; dotted Java names map to the C# namespaces (android.support.v7.widget.Toolbar).</summary>
        static Type ViewType(string name)
        {
            if (s_types.TryGetValue(name, out var t)) return t;
            var asm = typeof(View).Assembly;
            if (!name.Contains('.'))
                t = asm.GetType("Android.Widget." + name) ?? asm.GetType("Android.Views." + name);
            else
            {
                var parts = name.Split('.');
                var cs = string.Join(".", parts.Select(p => char.ToUpperInvariant(p[0]) + p.Substring(1)));
                t = asm.GetType(cs) ?? ResourceTable.Current.AppAssembly.GetType(name);
            }
            if (t != null && (!typeof(View).IsAssignableFrom(t) || t.IsAbstract || t.GetConstructor(new[] { typeof(Context) }) == null)) t = null;
            if (t == null) Android.Util.Log.Warn("LayoutInflater", $"no view class for <{name}>: drawn as a plain container");
            return s_types[name] = t;
        }
    }

    internal sealed class LayoutInflaterImpl : LayoutInflater
    {
        internal LayoutInflaterImpl(Context context) : base(context) { }
    }
}
