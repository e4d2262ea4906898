/*
 * Dialog-styled list that loads the clubs from ClubService once on create. Tapping a club stores
 * it as the current club, together with its currency, and closes the dialog. If loading fails, the
 * message text is chosen by error kind and passed to ShowError, and the list stays empty.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

using VelviRio.Shared;

using AndroidAccessControl.CODE;


namespace AndroidAccessControl
{
	[Activity(Label = "@string/page_title_clubselect", Theme = "@android:style/Theme.Holo.Light.Dialog")]
	public class ClubSelectorActivity : ListActivity
	{
		/// <summary>
		/// The same list handed to the adapter, so a tapped position indexes the matching club.
		/// </summary>
		private List<Club> _list;

		private bool _isMyEventSelector;

		protected override async void OnCreate(Bundle bundle)
		{			
			base.OnCreate(bundle);

			ApplicationManager.SetupLanguage(BaseContext);

			_isMyEventSelector = Intent.GetBooleanExtra("myEventSelector", false);

			// OnCreate is async, so base setup finishes first and the list appears only when the
			// request completes.
			var response = await ClubService.Instance.LoadClubs();

			if (!response.IsSuccess)
			{
				if (response.Error.ErrorMode == ErrorMode.CouldNotConnect)
				{
					ShowError(Resources.GetString(Resource.String.dlg_error_noconnection));
				}
				else
				{
					ShowError(Resources.GetString(Resource.String.dlg_error_load_clubs));
				}

				return;
			}

			ShowList(response.Value);
		}

		protected override void OnResume()
		{
			base.OnResume();

			ListView.ItemClick += OnMyListClick;
		}

		protected override void OnPause()
		{
			base.OnPause();

			ListView.ItemClick -= OnMyListClick;
		}

		protected void OnMyListClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			var theClub = _list[e.Position];

			// Club and currency are both stored before Finish, so they are in place by the time
			// the dialog closes.
			SettingsManager.Instance.SetCurrentClub(theClub.ClubID, theClub.ClubName);
			SettingsManager.Instance.Currency = theClub.Currency;
			Finish();
		}

		private void ShowError(string str)
		{
		}

		private void ShowList(List<Club> list)
		{
			_list = list;

			ListAdapter = new ClubListAdapter(this, list);
		}
	}
}
