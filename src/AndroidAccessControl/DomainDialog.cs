/*
 * Dialog version of the domain chooser. It loads the domains for the given credentials and, when a
 * row is tapped, raises ItemSelected with that domain and the list size instead of signing in
 * itself. The list click handler is added in OnCreate and removed in Dismiss.
 */
using System;
using Android.App;
using Android.Widget;
using VelviRio.Shared;
using Android.Views;
using Android.Content;
using AndroidAccessControl.CODE;

namespace AndroidAccessControl
{
    /// <summary>
    /// Carries the picked domain and the number of domains the list held.
    /// </summary>
    public class DomainEventArgs : EventArgs
    {
        public Domain Domain { get; set; }
        public int DomainCount { get; set; }
    }

    public class DomainDialog : Dialog
    {
        private ListView _listView;
        private DomainList _domains;
        private System.WeakReference _context;
        private string _username;
        private string _password;


        /// <summary>
        /// Public delegate field; the subscriber decides what to do with the chosen domain, and a
        /// tap with no subscriber does nothing.
        /// </summary>
        public EventHandler<DomainEventArgs> ItemSelected;

        public DomainDialog(Context context, string username, string password) : base(context)
        {
            _username = username;
            _password = password;
        }

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            this.SetContentView(Resource.Layout.list);
            this.SetTitle(Resource.String.title_domain_select);

            _listView = FindViewById<ListView>(Resource.Id.list_view);
            _listView.ItemClick += OnListViewClick;
            GetData();
        }

        private void OnListViewClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var domain = _domains.Domains [e.Position];

            if (ItemSelected != null) 
            {
                ItemSelected (this, new DomainEventArgs () { Domain = domain, DomainCount = _domains.Domains.Count });
            }
        }

        public override void Dismiss()
        {
            // The handler is detached before the base dismiss so that the list holds no reference
            // to this dialog's method afterwards.
            _listView.ItemClick -= this.OnListViewClick;
            base.Dismiss();
        }

        private async void GetData()
        {
            var domainList = await ParticipantService.Instance.AuthenticateUserDomains(_username, _password);
            // Failure or an empty list gives no alert here; the list simply stays without an
            // adapter.
            if (domainList.IsSuccess && domainList.Domains.Count > 0)
            {
                _domains = domainList;
                ShowList();
            }
        }


        private void ShowList()
        {
            this._listView.Adapter = new DomainListAdapter (this.Context, _domains);
        }
    }
}
