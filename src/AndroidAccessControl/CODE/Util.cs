using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Widget;
using VelviRio.Shared;

namespace AndroidAccessControl.CODE
{
    /// <summary>
    /// Alerts, toasts, sounds and texts shared by the screens, and the ToText and ToColor
    /// extensions that read a resource id through the application's resources.
    /// </summary>
    public static class Util
    {
        #region Alerts and toasts
        public static void ShowAlert(Context context, int titleID, int messageID)
        {
            new AlertDialog.Builder(context)
                .SetTitle(titleID)
                .SetMessage(messageID)
                .SetPositiveButton(Android.Resource.String.Ok, (sender, e) => { })
                .Show();
        }

        public static void ShowConnectionAlert(Context context)
        {
            ShowAlert(context, Resource.String.dlg_title_noconnection, Resource.String.dlg_error_noconnection);
        }

        public static void ShowToast(int messageID)
        {
            ShowToast(messageID.ToText(), false);
        }

        public static void ShowToast(string message, bool longDuration)
        {
            Toast.MakeText(Application.Context, message, longDuration ? ToastLength.Long : ToastLength.Short).Show();
        }

        /// <summary>
        /// A toast on a green or red background, for scan results seen at a glance.
        /// </summary>
        public static void ShowToastColored(Context context, string message, ToastColor color)
        {
            var toast = Toast.MakeText(context, message, ToastLength.Long);
            toast.View.SetBackgroundColor(color == ToastColor.Green ? Resource.Color.green.ToColor() : Resource.Color.red.ToColor());
            toast.Show();
        }
        #endregion

        /// <summary>
        /// Plays a sound from Resources/raw; the player is released when it has finished.
        /// </summary>
        public static void PlaySound(Context context, int soundID)
        {
            var player = MediaPlayer.Create(context, soundID);
            if (player == null)
                return;

            player.Completion += (sender, e) => player.Release();
            player.Start();
        }

        /// <summary>
        /// Builds the activity again, so its strings are read anew after a language change.
        /// </summary>
        public static void RestartActivity(Activity activity)
        {
            activity.Recreate();
        }

        /// <summary>
        /// The status of a ticket line as text, with the date of the check-in, refund or deletion.
        /// </summary>
        public static string GetDetailStatusText(BarCodeDetail detail, Context context)
        {
            var culture = ApplicationManager.Instance.CurrentCulture;
            switch (detail.Status)
            {
                case BarcodeStatus.OK:
                    return context.Resources.GetString(Resource.String.status_text_ok);
                case BarcodeStatus.CheckedIn:
                    return string.Format(context.Resources.GetString(Resource.String.status_text_checkedin), detail.CheckInDate.ToCultureDate(culture, detail.Currency));
                case BarcodeStatus.Refunding:
                    return context.Resources.GetString(Resource.String.status_text_refunding);
                case BarcodeStatus.Refunded:
                    return string.Format(context.Resources.GetString(Resource.String.status_text_refunded), detail.RefundDate.ToCultureDate(culture, detail.Currency));
                case BarcodeStatus.Deleted:
                    return string.Format(context.Resources.GetString(Resource.String.status_text_deleted), detail.DeletedDate.ToCultureDate(culture, detail.Currency));
                case BarcodeStatus.NotPayed:
                    return context.Resources.GetString(Resource.String.status_text_notpayed);
                default:
                    return string.Empty;
            }
        }

        #region Resource extensions
        public static string ToText(this int stringID)
        {
            return Application.Context.Resources.GetString(stringID);
        }

        public static Color ToColor(this int colorID)
        {
            return Application.Context.Resources.GetColor(colorID);
        }
        #endregion
    }
}
