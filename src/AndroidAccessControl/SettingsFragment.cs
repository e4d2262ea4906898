/*
 * Preference screen built from the app_preferences XML resource. It fills in a default language
 * when none is stored and signs the user out through the sign-out preference. While the screen is
 * started it also listens for shared preference changes. The push toggle registers or unregisters
 * the device with PushSharp's PushClient, and a language change reapplies the culture and restarts
 * the activity.
 */
using System;
using Android.OS;
using Android.Support.V7.App;
using Android.Content;
using Android.Preferences;
using AndroidAccessControl.CODE;
using Java.Util;
using JRemoteForAndroid;
using PushSharp.Client;

namespace AndroidAccessControl
{
    public class SettingsFragment : PreferenceFragment, ISharedPreferencesOnSharedPreferenceChangeListener
    {
        public override void OnCreate (Bundle savedInstanceState)
        {
            base.OnCreate (savedInstanceState);
            AddPreferencesFromResource (Resource.Xml.app_preferences);

            var preferenceSignOut = FindPreference ("pref_signout");
            preferenceSignOut.OnPreferenceClickListener = new PreferenceClick (this);

            SetDefaultValues ();
        }

        private void SetDefaultValues()
        {
            //sprak
            var langPref = FindPreference ("pref_language");
            var lang = SettingsManager.Instance.Language;

            // Empty or "0" means no language has been chosen. A device locale whose language
            // contains "nb" gives "no", any other gives "en", and the choice is saved back to
            // settings.
            if (lang == string.Empty || lang == "0") {
                if (Locale.Default.Language.Contains ("nb"))
                    lang = "no";
                else
                    lang = "en";

                SettingsManager.Instance.Language = lang;
            }

            // Only "no" shows the no_language summary; any other value shows en_language.
            if (lang == "no")
            {
                langPref.Summary = Resources.GetString (Resource.String.no_language);
            } else 
            {
                langPref.Summary = Resources.GetString (Resource.String.en_language);
            }
        }
            
        void OnClicked()
        {
            // Clears the stored login data, then finishes the hosting activity.
            SettingsManager.Instance.ClearLoginData();

            this.Activity.Finish ();
        }

        public override void OnStart()
        {
            base.OnStart ();
            // Registered in OnStart and unregistered in OnStop, so changes are handled only while
            // the screen is started.
            PreferenceManager.GetDefaultSharedPreferences (this.Activity).RegisterOnSharedPreferenceChangeListener (this);
        }

        public override void OnStop()
        {
            base.OnStop ();
            PreferenceManager.GetDefaultSharedPreferences (this.Activity).UnregisterOnSharedPreferenceChangeListener (this);
        }

        public void OnSharedPreferenceChanged (ISharedPreferences sharedPreferences, string key)
        {
            switch (key)
            {
                case "pref_push":
                    // The device and manifest checks run before either registering or
                    // unregistering.
                    PushClient.CheckDevice (this.Activity);
                    PushClient.CheckManifest (this.Activity);

                    var pref = PreferenceManager.GetDefaultSharedPreferences (this.Activity);
                    // Reads the new value of the push switch, or false if it is absent.
                    var theSetting = pref.GetBoolean (key, false);
                    if (theSetting)
                    {
                        PushClient.Register (this.Activity, PushHandlerBroadcastReceiver.SENDER_IDS); 
                    } 
                    else
                    {
                        PushClient.UnRegister (this.Activity);
                    }
                    break;
                case "pref_language":
                    // The culture is set, the language is applied to the context, and then the
                    // activity is restarted so that the new language shows on screen.
                    ApplicationManager.Instance.SetCulture();
                    ApplicationManager.SetupLanguage(this.Activity.BaseContext);
                    Util.RestartActivity (this.Activity);
                    break;
            }
        }

        /// <summary>
        /// Java-side click listener that holds the fragment only through a weak reference, so the
        /// listener does not keep the fragment alive. On click it calls OnClicked and reports the
        /// click as handled.
        /// </summary>
        class PreferenceClick : Java.Lang.Object, Preference.IOnPreferenceClickListener
        {
            System.WeakReference _parent;

            public PreferenceClick(SettingsFragment parent) 
            {
                _parent = new System.WeakReference (parent);
            }

            public bool OnPreferenceClick (Preference preference)
            {
                (_parent.Target as SettingsFragment).OnClicked();
                return true;
            }
        }
    }
}
