/*
 * Dialog-styled list that lets a user pick one of the domains their credentials belong to and then
 * signs in to that domain. The username and password arrive as intent extras. GetData fetches the
 * domain list asynchronously and builds the adapter, and a tap on a row passes that entry to
 * AuthenticateDomain. On success the login data in SettingsManager is replaced with the chosen
 * domain's user data, and the activity finishes whether sign-in succeeded or not.
 */
using System;
using Android.App;
using VelviRio.Shared;
using AndroidAccessControl.CODE;
using Android.Content;

namespace AndroidAccessControl
{
    [Activity (Label = "@string/login_select_domain", Theme = "@android:style/Theme.Holo.Dialog")]
    public class DomainActivity : ListActivity
    {
        private DomainList _domains;
        private string _username;
        private string _password;

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
            ApplicationManager.SetupLanguage(this.BaseContext);
            _username = Intent.GetStringExtra ("username");
            _password = Intent.GetStringExtra ("password");

            // Rows map by position to _domains.Domains, which is set only after GetData has
            // received a non-empty list and built the adapter from it.
            this.ListView.ItemClick += (sender, args) => 
                {
                    var dom = _domains.Domains[args.Position];
                    AuthenticateDomain(dom);
                };
            GetData();
        }

        private void ShowError(string str)
        {
            
        }

        private async void AuthenticateDomain(Domain dom)
        {
            // This uses the credentials held since OnCreate together with the chosen domain's
            // AffID.
            var res = await ParticipantService.Instance.AuthenticateUser (_username, _password, dom.AffID);

            if (!res.IsSuccess)
            {
                // Connection failures get the connection alert; any other error gets the generic
                // one.
                if (res.Error.ErrorMode == ErrorMode.CouldNotConnect)
                    Util.ShowConnectionAlert (this);
                else
                    Util.ShowAlert (this, Resource.String.something_went_wrong, Resource.String.npm_do_your_best);
            }
            else
            {
                // Compared before the login data is cleared and dom.AffID stored, so this tests
                // against the domain signed in to before.
                bool domainChanged = dom.AffID != SettingsManager.Instance.AffID;

                // Clearing comes before SetUserData so that no values from the earlier login
                // remain beside the new ones.
                SettingsManager.Instance.ClearLoginData();

                //store the authenticated domain user data
                SettingsManager.Instance.SetUserData(res.FullName, _username, _password, res.ClubCount, dom.AffID, dom.AffName, _domains.Domains.Count, res.Token);

                //currency
                SettingsManager.Instance.Currency = res.Currency;

                //set default to the first available club for the user
                if (SettingsManager.Instance.ClubID < 1 | domainChanged)
                {
                    // This runs when no club is stored (ClubID 0 or less) or when the domain
                    // differs from the earlier one, and it makes the club returned by the service
                    // current; otherwise the stored club stays.
                    SettingsManager.Instance.SetCurrentClub (res.Club.ClubID, res.Club.ClubName);
                }
            }

            // This runs after both branches, so a failed sign-in also closes the chooser behind
            // its alert.
            this.Finish ();
        }

        private async void GetData()
        {
            var domainList = await ParticipantService.Instance.AuthenticateUserDomains(_username, _password);
            if (!domainList.IsSuccess)
            {
                Util.ShowConnectionAlert (this);
            }
            else
            {
                // On an empty list _domains stays unset and no adapter is built, so the list stays
                // empty under the alert.
                if (domainList.Domains.Count > 0)
                {
                    _domains = domainList;
                    ShowList ();
                } 
                else
                {
                    Util.ShowAlert (this, Resource.String.something_went_wrong, Resource.String.npm_do_your_best);
                }
            }
        }

        private void ShowList()
        {
            ListAdapter = new DomainListAdapter (this, _domains);
        }
    }
}
