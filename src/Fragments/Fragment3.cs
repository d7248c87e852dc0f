/*
 * Settings screen built from the pref_general XML. It sets the action bar title, then gives each
 * preference a summary showing its stored value and keeps that summary current through
 * PreferenceChange handlers. List preferences store an index as a string, and that index picks the
 * summary text from a string-array resource. The notification switch also enables or disables the
 * two dependent notification preferences. An exception during setup is reported to App Center
 * Crashes, and the remaining steps are skipped.
 */
using System;
using Android.OS;
using Traffic_Assistant.ViewModel;
using AndroidX.Preference;

namespace Traffic_Assistant.Fragments
{
    public class Fragment3 : PreferenceFragmentCompat
    {
        public MainViewModel Vm => App.Locator.Main;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
        public override void OnCreatePreferences(Bundle savedInstanceState, string s)
        {
            HasOptionsMenu = true;
            AddPreferencesFromResource(Resource.Xml.pref_general);
            try
            {
                ((AndroidX.AppCompat.App.AppCompatActivity)this.Activity).SupportActionBar.Title = Resources.GetString(Resource.String.Preferences_page_title);

                Preference prefUnit = this.FindPreference("unitSelector");
                // The unit list shows its stored string directly, unlike the lists below, which
                // turn an index into text.
                prefUnit.Summary = Settings.LoadValueString("unitSelector");
                prefUnit.PreferenceChange += (sender, e) =>
                {
                    prefUnit.Summary = e.NewValue.ToString();
                };

                Preference prefEventClick = this.FindPreference("clickEventSelector");
                // A missing or empty stored value falls back to index 0. For example, a stored "2"
                // gives Convert.ToInt16("2") = 2 and the third entry of settings_click_event.
                prefEventClick.Summary = Resources.GetStringArray(Resource.Array.settings_click_event)[Convert.ToInt16(string.IsNullOrEmpty(Settings.LoadValueString("clickEventSelector")) ? "0"  : Settings.LoadValueString("clickEventSelector"))];
                prefEventClick.PreferenceChange += (sender, e) =>
                {
                    // The handler reads the incoming value because the change event runs before
                    // the new value is saved.
                    prefEventClick.Summary = Resources.GetStringArray(Resource.Array.settings_click_event)[Convert.ToInt16(e.NewValue.ToString())];
                };

                Preference prefSpeed = this.FindPreference("speedType");
                // Uses the same index-to-text lookup, against settings_speed.
                prefSpeed.Summary = Resources.GetStringArray(Resource.Array.settings_speed)[Convert.ToInt16(string.IsNullOrEmpty(Settings.LoadValueString("speedType")) ? "0" : Settings.LoadValueString("speedType"))];
                prefSpeed.PreferenceChange += (sender, e) =>
                {
                    prefSpeed.Summary = Resources.GetStringArray(Resource.Array.settings_speed)[Convert.ToInt16(e.NewValue.ToString())];
                };

                Preference prefTime = this.FindPreference("timeType");
                // Uses the same index-to-text lookup, against settings_time.
                prefTime.Summary = Resources.GetStringArray(Resource.Array.settings_time)[Convert.ToInt16(string.IsNullOrEmpty(Settings.LoadValueString("timeType")) ? "0" : Settings.LoadValueString("timeType"))];
                prefTime.PreferenceChange += (sender, e) =>
                {
                    prefTime.Summary = Resources.GetStringArray(Resource.Array.settings_time)[Convert.ToInt16(e.NewValue.ToString())];
                };

                Preference notifyLimit = this.FindPreference("notifyLimit");
                Preference notifyJam = this.FindPreference("notifyJam");

                Preference notifyEnable = this.FindPreference("notifyEnable");
                notifyEnable.Summary = Settings.LoadValueBool("notifyEnable") ? Resources.GetString(Resource.String.enabled) : Resources.GetString(Resource.String.disabled);
                // While notifications are off, both sub-options are greyed out, starting from the
                // saved state.
                notifyLimit.Enabled = Settings.LoadValueBool("notifyEnable");
                notifyJam.Enabled = Settings.LoadValueBool("notifyEnable");

                notifyEnable.PreferenceChange += (sender, e) =>
                {
                    // Switch preferences deliver a boxed bool, which is why the value is cast.
                    notifyEnable.Summary = (bool) e.NewValue ? Resources.GetString(Resource.String.enabled) : Resources.GetString(Resource.String.disabled);
                    notifyLimit.Enabled = (bool)e.NewValue;
                    notifyJam.Enabled = (bool)e.NewValue;
                };

                notifyJam.Summary = Settings.LoadValueBool("notifyJam") ? Resources.GetString(Resource.String.enabled) : Resources.GetString(Resource.String.disabled);
                notifyJam.PreferenceChange += (sender, e) =>
                {
                    notifyJam.Summary = (bool)e.NewValue ? Resources.GetString(Resource.String.enabled) : Resources.GetString(Resource.String.disabled);
                };
            }
            catch (Exception ex)
            {
                // Because the error is only logged, a failing step leaves every later preference
                // without its summary or handler.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }         
        }

        public static Fragment3 NewInstance()
        {
            // Creates the fragment with an empty Arguments bundle.
            return new Fragment3 { Arguments = new Bundle() };
        }
    }
}
