// Stand-in for the rest of the Android system the app meets: app start, system services,
// notifications, toasts, runtime permissions and the barcode scanner's camera. Keeps the list of
// what happened since the screen was last drawn. Internal machinery of the device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;

namespace Android.Host
{
    internal sealed class PermissionPrompt
    {
        internal Activity Activity;
        internal string[] Permissions;
        internal Permission[] Results;
        internal int RequestCode;
        internal int Current;
    }

    internal sealed class ScannerOverlay
    {
        internal ZXing.Mobile.MobileBarcodeScanner Scanner;
        internal ZXing.Mobile.MobileBarcodeScanningOptions Options;
        internal TaskCompletionSource<ZXing.Result> Result;
    }

    internal static class Phone
    {
        internal static Application App;
        internal static string DataDir;
        internal static readonly List<string> Events = new List<string>();
        internal static readonly SortedDictionary<int, Notification> Notifications = new SortedDictionary<int, Notification>();
        internal static PermissionPrompt Prompt;
        internal static ScannerOverlay Scanner;
        static readonly NotificationManager s_notifications = new NotificationManager();

        internal static string AppLabel => ResourceTable.Current?.AppLabel ?? ResourceTable.Current?.PackageName;

        internal static void Event(string line) { lock (Events) Events.Add(line); }

        /// <summary>Starts the app as Android does: the Application, then the launcher activity.</summary>
        internal static void Boot(Assembly app, string dataDir)
        {
            DataDir = dataDir;
            SharedPrefs.Folder = Path.Combine(dataDir, "shared_prefs");
            ResourceTable.Init(app);
            var loop = UiLoop.Install();
            loop.Layout = ActivityManager.Layout;
            loop.WaitingForUser = () => Scanner != null || Prompt != null;
            var appType = app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ApplicationAttribute>() != null && typeof(Application).IsAssignableFrom(t));
            var launcher = app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("The app has no activity with MainLauncher = true");
            loop.Post(() =>
            {
                App = appType == null ? new Application()
                    : (Application)Activator.CreateInstance(appType, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
                App.Attach(new ContextImpl());
                Application.Context = App;
                App.OnCreate();
                var intent = new Intent(App, launcher) { Action = Intent.ActionMain, Flags = ActivityFlags.NewTask };
                ActivityManager.StartActivity(App, intent, -1);
            });
        }

        internal static Activity ActivityOf(Context c) => c switch
        {
            Activity a => a,
            ContextWrapper w => ActivityOf(w.BaseContext),
            _ => null,
        };

        /// <summary>
        /// Only the notification service is provided here: every other name gives null. Android
        /// instead returns a manager for services such as the alarm, vibrator or location service.
        /// </summary>
        internal static Java.Lang.Object GetSystemService(string name) => name switch
        {
            Context.NotificationService => s_notifications,
            _ => null,
        };

        // ---------------------------------------------------------------- toasts and notifications

        /// <summary>A toast shows: its texts, with the colours set on its views.</summary>
        internal static void ToastShown(View view)
        {
            var texts = new List<string>();
            string colors = "";
            foreach (var v in Walk(view).Where(v => v.Visibility == ViewStates.Visible))
            {
                if (v is TextView tv && tv.Text.Length > 0) texts.Add(tv.Text);
                if (v.Background is Android.Graphics.Drawables.ColorDrawable cd) colors += $" background {cd.Color}";
                if (v is TextView t2 && t2.TextColor is Android.Graphics.Color c) colors += $" text-color {c}";
            }
            Event($"toast: {string.Join(" | ", texts.Select(Quote))}{colors}");
        }

        static IEnumerable<View> Walk(View v) => new[] { v }.Concat(v.Children.SelectMany(Walk));

