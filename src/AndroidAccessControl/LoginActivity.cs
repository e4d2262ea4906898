/*
 * Logs a user in by first asking the server which domains the credentials belong to, then
 * authenticating for one domain. After that it stores user data, currency and club before opening
 * the main screen. One domain logs in at once, several open a DomainDialog, and none shows an
 * error. Stored username and password prefill the fields. Push registration is attempted on create
 * only when no device ID is stored.
 */
using System;

using PushSharp.Client;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Support.V7.App;
using Android.Net;
using Android.Views.InputMethods;

using VelviRio.Shared;
using AndroidAccessControl.CODE;


namespace AndroidAccessControl
{
	[Activity (NoHistory = true, LaunchMode = LaunchMode.SingleTask)]
	public class LoginActivity : AppCompatActivity
	{
		private ProgressBar _progress;
		private EditText _usernameView;
		private EditText _passwordView;
		private Button _loginButton;
		private Button _linkButton;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			ApplicationManager.SetupLanguage(BaseContext);

			SetContentView(Resource.Layout.Login);

			_progress = FindViewById<ProgressBar>(Resource.Id.progress);
			_progress.Visibility = ViewStates.Gone;

			_loginButton = FindViewById<Button>(Resource.Id.loginButton);
			_usernameView = FindViewById<EditText>(Resource.Id.usernameview);
			_usernameView.Text = SettingsManager.Instance.Username;

			_passwordView = FindViewById<EditText>(Resource.Id.passwordview);
			_passwordView.Text = SettingsManager.Instance.Password;

			_linkButton = FindViewById<Button>(Resource.Id.topright_button);

			// Registration runs only while DeviceID is empty, and any exception it throws is
			// caught so the login screen still opens.
			CheckPush();
		}

		protected override	void OnResume()
		{
			base.OnResume();

			_loginButton.Click += OnLoginClick;
			_linkButton.Click += OnLinkClick;
		}

		protected override	void OnPause()
		{
			base.OnPause();

			_loginButton.Click -= OnLoginClick;
			_linkButton.Click -= OnLinkClick;
		}

