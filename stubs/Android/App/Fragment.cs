// Stand-in for Mono.Android's Android.App.Fragment, FragmentManager and FragmentTransaction bindings.
using System;
using Android.Host;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Fragment : Java.Lang.Object, IHostedFragment
    {
        readonly FragmentRecord _rec = new FragmentRecord();
        FragmentRecord IHostedFragment.Rec => _rec;

        public Fragment() { }

        public Activity Activity => _rec.Host;
        public Android.Content.Res.Resources Resources => (Activity ?? throw new InvalidOperationException($"Fragment {GetType().Name} not attached to Activity")).Resources;

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnStart() { }
        public virtual void OnStop() { }

        void IHostedFragment.DoCreate(Bundle saved) => OnCreate(saved);
        View IHostedFragment.DoCreateView(LayoutInflater inflater, ViewGroup container, Bundle saved) => OnCreateView(inflater, container, saved);
        void IHostedFragment.DoStart() => OnStart();
        void IHostedFragment.DoStop() => OnStop();
    }

    public class FragmentManager : Java.Lang.Object
    {
        readonly FragmentHost _host;
        internal FragmentManager(FragmentHost host) { _host = host; }
        public FragmentTransaction BeginTransaction() => new FragmentTransaction(_host);
    }

    /// <summary>Collects add/replace/remove operations; Commit runs them on the UI loop (at the latest when the activity starts).</summary>
    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentHost _host;
        Action _ops = () => { };
        bool _committed;

        internal FragmentTransaction(FragmentHost host) { _host = host; }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Replace(containerViewId, fragment, null);
        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
        {
            _ops += () => _host.Replace(containerViewId, fragment, tag);
            return this;
        }

        public int Commit()
        {
            if (_committed) throw new InvalidOperationException("commit already called");
            _committed = true;
            _host.Enqueue(_ops);
            // Always 0 in this stub; Android returns the back stack entry id, or a negative number
            // when the transaction was not added to the back stack.
            return 0;
        }
    }
}
