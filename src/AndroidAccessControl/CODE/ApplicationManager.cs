/*
 * Holds app-wide state as one lazily created shared instance: the active club and event, the last
 * scanned barcode data, the display culture and two callbacks. SetCulture turns the stored
 * language setting into a CultureInfo that the list adapters use when formatting dates.
 * SetupLanguage pushes the same setting into an Android context's resources. NotifyCheckInEvent
 * lets code that changes a check-in alert whoever subscribed to OnCheckingChangeEvent.
 */
using System;
using System.Globalization;
using Android.Content;
using VelviRio.Shared;
using Java.Util;


namespace AndroidAccessControl.CODE
{
    public class ApplicationManager
    {
        public Action OnLanguageChanged;
        /// <summary>
        /// Invoked by NotifyCheckInEvent, which the search list calls after a row's check-in status
        /// changes on the server.
        /// </summary>
        public Action OnCheckingChangeEvent; 

        private CultureInfo _currentCulture;
        
        private static ApplicationManager _applicationManager;

        #region Static and initialize
        public static Context AppContext { get; private set; }
        

        /// <summary>
        /// Created on first access; every caller shares this one instance and its culture and
        /// selection state.
        /// </summary>
        public static ApplicationManager Instance => _applicationManager ?? (_applicationManager = new ApplicationManager());

        #endregion

        /// <summary>
        /// Null until SetCulture has run; list rows pass it to ToCultureDate when formatting dates.
        /// </summary>
        public CultureInfo CurrentCulture => _currentCulture;

        private ApplicationManager()
        {
          
        }
        
        public void NotifyCheckInEvent()
        {
            OnCheckingChangeEvent?.Invoke();
        }
		        

        public Club CurrentClub { get; set; }

        public Event CurrentEvent { get; set; }

       

        public BarCodeDetail LastScannedBarcodeDetail { get; set; }
        public BarcodeResult LastScannedBarcodeResult { get; set; }

        public BarCodeDetail LastBarcodeDetail { get; set; }
        public BarcodeResult LastBarcodeResult { get; set; }


        public void SetCulture()
        {
           

            var lang = SettingsManager.Instance.Language;

            // An empty or "0" setting means no choice was stored. It picks Norwegian when the
            // device locale's language contains "nb", else English, and saves the choice so later
            // calls skip this step.
            if (lang == string.Empty || lang == "0")
            {
                if (Locale.Default.Language.Contains("nb"))
                {
                    lang = "no";
                }
                else
                {
                    lang = "en";
                }

                SettingsManager.Instance.Language = lang;
            }

            // Only "no" maps to Norwegian; any other stored value, e.g. "en" or "de", ends up as
            // en-GB.
            if (lang == "no")
            {
                _currentCulture = new CultureInfo("nb-NO");
            }

            else
            {
                _currentCulture = new CultureInfo("en-GB");
            }
        }

        public static void SetupLanguage(Context baseContext)
        {
            // Builds the locale straight from the stored code, without the empty-value fallback
            // that SetCulture applies.
            Locale locale = new Locale(SettingsManager.Instance.Language);

            Locale.Default = locale;

            Android.Content.Res.Configuration confg = new Android.Content.Res.Configuration();

            confg.Locale = locale;

            baseContext.Resources.UpdateConfiguration(confg, baseContext.Resources.DisplayMetrics);

        }

    }
}
