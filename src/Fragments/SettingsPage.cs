/*
 * Builds the app's settings screen from an XML preference resource and keeps each entry's summary
 * text in step with its stored value and with later edits. Index-valued choices are shown as the
 * matching entry of a string array, and the notification switch enables or disables its two
 * sub-options. OnAttach captures the host activity as a consent-form provider. OnResume wires the
 * personal-data entry to it and decides that entry's visibility, and OnPause unwires it. Setup
 * failures are reported to App Center Crashes rather than thrown.
 */
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.Preference;
using Microsoft.AppCenter.Crashes;
using System;
using Traffic_Assistant.ViewModel;

namespace Traffic_Assistant.Fragments
{
    public class SettingsPage : PreferenceFragmentCompat
    {
        /// <summary>
        /// Set only in OnAttach when the host's direct base type is AppCompatActivity, so it can
        /// stay null and clicks then do nothing.
        /// </summary>
        private IShowConsentForm showConsentForm;
        /// <summary>
        /// Kept between OnResume and OnPause so the same handler instance can be detached.
        /// </summary>
        private Preference myPref;

        public static SettingsPage NewInstance()
        {
            return new SettingsPage { Arguments = new Bundle() };
        }
        /// <summary>
        /// Read through App.Locator on every access rather than cached.
        /// </summary>
        public MainViewModel Vm => App.Locator.Main;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override void OnCreatePreferences(Bundle savedInstanceState, string s)
        {
            HasOptionsMenu = true;
            AddPreferencesFromResource(Resource.Xml.preferences);

            try
            {
                ((AppCompatActivity)Activity).SupportActionBar.Title = Resources.GetString(Resource.String.settings_preferences_title);

                //First setup

                //unit selector
                var prefUnit = FindPreference("unitSelector");
                prefUnit.Summary = Settings.LoadValueString("unitSelector");
                // Uses the raw new value, so the summary changes before the value is read back
                // from Settings.
                prefUnit.PreferenceChange += (sender, e) =>
                {
                    prefUnit.Summary = e.NewValue.ToString();
                };

                // Click event selector
                var prefEventClick = FindPreference("clickEventSelector");
                // A stored "2" gives Convert.ToInt16("2") = 2 and shows the third array entry,
                // while an empty or missing value falls back to "0", the first entry.
                prefEventClick.Summary = Resources.GetStringArray(Resource.Array.settings_event_click_list)[Convert.ToInt16(string.IsNullOrEmpty(Settings.LoadValueString("clickEventSelector")) ? "0" : Settings.LoadValueString("clickEventSelector"))];
                prefEventClick.PreferenceChange += (sender, e) =>
                {
                    // NewValue here is the selected index as a string, mapped through the same
                    // array as the initial summary.
                    prefEventClick.Summary = Resources.GetStringArray(Resource.Array.settings_event_click_list)[Convert.ToInt16(e.NewValue.ToString())];
                };

                //Speed Type
                var prefSpeed = FindPreference("speedType");
                prefSpeed.Summary = Resources.GetStringArray(Resource.Array.settings_speedtype_list)[Convert.ToInt16(string.IsNullOrEmpty(Settings.LoadValueString("speedType")) ? "0" : Settings.LoadValueString("speedType"))];
                prefSpeed.PreferenceChange += (sender, e) =>
                {
                    prefSpeed.Summary = Resources.GetStringArray(Resource.Array.settings_speedtype_list)[Convert.ToInt16(e.NewValue.ToString())];
                };

                //Time Type
                var prefTime = FindPreference("timeType");
                prefTime.Summary = Resources.GetStringArray(Resource.Array.settings_timetype_list)[Convert.ToInt16(string.IsNullOrEmpty(Settings.LoadValueString("timeType")) ? "0" : Settings.LoadValueString("timeType"))];
                prefTime.PreferenceChange += (sender, e) =>
                {
                    prefTime.Summary = Resources.GetStringArray(Resource.Array.settings_timetype_list)[Convert.ToInt16(e.NewValue.ToString())];

                };

                var notifyLimit = FindPreference("notifyLimit");
                var notifyJam = FindPreference("notifyJam");

                //Notifys configs
                var notifyEnable = FindPreference("notifyEnable");
                notifyEnable.Summary = Settings.LoadValueBool("notifyEnable", false) ? Resources.GetString(Resource.String.dialog_yes) : Resources.GetString(Resource.String.dialog_no);

                // Both sub-options start enabled only if the master switch is stored as on,
                // defaulting to off.
                notifyLimit.Enabled = Settings.LoadValueBool("notifyEnable", false);
                notifyJam.Enabled = Settings.LoadValueBool("notifyEnable", false);

                notifyEnable.PreferenceChange += (sender, e) =>
                 {
                     // The cast assumes the switch reports a boolean, and the same value drives
                     // the summary and both sub-options so they cannot disagree.
                     notifyEnable.Summary = ((bool)e.NewValue)? Resources.GetString(Resource.String.dialog_yes) : Resources.GetString(Resource.String.dialog_no);

                     notifyLimit.Enabled = (bool)e.NewValue;
                     notifyJam.Enabled = (bool)e.NewValue;

                 };

                // Gets only a summary handler, while notifyLimit's summary is left as defined in
                // the XML.
                notifyJam.Summary = Settings.LoadValueBool("notifyJam", false) ? Resources.GetString(Resource.String.dialog_yes) : Resources.GetString(Resource.String.dialog_no);
                notifyJam.PreferenceChange += (sender, e) =>
                {
                    notifyJam.Summary = ((bool)e.NewValue) ? Resources.GetString(Resource.String.dialog_yes) : Resources.GetString(Resource.String.dialog_no);
                };

            }
            catch (Exception e)
            {
                // Any exception skips the rest of the setup after the failing step, leaving later
                // preferences without summaries or handlers.
                Crashes.TrackError(e);
            }
        }

        public override void OnResume()
        {
            base.OnResume();

            myPref = FindPreference("personalData");
            // Paired with the removal in OnPause so repeated resume cycles do not stack duplicate
            // handlers.
            myPref.PreferenceClick += MyPref_PreferenceClick;
            // Shown only when the stored EEA-or-unknown flag is true and Premium_noAds is anything
            // other than true.
            myPref.Visible = Settings.LoadValueBool("UserLocationInEeaOrUnknown", false) && Vm.Premium_noAds != true;
        }

        public override void OnPause()
        {
            myPref.PreferenceClick -= MyPref_PreferenceClick;
            base.OnPause();
        }

        private void MyPref_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            showConsentForm?.ShowConsentForm();
        }

        public override void OnAttach(Android.Content.Context context)
        {
            base.OnAttach(context);

            try
            {
                // Compares the immediate base type only, so an activity derived through another
                // class does not become the consent-form provider.
                if (context?.GetType()?.BaseType == typeof(AppCompatActivity))
                {
                    // The cast throws if the activity does not implement IShowConsentForm, and
                    // that failure is tracked below.
                    showConsentForm = (IShowConsentForm)context;
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }
    }
}
