/*
 * Lists the latest orders of the club set in SettingsManager, reloading on every resume, with rows
 * built by OrdersAdapter. A tapped order is looked up by its OrderDetailID through the barcode
 * search. The first matching detail is handed to the Participant activity through
 * ApplicationManager.Instance.LastBarcodeDetail, while the intent carries only the singleEvent
 * flag.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Support.V7.App;
using Android.Views;
using VelviRio.Shared;
using AndroidAccessControl.CODE;
using System.Threading.Tasks;
using Android.Content;

namespace AndroidAccessControl.Activities
{
    [Activity(Label = "@string/title_latest_orders", LaunchMode = Android.Content.PM.LaunchMode.SingleTop, Icon = "@drawable/action_icon", ParentActivity = typeof(MainActivitySwipe))]
    public class LatestOrdersActivity : AppCompatActivity
    {
        private ListView _listView;
        private LoadingHelper _loader;
        private View _loadingView;
        private View _nohitsView;
        /// <summary>
        /// Holds the last loaded list. Click positions index into its Orders.
        /// </summary>
        private OrderDetailList _orders;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            ApplicationManager.SetupLanguage(this.BaseContext);

            SetContentView(Resource.Layout.favorites);

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.my_toolbar);
            SetSupportActionBar(toolbar);

            toolbar.Title = this.GetString(Resource.String.title_latest_orders);

            _listView = FindViewById<ListView>(Resource.Id.listView);

            _loadingView = this.FindViewById(Resource.Id.loadingView);
            _nohitsView = FindViewById<View>(Resource.Id.nohitsView);
            _loader = new LoadingHelper(this, _loadingView, _listView, _nohitsView);

        }

        protected override void OnResume()
        {
            base.OnResume();
            _listView.ItemClick += OnListClick;
            LoadEvents();
        }

        protected override void OnPause()
        {
            base.OnPause();
            _listView.ItemClick -= OnListClick;
        }

        async void LoadEvents()
        {
            _loader.ShowLoad();
            _orders = await ClubService.Instance.LatestOrders(SettingsManager.Instance.ClubID);
            _loader.ShowResult(_orders);

            // On failure the adapter is cleared so no old orders stay listed.
            if (_orders.IsSuccess == false)
            {
                _listView.Adapter = null;
                return;
            }

            _listView.Adapter = new OrdersAdapter(this, _orders.Orders);

        }


        void OnListClick(object sender, AdapterView.ItemClickEventArgs args)
        {
            // Assumes the tapped position indexes the same Orders list the adapter was built from.
            var orginalOrder = _orders.Orders[args.Position];

            GetOrderDetail(orginalOrder.OrderDetailID);
        }

        async Task GetOrderDetail(int orderDetailId)
        {
            try
            {

                // The numeric id is sent as search text, with SearchMode.OrderDetailID choosing
                // what it is matched against.
                BarcodeResult res = await ParticipantService.Instance.SearchBarcodeOrders(orderDetailId.ToString(), SearchMode.OrderDetailID);
                // Only the first matching detail is passed on; an empty result throws here, is
                // logged, told to the user and rethrown.
                ApplicationManager.Instance.LastBarcodeDetail = res.Details[0];
                // The Participant activity is started only after LastBarcodeDetail is set.
                Intent intent = new Intent(this, typeof(Participant));

                intent.PutExtra("singleEvent", true);
                this.StartActivity(intent);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex);
                Util.ShowAlert(this, Resource.String.msg_error_title, Resource.String.msg_error_api);
                throw;

            }


        }
    }
}
