// Stand-in for Mono.Android's Android.Widget adapter bindings: IAdapter, BaseAdapter, BaseAdapter<T>,
// ArrayAdapter, AdapterView, AbsListView, ListView, Spinner.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Host;
using Android.Views;

namespace Android.Widget
{
    /// <summary>
    /// Adapters turn a list of items into row views, and each adapter view rebuilds its children
    /// from its adapter at layout time. Setting Adapter drops the old rows and subscribes to a
    /// BaseAdapter's Changed event. NotifyDataSetChanged, InvalidateViews or SetSelection then
    /// marks the rows dirty. The next OnLayoutPass calls GetView, or GetDropDownView for spinners,
    /// once per position, and passes back the old row at the same index as convertView.
    /// </summary>
    public interface IAdapter : Android.Runtime.IJavaObject
    {
        int Count { get; }
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IListAdapter : IAdapter
    {
        bool AreAllItemsEnabled();
        bool IsEnabled(int position);
    }

    public interface ISpinnerAdapter : IAdapter
    {
        View GetDropDownView(int position, View convertView, ViewGroup parent);
    }

    /// <summary>
    /// Android also has Multiple = 2 (CHOICE_MODE_MULTIPLE), which this stub leaves out.
    /// </summary>
    public enum ChoiceMode { None = 0, Single = 1, MultipleModal = 3 }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        internal event Action Changed;

        protected BaseAdapter() { }

        public abstract int Count { get; }
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);
        public virtual bool AreAllItemsEnabled() => true;
        public virtual bool IsEnabled(int position) => true;

