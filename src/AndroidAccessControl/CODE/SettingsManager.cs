using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Preferences;
using VelviRio.Shared;

namespace AndroidAccessControl.CODE
{
    /// <summary>
    /// The stored login, club, event and device values. They live in the default shared
    /// preferences, the ones the settings screen writes, so Language is its "pref_language" value.
    /// </summary>
    public class SettingsManager
    {
        private static SettingsManager _settingsManager;

        private readonly ISharedPreferences _prefs;

        public static SettingsManager Instance => _settingsManager ?? (_settingsManager = new SettingsManager());

        private SettingsManager()
        {
            _prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
        }

        #region Login
        public string Username => _prefs.GetString("username", string.Empty);
        public string Password => _prefs.GetString("password", string.Empty);
        public string Token => _prefs.GetString("token", string.Empty);

        public int AffID => _prefs.GetInt("affid", 0);
        public string AffName => _prefs.GetString("affname", string.Empty);
        public int AffCount => _prefs.GetInt("affcount", 0);
        public int ClubCount => _prefs.GetInt("clubcount", 0);

        public void SetUserData(string fullName, string username, string password, int clubCount, int affID, string affName, int affCount, string token)
        {
            _prefs.Edit()
                .PutString("fullname", fullName)
                .PutString("username", username)
                .PutString("password", password)
                .PutInt("clubcount", clubCount)
                .PutInt("affid", affID)
                .PutString("affname", affName)
                .PutInt("affcount", affCount)
                .PutString("token", token)
                .Commit();
        }

        /// <summary>
        /// Signs out: the password, token, organisation and club go, so a stored login no longer
        /// exists. The username stays to fill in the login screen.
        /// </summary>
        public void ClearLoginData()
        {
            _prefs.Edit()
                .Remove("fullname")
                .Remove("password")
                .Remove("token")
                .Remove("clubcount")
                .Remove("affid")
                .Remove("affname")
                .Remove("affcount")
                .Remove("clubid")
                .Remove("clubname")
                .Commit();
        }
        #endregion

        #region Club and event
        public int ClubID => _prefs.GetInt("clubid", 0);
        public string ClubName => _prefs.GetString("clubname", string.Empty);

        public void SetCurrentClub(int clubID, string clubName)
        {
            _prefs.Edit().PutInt("clubid", clubID).PutString("clubname", clubName).Commit();
        }

        public Currency Currency
        {
            get { return (Currency)_prefs.GetInt("currency", (int)Currency.NOK); }
            set { _prefs.Edit().PutInt("currency", (int)value).Commit(); }
        }

        public int EventID
        {
            get { return _prefs.GetInt("eventid", 0); }
            set { _prefs.Edit().PutInt("eventid", value).Commit(); }
        }

        public string EventName
        {
            get { return _prefs.GetString("eventname", string.Empty); }
            set { _prefs.Edit().PutString("eventname", value).Commit(); }
        }

        /// <summary>
        /// The selected events' ids joined by commas, e.g. "12,14", as the service takes them.
        /// </summary>
        public string MultiEventIds => _prefs.GetString("multieventids", string.Empty);

        public void SetMultiEvents(List<SelectedEvent> events)
        {
            _prefs.Edit().PutString("multieventids", string.Join(",", events.Select(e => e.EventID))).Commit();
        }

        public bool AutoCheckin
        {
            get { return _prefs.GetBoolean("autocheckin", false); }
            set { _prefs.Edit().PutBoolean("autocheckin", value).Commit(); }
        }
        #endregion

        #region Device
        /// <summary>
        /// Empty until a language is chosen or taken from the device locale; then "en" or "no".
        /// </summary>
        public string Language
        {
            get { return _prefs.GetString("pref_language", string.Empty); }
            set { _prefs.Edit().PutString("pref_language", value).Commit(); }
        }

        /// <summary>
        /// The GCM registration id.
        /// </summary>
        public string DeviceID
        {
            get { return _prefs.GetString("deviceid", string.Empty); }
            set { _prefs.Edit().PutString("deviceid", value).Commit(); }
        }

        /// <summary>
        /// The service's id of this device.
        /// </summary>
        public int DID
        {
            get { return _prefs.GetInt("did", 0); }
            set { _prefs.Edit().PutInt("did", value).Commit(); }
        }
        #endregion
    }
}
