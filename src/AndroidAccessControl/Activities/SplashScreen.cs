/*
 * Shown with the splash theme, it immediately starts LoginActivity. NoHistory keeps it off the
 * back stack once it is left.
 */
using Android.App;
using Android.Support.V7.App;
using Android.OS;
using AndroidAccessControl.Activities;

namespace AndroidAccessControl.Activities
{
    [Activity(Theme = "@style/Theme.Splash", NoHistory = true)]
    public class SplashScreen : AppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            StartActivity(typeof(LoginActivity));
          
        }
    }
}
