/*
 * Lists the latest settlements of the club set in SettingsManager, rendered by SettlementAdapter.
 * Data is fetched again on every resume through LoadingHelper, which shows the loading, list and
 * no-hits views.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Support.V7.App;
using Android.Views;
using VelviRio.Shared;
using AndroidAccessControl.CODE;

namespace AndroidAccessControl.Activities
{
    [Activity(Label = "@string/title_settlements", LaunchMode = Android.Content.PM.LaunchMode.SingleTop, Icon = "@drawable/action_icon", ParentActivity = typeof(MainActivitySwipe))]
    public class SettlementsActivity : AppCompatActivity
    {
        private ListView _listView;
        private LoadingHelper _loader;
        private View _loadingView;
        private View _nohitsView;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            ApplicationManager.SetupLanguage(this.BaseContext);
            SetContentView(Resource.Layout.settlements);

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.my_toolbar);
            SetSupportActionBar(toolbar);

            toolbar.Title = this.GetString(Resource.String.title_settlements);

            _listView = FindViewById<ListView>(Resource.Id.listView);
            

            _loadingView = this.FindViewById(Resource.Id.loadingView);
            _nohitsView = FindViewById<View>(Resource.Id.nohitsView);
            _loader = new LoadingHelper(this, _loadingView, _listView, _nohitsView);

        }

        protected override void OnResume()
        {
            // Every resume triggers a fresh fetch, including the first one after OnCreate.
            LoadData();
            base.OnResume();
        }

        async void LoadData()
        {
            _loader.ShowLoad();
            SettlementList settlements = await ClubService.Instance.LatestSettlements(SettingsManager.Instance.ClubID);
            _loader.ShowResult(settlements);

            // On failure the adapter is cleared so no old settlements stay listed.
            if (settlements.IsSuccess == false)
            {
                _listView.Adapter = null;
                return;
            }

            _listView.Adapter = new SettlementAdapter(this, settlements.Settlements);

        }
    }
}
