/*
 * Scans CODE_128 barcodes with the camera. Depending on a stored auto-checkin switch, it then
 * either checks the participant in at once or opens the participant's details. A scan starts from
 * the button, must pass a camera feature check and a permission check, and its result goes to
 * HandleScanResult, which picks HandleAutomaticCheckin or LoadParticipants. The automatic path
 * restarts the scanner after every result, so scanning repeats until the user cancels. The manual
 * path hands the response to other screens through ApplicationManager and intent extras.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Support.V4.Content;
using Android.Support.V4.App;
using Android.Support.V7.App;

using ZXing.Mobile;

using VelviRio.Shared;

using AndroidAccessControl.CODE;


namespace AndroidAccessControl
{
	[Activity (LaunchMode = LaunchMode.SingleTask, Icon = "@drawable/action_icon")]
	public class CameraActivity : AppCompatActivity
	{
		/// <summary>
		/// Created on the first scan that passes both checks and reused for every later scan,
		/// together with _options.
		/// </summary>
		private MobileBarcodeScanner _scanner;
		private MobileBarcodeScanningOptions _options;

		private ImageButton _startButton;
		private Switch _autoSwitch;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			ApplicationManager.SetupLanguage(BaseContext);

			SetContentView(Resource.Layout.CheckinWaiting);
			FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar).Title = Resource.String.title_scan.ToText();

			// The switch starts from the stored setting, and OnAutoChangeClick writes each change
			// back.
			_autoSwitch = FindViewById<Switch>(Resource.Id.checkin_switch);
			_autoSwitch.Checked = SettingsManager.Instance.AutoCheckin;
			_startButton = FindViewById<ImageButton>(Resource.Id.scan_button);
		}

		protected override void OnResume()
		{
			base.OnResume();

			// Handlers are added here and removed in OnPause, so each resume leaves exactly one
			// subscription per control; subscribing anywhere else as well would run each handler
			// twice per click.
			_autoSwitch.CheckedChange += OnAutoChangeClick;
			_startButton.Click += OnScannerClick;
		}

		protected override void OnPause()
		{
			base.OnPause();

			_autoSwitch.CheckedChange -= OnAutoChangeClick;
			_startButton.Click -= OnScannerClick;
		}

		protected void OnAutoChangeClick(object sender, CompoundButton.CheckedChangeEventArgs e)
		{
			SettingsManager.Instance.AutoCheckin = _autoSwitch.Checked;
		}

		protected void OnScannerClick(object sender, EventArgs e)
		{
			StartScanner();
		}

		private async void StartScanner()
		{			
			if (!PackageManager.HasSystemFeature(Android.Content.PM.PackageManager.FeatureCamera))
			{
				// no camera on this device
				Util.ShowAlert(this, Resource.String.dlg_title_nocamera, Resource.String.dlg_message_nocamera);
				return;
			}

			if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.Camera) != Permission.Granted)
			{
				// The scan is abandoned here; once the user answers, OnRequestPermissionsResult
				// calls StartScanner again if access was granted.
				ActivityCompat.RequestPermissions(this, new string[] { Android.Manifest.Permission.Camera }, 1);
				return;
			}
				
			// Only the first call that gets this far builds the scanner and options, so the
			// formats and overlay texts set here apply to every later scan.
			if (_scanner == null)
			{
				_scanner = new MobileBarcodeScanner();
				_options = new MobileBarcodeScanningOptions
				{
					PossibleFormats = new System.Collections.Generic.List<ZXing.BarcodeFormat>
					{
						ZXing.BarcodeFormat.CODE_128
					}
				};

				_scanner.UseCustomOverlay = false;
				_scanner.TopText = Resources.GetString(Resource.String.camera_info_top);
				_scanner.BottomText = Resources.GetString(Resource.String.camera_info_bottom);
			}

			// Waits until the scanner UI returns; HandleScanResult ignores a null result or empty
			// text.
			var result = await _scanner.Scan(_options);
			HandleScanResult(result);						
		}

		/// <summary>
		/// Only the first grant result is checked because the request asks for the camera
		/// permission alone; the request code is not compared.
		/// </summary>
		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
		{
			if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
			{
				StartScanner();
			}
		}

		private void HandleScanResult(ZXing.Result result)
		{
			// Not canceled
			if (result != null && !string.IsNullOrEmpty(result.Text))
			{
				// The setting is read when each result arrives, so flipping the switch changes how
				// the next scan is handled.
				if (SettingsManager.Instance.AutoCheckin)
				{
					HandleAutomaticCheckin(result.Text);
				}
				else
				{					
					LoadParticipants(result.Text);
				}
			}
		}

		private async void HandleAutomaticCheckin(string barcode)
		{
			// The barcode is checked in against every event ID currently stored in MultiEventIds.
			var response = await ParticipantService.Instance.AutoCheckinBarcode(barcode, SettingsManager.Instance.MultiEventIds);
			if (response.IsSuccess)
			{
				// The server's CheckinCount fills the placeholder in the message, e.g. a count of
				// 2 is inserted as 2.
				var message = string.Format(Resource.String.toast_checkin_ok.ToText(), response.CheckinCount);
				Util.ShowToastColored(this, message, ToastColor.Green);
				Util.PlaySound(this, Resource.Raw.endtone);
			}
			else
			{
				// A connection failure gets an alert dialog; NoResults and all other errors get a
				// red toast with different texts.
				if(response.Error.ErrorMode == ErrorMode.CouldNotConnect)
				{
					Util.ShowConnectionAlert(this);								
				}
				else
				{
					var message = string.Empty;
					if(response.Error.ErrorMode == ErrorMode.NoResults)
					{
						message = Resource.String.toast_checkin_noresult.ToText();
					}
					else
					{
						message = Resource.String.toast_error.ToText();								
					}
					Util.ShowToastColored(this, message, ToastColor.Red);
				}
			}
				
			// Runs after success and failure alike, so in automatic mode the camera reopens for
			// the next barcode.
			StartScanner();
		}

		private async void LoadParticipants(string barcode)
		{
			var response = await ParticipantService.Instance.VerifyBarcode(barcode, SettingsManager.Instance.MultiEventIds);
			if (response.IsSuccess)
			{
				// More than one detail opens the list screen; the full response is passed through
				// ApplicationManager while the intent carries only the barcode and flags.
				if (response.Details.Count > 1)
				{
					ApplicationManager.Instance.LastScannedBarcodeResult = response;
				
					var intent = new Intent();
					intent.PutExtra("barcode", barcode);
					intent.PutExtra("accesscontrol", true);
					intent.PutExtra("fromscanner", true);

					intent.PutExtra("eventID", SettingsManager.Instance.EventID);
					intent.SetClass(this, typeof(ParticipantsActivity));
					StartActivity(intent);
				}
				else
				{				
					// With one detail, the order ID and date from the response are copied onto it
					// before it is stored, so the detail carries them on its own.
					var detail = response.Details[0];
					detail.OrderID = response.OrderID;
					detail.OrderDate = response.OrderDate;

					ApplicationManager.Instance.LastScannedBarcodeDetail = detail;
					ApplicationManager.Instance.LastScannedBarcodeResult = response;

					var intent = new Intent(this, typeof(Participant));
					intent.PutExtra("orderID", response.OrderID);
					intent.PutExtra("detailID", detail.OrderDetailID);	
					intent.PutExtra("fromscanner", true);
					intent.PutExtra("accesscontrol", true);

					StartActivity(intent);
				}
			}
			else
			{
				// Any failure here shows only a generic toast, and unlike the automatic path the
				// scanner is not restarted.
				Util.ShowToast(Resource.String.toast_error);
			}
		}
	}
}