        internal static string Quote(string s) => "\"" + (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n") + "\"";

        internal static void Notify(int id, Notification n)
        {
            Notifications[id] = n;
            Event($"notification {id} posted: {Describe(n)}");
        }

        internal static string Describe(Notification n)
        {
            var parts = new List<string> { Quote(n.Title), Quote(n.Text) };
            if (n.Info != null) parts.Add("info " + Quote(n.Info));
            if (n.Number != 0) parts.Add("number " + n.Number);
            foreach (var l in n.Lines) parts.Add(Quote(l));
            return string.Join(" | ", parts);
        }

        internal static string OpenNotification(int id)
        {
            if (!Notifications.TryGetValue(id, out var n)) return $"no notification {id}";
            if (n.AutoCancel) Notifications.Remove(id);
            if (n.ContentIntent == null) return null;
            n.ContentIntent.Send();
            return null;
        }

        // ---------------------------------------------------------------- runtime permissions

        static readonly HashSet<string> s_dangerous = new HashSet<string>
        {
            "android.permission.CAMERA", "android.permission.ACCESS_FINE_LOCATION", "android.permission.ACCESS_COARSE_LOCATION",
            "android.permission.READ_CONTACTS", "android.permission.WRITE_CONTACTS", "android.permission.GET_ACCOUNTS",
            "android.permission.RECORD_AUDIO", "android.permission.READ_PHONE_STATE", "android.permission.CALL_PHONE",
            "android.permission.READ_EXTERNAL_STORAGE", "android.permission.WRITE_EXTERNAL_STORAGE", "android.permission.SEND_SMS",
        };

        static string GrantsFile => Path.Combine(DataDir, "granted_permissions.txt");

        static HashSet<string> Granted() => File.Exists(GrantsFile) ? new HashSet<string>(File.ReadAllLines(GrantsFile)) : new HashSet<string>();

        static bool Declared(string permission) => ResourceTable.Current.ManifestPermissions("uses-permission").Contains(permission);

        /// <summary>Install-time permissions are granted if the manifest asks for them; dangerous ones only once the person allowed them.</summary>
        internal static Permission CheckPermission(string permission)
        {
            if (!Declared(permission)) return Permission.Denied;
            // Only the permissions in s_dangerous need the person's consent here, and any other
            // declared permission is granted. That includes ones Android also treats as dangerous,
            // such as READ_CALENDAR or READ_SMS, which on Android must still be allowed at run
            // time.
            if (s_dangerous.Contains(permission) && !Granted().Contains(permission)) return Permission.Denied;
            return Permission.Granted;
        }

        internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            var results = permissions.Select(p =>
            {
                if (!Declared(p)) Android.Util.Log.Warn("PackageManager", $"{p} is not in the app's manifest: denied without asking");
                return CheckPermission(p);
            }).ToArray();
            var prompt = new PermissionPrompt { Activity = activity, Permissions = permissions, Results = results, RequestCode = requestCode, Current = -1 };
            UiLoop.Main.Post(() =>
            {
                if (Prompt != null) { prompt.Results = permissions.Select(_ => Permission.Denied).ToArray(); Finish(prompt); return; }
                Prompt = prompt;
                Next(prompt);
            });
        }

        static void Next(PermissionPrompt p)
        {
            p.Current = Enumerable.Range(0, p.Permissions.Length)
                .FirstOrDefault(i => i > p.Current && p.Results[i] == Permission.Denied && Declared(p.Permissions[i]), -1);
            if (p.Current < 0) { Prompt = null; Finish(p); }
            else ActivityManager.SyncTop();
        }

        static void Finish(PermissionPrompt p)
        {
            p.Activity.OnRequestPermissionsResult(p.RequestCode, p.Permissions, p.Results);
            ActivityManager.SyncTop();
        }

        /// <summary>The person answers the open permission prompt.</summary>
        internal static void AnswerPrompt(bool allow)
        {
            var p = Prompt;
            var perm = p.Permissions[p.Current];
            if (allow)
            {
                var g = Granted();
                g.Add(perm);
                File.WriteAllLines(GrantsFile, g);
                p.Results[p.Current] = Permission.Granted;
            }
            Next(p);
        }

        // ---------------------------------------------------------------- the scanner's camera

        internal static Task<ZXing.Result> OpenScanner(ZXing.Mobile.MobileBarcodeScanner scanner, ZXing.Mobile.MobileBarcodeScanningOptions options)
        {
            var tcs = new TaskCompletionSource<ZXing.Result>(TaskCreationOptions.RunContinuationsAsynchronously);
            UiLoop.Main.Post(() =>
            {
                if (Scanner != null) CloseScanner(null);
                Scanner = new ScannerOverlay { Scanner = scanner, Options = options, Result = tcs };
                ActivityManager.SyncTop();
            });
            return tcs.Task;
        }

        internal static void CloseScanner(ZXing.Result result)
        {
            var s = Scanner;
            if (s == null) return;
            Scanner = null;
            ActivityManager.SyncTop();
            s.Result.TrySetResult(result);
        }

        /// <summary>The camera sees a barcode: drawn with ZXing.Net, then decoded by ZXing.Net with the scan's options.</summary>
        internal static string Scan(string text, ZXing.BarcodeFormat format)
        {
            var twoD = format is ZXing.BarcodeFormat.QR_CODE or ZXing.BarcodeFormat.DATA_MATRIX or ZXing.BarcodeFormat.AZTEC or ZXing.BarcodeFormat.PDF_417;
            var writer = new ZXing.BarcodeWriterPixelData
            {
                Format = format,
                Options = new ZXing.Common.EncodingOptions { Width = twoD ? 300 : 600, Height = twoD ? 300 : 200, Margin = 10 },
            };
            ZXing.Rendering.PixelData image;
            try { image = writer.Write(text); }
            catch (Exception e) { return $"scanner: cannot draw {format} barcode: {e.Message}"; }
            var opts = Scanner.Options;
            // Only PossibleFormats is taken from the scan's options. Other
            // MobileBarcodeScanningOptions settings, such as TryHarder, PureBarcode or
            // TryInverted, have no effect on this decode, unlike ZXing.Net.Mobile, which passes
            // them to its reader.
            var reader = new ZXing.BarcodeReaderGeneric
            {
                AutoRotate = false,
                Options = new ZXing.Common.DecodingOptions
                {
                    PossibleFormats = opts.PossibleFormats,
                },
            };
            var result = reader.Decode(new ZXing.RGBLuminanceSource(image.Pixels, image.Width, image.Height, ZXing.RGBLuminanceSource.BitmapFormat.BGRA32));
            if (result == null) return $"scanner: no barcode recognised";
            CloseScanner(result);
            return null;
        }
    }
}
