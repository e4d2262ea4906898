/*
 * Fragment that inflates the events layout and keeps references to its club spinner, date spinner
 * and list view. Only the date spinner gets data: the fixed options from the datelist_array
 * resource. Nothing is loaded and no handlers are attached here.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Runtime;

using VelviRio.Shared;

using AndroidAccessControl.CODE;

namespace AndroidAccessControl
{
	[Activity (Label = "EventsActivity")]			
	public class EventsActivity : Fragment
	{		
		private Spinner _clubSpinner;
		private Spinner _dateSpinner;
		private ListView _listView;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// attachToRoot is false because the fragment framework adds the returned view to the
			// container itself.
			var view = inflater.Inflate(Resource.Layout.EventsFragment, container, false);

			_clubSpinner = view.FindViewById<Spinner>(Resource.Id.clubspin);
			_dateSpinner = view.FindViewById<Spinner>(Resource.Id.dateSpin);
			_listView = view.FindViewById<ListView>(Resource.Id.listview);

			// Activity supplies the context; the fragment is attached while OnCreateView runs, so
			// it is available here.
			var adapt = ArrayAdapter.CreateFromResource(Activity, Resource.Array.datelist_array, Android.Resource.Layout.SimpleSpinnerItem);
			adapt.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
			_dateSpinner.Adapter = adapt;

			return view;
		}
	}
}
