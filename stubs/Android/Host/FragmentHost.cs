// Stand-in for Android's FragmentManager machinery (framework and support library share it here):
// keeps an activity's fragments, runs their lifecycle after the activity's, places their views.
// Internal machinery of the device.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Views;

namespace Android.Host
{
    internal interface IHostedFragment
    {
        FragmentRecord Rec { get; }
        void DoCreate(Bundle saved) { }
        View DoCreateView(LayoutInflater inflater, ViewGroup container, Bundle saved);
        void DoStart() { }
        void DoResume() { }
        void DoPause() { }
        void DoStop() { }
        void DoSave(Bundle outState) { }
    }

    internal sealed class FragmentRecord
    {
        internal int State;
        internal Activity Host;
        internal View View;
        internal ViewGroup Container;
        internal int ContainerId;
        internal string Tag;
        internal int Page = -1;
        internal Bundle Saved;
    }

    internal sealed class FragmentHost
    {
        internal const int Initializing = 0, Created = 1, ActivityCreated = 2, Started = 3, Resumed = 4;

        readonly Activity _activity;
        readonly List<IHostedFragment> _fragments = new List<IHostedFragment>();
        readonly List<Action> _pending = new List<Action>();
        int _hostState;
        Bundle _restored;

        internal FragmentHost(Activity activity) { _activity = activity; }

        internal IHostedFragment FindByTag(string tag) => _fragments.FirstOrDefault(f => f.Rec.Tag == tag);

        /// <summary>
        /// Only the saved bundle is kept. Fragments are not re-instantiated from it as Android's
        /// FragmentManager does, so a fragment gets its state back only when it is added again
        /// under the same tag.
        /// </summary>
        internal void Restore(Bundle saved) => _restored = saved;

        internal void Enqueue(Action op)
        {
            _pending.Add(op);
            UiLoop.Main.Post(ExecPending);
        }

        internal void ExecPending()
        {
            while (_pending.Count > 0)
            {
                var op = _pending[0];
                _pending.RemoveAt(0);
                op();
            }
        }

        internal void Add(IHostedFragment f, ViewGroup container, int containerId, string tag, int page = -1)
        {
            var r = f.Rec;
            // Adding the same fragment twice is silently ignored, whereas Android throws
            // IllegalStateException.
            if (_fragments.Contains(f)) return;
            r.Container = container;
            r.ContainerId = containerId;
            // Untagged fragments get a generated tag, so FindByTag can find them, unlike Android,
            // where their tag stays null.
            r.Tag = tag ?? $"{containerId}:{f.GetType().FullName}";
            r.Page = page;
            r.Saved = _restored?.GetBundle(r.Tag);
            _fragments.Add(f);
            MoveTo(f, _hostState);
        }

        internal void Remove(IHostedFragment f)
        {
            if (!_fragments.Contains(f)) return;
            MoveTo(f, Initializing);
            _fragments.Remove(f);
        }

        internal void Replace(int containerId, IHostedFragment f, string tag)
        {
            foreach (var old in _fragments.Where(x => x.Rec.ContainerId == containerId && x != f).ToList()) Remove(old);
            var container = _activity.FindViewById(containerId) as ViewGroup
                ?? throw new InvalidOperationException($"No view found for id 0x{containerId:x} ({ResourceTable.Current.NameOf(containerId)}) for fragment {f.GetType().Name}");
            Add(f, container, containerId, tag);
        }

        internal void SetHostState(int state)
        {
            _hostState = state;
            foreach (var f in _fragments.ToList()) MoveTo(f, state);
        }

        void MoveTo(IHostedFragment f, int target)
        {
            var r = f.Rec;
            while (r.State < target)
            {
                switch (r.State)
                {
                    case Initializing:
                        r.Host = _activity;
                        f.DoCreate(r.Saved);
                        break;
                    case Created:
                        r.View = f.DoCreateView(_activity.LayoutInflater, r.Container, r.Saved);
                        if (r.View != null)
                        {
                            if (r.Container is Android.Support.V4.View.ViewPager vp) vp.SetPageView(r.Page, r.View);
                            else r.Container?.AddView(r.View);
                        }
                        break;
                    case ActivityCreated: f.DoStart(); break;
                    case Started: f.DoResume(); break;
                }
                r.State++;
            }
            while (r.State > target)
            {
                switch (r.State)
                {
                    case Resumed: f.DoPause(); break;
                    case Started: f.DoStop(); break;
                    case ActivityCreated:
                        if (r.View != null)
                        {
                            if (r.Container is Android.Support.V4.View.ViewPager vp) vp.SetPageView(r.Page, null);
                            else r.Container?.RemoveView(r.View);
                        }
                        r.View = null;
                        break;
                    case Created:
                        r.Host = null;
                        break;
                }
                r.State--;
            }
        }

        internal Bundle SaveState()
        {
            if (_fragments.Count == 0) return null;
            var all = new Bundle();
            foreach (var f in _fragments)
            {
                var b = new Bundle();
                f.DoSave(b);
                all.PutBundle(f.Rec.Tag, b);
            }
            return all;
        }
    }
}
