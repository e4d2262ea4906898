/*
 * Hosts SettingsFragment by replacing the activity's content view with it on creation.
 */
using Android.OS;
using Android.App;
using Android.Support.V7.App;

namespace AndroidAccessControl
{
    [Activity (Icon = "@drawable/action_icon")]
    public class SettingsActivity : AppCompatActivity
    {
        protected override void OnCreate (Bundle bundle)
        {
            base.OnCreate (bundle);

            FragmentManager.BeginTransaction ().Replace (Android.Resource.Id.Content, new SettingsFragment ()).Commit ();
        }
    }
}