        public virtual void NotifyDataSetChanged() => Changed?.Invoke();
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }

    public class ArrayAdapter : BaseAdapter
    {
        readonly Context _context;
        readonly int _resource;
        int _dropDownResource;
        internal readonly List<object> Items;

        public ArrayAdapter(Context context, int textViewResourceId, IList objects)
        {
            _context = context;
            _resource = _dropDownResource = textViewResourceId;
            Items = objects.Cast<object>().ToList();
        }

        public static ArrayAdapter CreateFromResource(Context context, int textArrayResId, int textViewResId)
            => new ArrayAdapter(context, textViewResId, context.Resources.GetTextArray(textArrayResId));

        public override int Count => Items.Count;
        public override long GetItemId(int position) => position;

        public void SetDropDownViewResource(int resource) => _dropDownResource = resource;

        public override View GetView(int position, View convertView, ViewGroup parent) => Bind(position, convertView, parent, _resource);
        public override View GetDropDownView(int position, View convertView, ViewGroup parent) => Bind(position, convertView, parent, _dropDownResource);

        View Bind(int position, View convertView, ViewGroup parent, int resource)
        {
            var view = convertView ?? LayoutInflater.FromContext(_context).Inflate(resource, parent, false);
            // When the inflated view is not itself a TextView, this stub looks for a child with id
            // Text1. Android's ArrayAdapter, built without a field id, throws in that case
            // instead.
            var text = view as TextView ?? view.FindViewById<TextView>(Android.Resource.Id.Text1)
                ?? throw new InvalidOperationException("ArrayAdapter requires the resource ID to be a TextView");
            // A null item gives empty text here, while Android calls toString on it and fails with
            // a NullPointerException.
            text.Text = Items[position]?.ToString() ?? "";
            return view;
        }
    }

    public abstract class AdapterView : ViewGroup
    {
        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(View view, int position, long id) { View = view; Position = position; Id = id; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(int position) { Position = position; }
            public int Position { get; }
        }

        protected AdapterView(Context context) : base(context) { }

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        internal abstract IAdapter RawAdapter { get; }
        internal int SelectedPosition = -1;
        internal bool RowsDirty = true;

        public int Count => RawAdapter?.Count ?? 0;
        public int SelectedItemPosition => SelectedPosition;

        public override void AddView(View child, int index) => throw new NotSupportedException("addView(View, int) is not supported in AdapterView");

        public virtual bool PerformItemClick(View view, int position, long id)
        {
            var h = ItemClick;
            if (h == null) return false;
            h(this, new ItemClickEventArgs(view, position, id));
            return true;
        }

        internal void FireSelected(int position)
        {
            if (position >= 0) ItemSelected?.Invoke(this, new ItemSelectedEventArgs(position));
        }

        internal View RowAt(int position) => Children.ElementAtOrDefault(position);

        BaseAdapter _observed;
        /// <summary>Called when the adapter is replaced: rows are dropped, as the recycler is cleared.</summary>
        internal void AdapterReplaced(IAdapter adapter)
        {
            if (_observed != null) _observed.Changed -= OnDataChanged;
            _observed = adapter as BaseAdapter;
            if (_observed != null) _observed.Changed += OnDataChanged;
            ReplaceChildren(new List<View>());
            RowsDirty = true;
            RequestLayout();
        }

        void OnDataChanged() { RowsDirty = true; RequestLayout(); }

        /// <summary>Builds the rows from the adapter, passing each old row back as convertView.</summary>
        internal bool LayoutRows(bool dropDown)
        {
            bool any = false;
            if (RowsDirty)
            {
                RowsDirty = false;
                any = true;
                var old = Children.ToList();
                var rows = new List<View>();
                var adapter = RawAdapter;
                int count = adapter?.Count ?? 0;
                // Every position gets a row here, while Android's ListView only creates rows for
                // the positions on screen.
                for (int i = 0; i < count; i++)
                {
                    var convert = i < old.Count ? old[i] : null;
                    var row = dropDown && adapter is ISpinnerAdapter sa
                        ? sa.GetDropDownView(i, convert, this)
                        : adapter.GetView(i, convert, this);
                    if (row == null) throw new InvalidOperationException($"{adapter.GetType().Name}.GetView returned null for position {i}");
                    rows.Add(row);
                }
                ReplaceChildren(rows);
            }
            foreach (var row in Children.ToList()) any |= row.OnLayoutPass();
            return any;
        }
    }

    public abstract class AdapterView<T> : AdapterView where T : IAdapter
    {
        protected AdapterView(Context context) : base(context) { }
        public abstract T Adapter { get; set; }
        internal override IAdapter RawAdapter => Adapter;
    }

    public abstract class AbsListView : AdapterView<IListAdapter>
    {
        public interface IMultiChoiceModeListener : ActionMode.ICallback
        {
            void OnItemCheckedStateChanged(ActionMode mode, int position, long id, bool @checked);
        }

        IListAdapter _adapter;
        internal readonly HashSet<int> CheckedPositions = new HashSet<int>();
        internal IMultiChoiceModeListener MultiChoiceListener;

        protected AbsListView(Context context) : base(context) { }

        public override IListAdapter Adapter
        {
            get => _adapter;
            set
            {
                _adapter = value;
                CheckedPositions.Clear();
                AdapterReplaced(value);
            }
        }

        public ChoiceMode ChoiceMode { get; set; }
        public bool IsItemChecked(int position) => CheckedPositions.Contains(position);
        public void ClearChoices() => CheckedPositions.Clear();

        /// <summary>Makes the list modal multi-choice: in an action mode a click toggles a row's check.</summary>
        public void SetMultiChoiceModeListener(IMultiChoiceModeListener listener)
        {
            MultiChoiceListener = listener;
            // Android's setMultiChoiceModeListener leaves the choice mode unchanged. This stub
            // switches None to MultipleModal.
            if (listener != null && ChoiceMode == ChoiceMode.None) ChoiceMode = ChoiceMode.MultipleModal;
        }

        ActionMode CurrentMode => (Context as Android.App.Activity)?.CurrentActionMode;

        public void SetItemChecked(int position, bool value)
        {
            if (ChoiceMode == ChoiceMode.None) return;
            if (ChoiceMode == ChoiceMode.MultipleModal && value && CurrentMode == null && MultiChoiceListener != null)
                (Context as Android.App.Activity)?.StartActionMode(MultiChoiceListener);
            if (ChoiceMode == ChoiceMode.Single) CheckedPositions.Clear();
            if (value) CheckedPositions.Add(position); else CheckedPositions.Remove(position);
            var mode = CurrentMode;
            if (ChoiceMode == ChoiceMode.MultipleModal && mode != null)
                MultiChoiceListener?.OnItemCheckedStateChanged(mode, position, _adapter?.GetItemId(position) ?? position, value);
        }

        public override bool PerformItemClick(View view, int position, long id)
        {
            if (ChoiceMode == ChoiceMode.MultipleModal && CurrentMode != null)
            {
                SetItemChecked(position, !IsItemChecked(position));
                return true;
            }
            if (ChoiceMode == ChoiceMode.Single) SetItemChecked(position, true);
            return base.PerformItemClick(view, position, id);
        }

        public void InvalidateViews() { RowsDirty = true; RequestLayout(); }

        internal override bool OnLayoutPass() => LayoutRows(false);

        internal override void ApplyAttributes(XElement e, ResourceTable res, Java.Util.Locale locale)
        {
            base.ApplyAttributes(e, res, locale);
            // Only two choiceMode values are read here. "none" and "multipleChoice", which Android
            // also accepts, leave the mode as it was.
            ChoiceMode = e.Attribute(ResourceTable.AndroidNs + "choiceMode")?.Value switch
            {
                "singleChoice" => ChoiceMode.Single,
                "multipleChoiceModal" => ChoiceMode.MultipleModal,
                _ => ChoiceMode,
            };
        }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context) { }
        public void SetAdapter(IListAdapter adapter) => Adapter = adapter;
        public Android.Graphics.Drawables.Drawable Divider { get; set; }
        public int DividerHeight { get; set; }
    }

    public abstract class AbsSpinner : AdapterView<ISpinnerAdapter>
    {
        ISpinnerAdapter _adapter;
        int _oldSelected = -1;

        protected AbsSpinner(Context context) : base(context) { }

        /// <summary>A new adapter selects its first item; the selection is reported at the next layout.</summary>
        public override ISpinnerAdapter Adapter
        {
            get => _adapter;
            set
            {
                _adapter = value;
                _oldSelected = -1;
                SelectedPosition = (value?.Count ?? 0) > 0 ? 0 : -1;
                AdapterReplaced(value);
            }
        }

        public void SetSelection(int position)
        {
            if (position < 0 || position >= Count) return;
            SelectedPosition = position;
            RowsDirty = true;
            RequestLayout();
        }

        internal override bool OnLayoutPass()
        {
            bool any = LayoutRows(true);
            if (SelectedPosition >= Count) SelectedPosition = Count > 0 ? 0 : -1;
            if (SelectedPosition != _oldSelected)
            {
                _oldSelected = SelectedPosition;
                var pos = SelectedPosition;
                UiLoop.Main.Post(() => FireSelected(pos));
                any = true;
            }
            return any;
        }
    }

    public class Spinner : AbsSpinner
    {
        public Spinner(Context context) : base(context) { }
    }
}