		private void OnLinkClick(object sender, EventArgs e)
		{
			var registerUrl = Resources.GetString(Resource.String.link_registred);

			var myIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(registerUrl));
			StartActivity(myIntent);
		}

		private void OnLoginClick(object sender, EventArgs e)
		{
			// Both fields must be non-empty; text made only of spaces passes this check.
			if (string.IsNullOrEmpty(_usernameView.Text) || string.IsNullOrEmpty(_passwordView.Text))
			{
				Util.ShowAlert(this, Resource.String.dlg_title_login_error, Resource.String.dlg_message_missingfields);
				return;
			}

			// An affID of 0 forces the domain lookup in DoLogin.
			DoLogin(_usernameView.Text, _passwordView.Text, 0);
		}
			
		private async void DoLogin(string username, string password, int affID)
		{
			// A positive affID skips the domain lookup and reuses AffName and AffCount from
			// settings; the button always passes 0, so it never takes this branch.
			if (affID > 0)
			{
				DoDirectLogin(username, password, affID, SettingsManager.Instance.AffName, SettingsManager.Instance.AffCount);
				return;				
			}

			// The progress bar is shown only while the request is pending and is hidden before any
			// alert appears.
			_progress.Visibility = ViewStates.Visible;
			var response = await ParticipantService.Instance.AuthenticateUserDomains(username, password);
			_progress.Visibility = ViewStates.Gone;

			if (!response.IsSuccess)
			{
				if (response.Error.ErrorMode == ErrorMode.CouldNotConnect)
				{
					Util.ShowConnectionAlert(this);	
				}
				else
				{
					Util.ShowAlert(this, Resource.String.dlg_title_login_error, Resource.String.dlg_message_login_error);
				}

				return;
			}

			// The domain count picks the path: e.g. 3 domains open the dialog, 1 logs in with that
			// domain's AffID and a count of 1, and 0 shows the login error even though the request
			// succeeded.
			if (response.Domains.Count > 1)
			{
				ShowDomainDialog(username, password);
				return;
			}
			else if (response.Domains.Count == 1)
			{
				DoDirectLogin(username, password, response.Domains[0].AffID, response.Domains[0].AffName, response.Domains.Count);
				return;
			}
			else
			{
				Util.ShowAlert(this, Resource.String.dlg_title_login_error, Resource.String.dlg_message_login_error);
			}
		}
					
		private async void DoDirectLogin(string username, string password, int affid, string affName, int affCount)
		{
			_progress.Visibility = ViewStates.Visible;
			var response = await ParticipantService.Instance.AuthenticateUser(username, password, affid);
			_progress.Visibility = ViewStates.Gone;

			if (!response.IsSuccess)
			{
				if (response.Error.ErrorMode == ErrorMode.CouldNotConnect)
				{
					Util.ShowConnectionAlert(this);	
				}
				else
				{
					Util.ShowAlert(this, Resource.String.dlg_title_login_error, Resource.String.dlg_message_login_error);
				}
			}
			else
			{
				// Computed before SetUserData stores the new affid; read after the call, it would
				// compare the value with itself and always be false.
				var domainChanged = affid != SettingsManager.Instance.AffID;

				SettingsManager.Instance.SetUserData(response.FullName, username, password, 
					response.ClubCount, affid, affName, affCount, response.Token);

				SettingsManager.Instance.Currency = response.Currency;

				// The club from the response replaces the stored one when none is set yet (ClubID
				// below 1) or the user switched domain, so a club from another domain is not kept.
				if (SettingsManager.Instance.ClubID < 1 || domainChanged)
				{
					SettingsManager.Instance.SetCurrentClub(response.Club.ClubID, response.Club.ClubName);
				}

				NavigateToMain();				
			}				
		}

		private void CheckPush()
		{
			if (string.IsNullOrEmpty(SettingsManager.Instance.DeviceID))
			{
				try
				{
					PushClient.CheckDevice(this);
					PushClient.CheckManifest(this);
					PushClient.Register(this, JRemoteForAndroid.PushHandlerBroadcastReceiver.SENDER_IDS);
				}
				catch (Exception)
				{
					Console.WriteLine();
				}
			}
		}

		private void NavigateToMain()
		{
			var intent = new Intent();
			intent.SetClass(this, typeof(MainActivitySwipe));
			StartActivity(intent);
			// Finish removes the login screen, so pressing back in the main screen does not return
			// here.
			Finish();
		}

		private void ShowDomainDialog(string username, string password)
		{
			var dlg = new DomainDialog(this, username, password);

			// When a domain is chosen, the dialog is dismissed and authentication runs for that
			// domain, passing the total domain count so it is stored as AffCount.
			WeakEventManager.SetAnyHandler<LoginActivity, DomainEventArgs>(this,
				h => dlg.ItemSelected += h, h => dlg.ItemSelected -= h,
				(s, e) =>
				{
					dlg.Dismiss();
					AuthenticateDomain(username, password, e.Domain, e.DomainCount);
				}
			);

			dlg.Show();
		}

		private async void AuthenticateDomain(string username, string password, Domain dom, int domainCount)
		{
			// Unlike DoDirectLogin, this request shows no progress bar.
			var response = await ParticipantService.Instance.AuthenticateUser(username, password, dom.AffID);
			if (response.IsSuccess)
			{
				// Earlier login data is cleared before the new user data is stored.
				SettingsManager.Instance.ClearLoginData();

				SettingsManager.Instance.SetUserData(response.FullName, username, password, response.ClubCount, 
					dom.AffID, dom.AffName, domainCount, response.Token);

				var domainChanged = dom.AffID != SettingsManager.Instance.AffID;

				SettingsManager.Instance.Currency = response.Currency;

				if (SettingsManager.Instance.ClubID < 1 || domainChanged)
				{
					SettingsManager.Instance.SetCurrentClub(response.Club.ClubID, response.Club.ClubName);
				}

				NavigateToMain();
			}
			else
			{
				if (response.Error.ErrorMode == ErrorMode.CouldNotConnect)
				{
					Util.ShowConnectionAlert(this);	
				}				
				else
				{
					Util.ShowAlert(this, Resource.String.dlg_title_login_error, Resource.String.dlg_message_login_error);
				}
			}
		}
	}
}
