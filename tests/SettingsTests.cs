/*
 * Changes preferences through the settings screen and checks their effect on the list, their
 * validation and their persistence. Persistence is checked across a restart and in the stored
 * preferences file. The last test checks that the personal data entry shows the consent form. The
 * first test adds a second, slower piece to the segment item, so the speed shown depends on which
 * speed rule is chosen.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class SettingsTests : DeviceTest
    {
        [Fact]
        public void SettingsChangeTheListAndHoldInTheNextRun()
        {
            // Ludwigstrasse (42 km/h) gets a second piece on Leopoldstrasse (a jam, 14 km/h).
            Prepare(items =>
            {
                var pieces = (JArray)items[1]["Items"]["$values"];
                var jam = pieces[0].DeepClone();
                jam["OriginPoint"]["latitude"] = 48.1556; jam["OriginPoint"]["longitude"] = 11.584;
                pieces.Add(jam);
            });
            Start();
            // The swipe and the wait update row 1 before any setting is changed.
            Run("swipe my_list 1 left");
            Run("wait");
            Assert.Contains("speedValue TextView \"14\"", Run("screen")); // the slowest piece, the default before Settings is opened

            Run("menu menu_settings");
            // All three settings are changed before leaving, and the list is then checked for the
            // unit and speed rule.
            Run("pref unitSelector mi");
            Run("pref speedType 1");
            Run("pref clickEventSelector 1");
            string settings = Run("screen");
            Assert.Contains("unitSelector \"Units\" = mi (mi)", settings);
            Assert.Contains("speedType \"Speed of an item\" = 1 (Average of all sections)", settings);
            Assert.Contains("clickEventSelector \"Tap on an item\" = 1 (Show the details)", settings);
            Run("back");
            // The average is (42 + 14) / 2 = 28 km/h, and 28 × 0.621371 ≈ 17.4, shown as 17 mph.
            string list = Run("screen");
            Assert.Contains("speedValue TextView \"17\"", list); // average 28 km/h
            Assert.Contains("speedUnit TextView \"mph\"", list);
            Assert.Contains("distanceUnit TextView \"mi\"", list);

            // After the restart the unit is kept, and tapping row 1 opens its details list rather
            // than the map.
            Restart();
            Assert.Contains("speedUnit TextView \"mph\"", Run("screen"));
            Run("row my_list 1");
            string details = Run("screen");
            Assert.Contains("activity MainActivity \"Ludwigstrasse\"", details);
            Assert.Contains("recyclerView RecyclerView", details);
            Assert.DoesNotContain("mapView", details);
        }

        [Fact]
        public void NotificationOptionsFollowTheSwitchAndValuesAreChecked()
        {
            Start();
            Run("menu menu_settings");
            // With notifications off, the limit shows its default of 30 and is disabled, so
            // setting it changes nothing.
            Assert.Contains("notifyLimit \"Notify when the delay exceeds (percent of free travel time)\" = 30 disabled", Run("screen"));
            Assert.Equal("not changed", Run("pref notifyLimit 50"));
            // An invalid unit is rejected with a message listing the allowed values.
            Assert.StartsWith("error: unitSelector takes one of: km, mi", Run("pref unitSelector yd"));

            Run("pref notifyEnable true");
            // Once the switch is on, the same value is accepted.
            Assert.Equal("", Run("pref notifyLimit 50"));
            Restart();
            Run("menu menu_settings");
            string settings = Run("screen");
            Assert.Contains("notifyEnable \"Notifications after background checks\" = on (Yes)", settings);
            Assert.Contains("notifyLimit \"Notify when the delay exceeds (percent of free travel time)\" = 50\n", settings);
            Assert.Contains("notifyJam \"Always notify on a traffic jam\" = off (No)\n", settings);
            // The stored file must keep the limit as a JSON integer and the untouched unit as km.
            var prefs = JObject.Parse(File.ReadAllText(PreferencesFile));
            Assert.Equal(JTokenType.Integer, prefs["notifyLimit"].Type);
            Assert.Equal("km", (string)prefs["unitSelector"]);
        }

        [Fact]
        public void PersonalDataShowsTheConsentForm()
        {
            Start();
            Run("menu menu_settings");
            Assert.Contains("personalData \"Personal data\"", Run("screen"));
            // The consent form must appear both on the screen and in the intents log.
            Run("tap personalData");
            Assert.Contains("consent: consent form shown", Run("screen"));
            Assert.Contains("consent: consent form shown", Run("intents"));
        }
    }
}
