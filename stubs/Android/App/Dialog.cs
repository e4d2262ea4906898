// Stand-in for Mono.Android's Android.App.Dialog and Android.App.AlertDialog (with its Builder).
// A shown dialog is a window over its activity; the device draws it and its buttons
// ([positive] [negative] [neutral]) and list ([items]).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Host;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public class Dialog : Java.Lang.Object
    {
        internal readonly Activity Owner;
        internal readonly FrameLayout Content;
        internal string TitleText;
        bool _created;

        public Dialog(Context context) : this(context, 0) { }
        /// <summary>
        /// The theme is ignored in this stub; Android builds the dialog's window with the given
        /// theme, or with the default dialog theme when it is 0.
        /// </summary>
        public Dialog(Context context, int themeResId)
        {
            Context = context;
            Owner = Phone.ActivityOf(context) ?? ActivityManager.TopActivity;
            Content = new FrameLayout(context);
        }

        public Context Context { get; }
        public bool IsShowing { get; private set; }
        public LayoutInflater LayoutInflater => LayoutInflater.FromContext(Context);

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnStop() { }

        public virtual void SetContentView(int layoutResID)
        {
            Content.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, Content, true);
        }
        public virtual void SetContentView(View view) { Content.RemoveAllViews(); Content.AddView(view); }

        public virtual void SetTitle(int titleId) => TitleText = Context.Resources.GetString(titleId);

        public T FindViewById<T>(int id) where T : View => Content.FindViewById<T>(id);

        public virtual void Show()
        {
            if (IsShowing) return;
            if (Owner == null || Owner.IsDestroyed)
                throw new InvalidOperationException("Unable to add window -- token is not valid; is your activity running?");
            if (!_created) { _created = true; OnCreate(null); }
            OnStart();
            IsShowing = true;
            Owner.Dialogs.Add(this);
            ActivityManager.RequestLayout();
        }

        public virtual void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            Owner.Dialogs.Remove(this);
            OnStop();
        }

        /// <summary>
        /// The same as Dismiss here; Android's Cancel also notifies a cancel listener set on the
        /// dialog before dismissing it.
        /// </summary>
        public virtual void Cancel()
        {
            Dismiss();
        }

        /// <summary>Back pressed while the dialog shows.</summary>
        internal void OnBack() { Cancel(); }

        /// <summary>The activity went away under a showing dialog (Android logs a leaked window and removes it).</summary>
        internal void DismissLeaked()
        {
            Android.Util.Log.Error("WindowManager", $"Activity {Owner.GetType().Name} has leaked window {GetType().Name} that was originally added here");
            IsShowing = false;
            Owner.Dialogs.Remove(this);
        }
    }

    /// <summary>What an AlertDialog.Builder collects; builds the dialog's views.</summary>
    internal sealed class AlertParams
    {
        internal string Title, Message;
        internal string[] Items;
        internal int CheckedItem;
        internal EventHandler<DialogClickEventArgs> ItemsHandler;
        internal readonly Dictionary<int, (string text, EventHandler<DialogClickEventArgs> handler)> Buttons =
            new Dictionary<int, (string, EventHandler<DialogClickEventArgs>)>();

        internal static int ButtonId(int which) => ResourceTable.Current.GetIdentifier("id",
            which == (int)DialogButtonType.Positive ? "positive" : which == (int)DialogButtonType.Negative ? "negative" : "neutral", true);

        internal void Apply(Dialog d)
        {
            var ctx = d.Context;
            d.TitleText = Title;
            var root = new LinearLayout(ctx);
            if (Message != null) root.AddView(new TextView(ctx) { Id = Android.Resource.Id.Message, Text = Message });
            if (Items != null)
            {
                var list = new ListView(ctx) { Id = ResourceTable.Current.GetIdentifier("id", "items", true), ChoiceMode = ChoiceMode.Single };
                list.Adapter = new ArrayAdapter(ctx, Android.Resource.Layout.SelectDialogSingleChoice, Items);
                if (CheckedItem >= 0) list.SetItemChecked(CheckedItem, true);
                var handler = ItemsHandler;
                list.ItemClick += (s, e) => handler?.Invoke(d, new DialogClickEventArgs(e.Position));
                root.AddView(list);
            }
            foreach (var which in new[] { (int)DialogButtonType.Positive, (int)DialogButtonType.Negative, (int)DialogButtonType.Neutral })
            {
                if (!Buttons.TryGetValue(which, out var b)) continue;
                var button = new Button(ctx) { Id = ButtonId(which), Text = b.text };
                button.Click += (s, e) =>
                {
                    b.handler?.Invoke(d, new DialogClickEventArgs(which));
                    d.Dismiss();
                };
                root.AddView(button);
            }
            d.SetContentView(root);
        }
    }

    public class AlertDialog : Dialog
    {
        internal AlertParams P;

        protected AlertDialog(Context context) : base(context) { }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            P?.Apply(this);
        }

        public class Builder : Java.Lang.Object
        {
            readonly Context _context;
            readonly AlertParams P = new AlertParams();

            public Builder(Context context) { _context = context; }

            string S(int id) => _context.Resources.GetString(id);

            public Builder SetTitle(int titleId) { P.Title = S(titleId); return this; }
            public Builder SetTitle(string title) { P.Title = title; return this; }
            public Builder SetMessage(int messageId) { P.Message = S(messageId); return this; }
            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetPositiveButton(S(textId), handler);
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { P.Buttons[(int)DialogButtonType.Positive] = (text, handler); return this; }
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => SetNegativeButton(S(textId), handler);
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { P.Buttons[(int)DialogButtonType.Negative] = (text, handler); return this; }
            public Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler) { P.Items = items; P.CheckedItem = checkedItem; P.ItemsHandler = handler; return this; }

            /// <summary>
            /// The dialog keeps a reference to the builder's params and applies them on its first
            /// Show, so builder calls made between Create and Show still reach it; Android applies
            /// them when Create runs.
            /// </summary>
            public AlertDialog Create() => new AlertDialog(_context) { P = P };
            public AlertDialog Show() { var d = Create(); d.Show(); return d; }
        }
    }
}
