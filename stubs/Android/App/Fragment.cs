// Stand-in for Mono.Android's Android.App.Fragment, FragmentManager and FragmentTransaction bindings.
using System;
using Android.Content;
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
        public bool HasOptionsMenu { get; private set; }

        public virtual void OnAttach(Context context) { }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnDetach() { }
        public virtual void OnSaveInstanceState(Bundle outState) { }
        public virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        void IHostedFragment.DoAttach(Activity host) => OnAttach(host);
        void IHostedFragment.DoCreate(Bundle saved) => OnCreate(saved);
        View IHostedFragment.DoCreateView(LayoutInflater inflater, ViewGroup container, Bundle saved) => OnCreateView(inflater, container, saved);
        void IHostedFragment.DoViewCreated(View view, Bundle saved) => OnViewCreated(view, saved);
        void IHostedFragment.DoActivityCreated(Bundle saved) => OnActivityCreated(saved);
        void IHostedFragment.DoStart() => OnStart();
        void IHostedFragment.DoResume() => OnResume();
        void IHostedFragment.DoPause() => OnPause();
        void IHostedFragment.DoStop() => OnStop();
        void IHostedFragment.DoDestroyView() => OnDestroyView();
        void IHostedFragment.DoDestroy() { OnDestroy(); OnDetach(); }
        void IHostedFragment.DoSave(Bundle outState) => OnSaveInstanceState(outState);
        void IHostedFragment.DoActivityResult(int requestCode, int resultCode, Intent data) => OnActivityResult(requestCode, (Result)resultCode, data);
        bool IHostedFragment.DoOptionsItemSelected(IMenuItem item) => HasOptionsMenu && OnOptionsItemSelected(item);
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
            return 0;
        }
    }
}
