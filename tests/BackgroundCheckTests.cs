using System;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>The periodic check updates the items due now and notifies by the settings.</summary>
    public class BackgroundCheckTests : DeviceTest
    {
        /// <summary>Sets the timed update of a row to the time and weekday of `at` in its dialog.</summary>
        private void Timed(int row, DateTime at)
        {
            Run($"tap autoUpdateDesc#{row}");
            Run($"set min_retime_value {at:HH:mm}");
            // The weekday button id is the day's first two letters in lower case, so Wednesday
            // gives we_button.
            Run($"set {at.DayOfWeek.ToString().Substring(0, 2).ToLowerInvariant()}_button true");
            Run("button positive");
        }

        private void NotifySettings(int limit, bool jam)
        {
            Run("menu menu_settings");
            Run("pref notifyEnable true");
            Run($"pref notifyLimit {limit}");
            Run($"pref notifyJam {(jam ? "true" : "false")}");
            Run("back");
        }

        /// <summary>Row 0 and row 1 of the list after a new start.</summary>
        private string[] RowsAfterRestart()
        {
            Restart();
            // Index 0 holds the dump up to row 1's marker and index 1 holds everything after it.
            return Run("screen").Split("row 1");
        }

        [Fact]
        public void WorkUpdatesTheItemDueTodaySavesItAndNotifiesItsJamWithAWazeAction()
        {
            Start();
            Timed(0, DateTime.Now);
            // Row 1 is timed for tomorrow, so it is not due and gets neither a notification nor an
            // update time.
            Timed(1, DateTime.Now.AddDays(1));
            NotifySettings(90, true);
            Run("back"); // leaving the app saves its list

            Assert.Equal("PeriodicGetTrafficWorker: Success", Run("work"));
            string notifications = Run("notifications");
            Assert.Contains("id 0 [Traffic alerts] \"Home to Work: Traffic jam\" \"Traffic delay ", notifications);
            Assert.Contains("Leopoldstraße", notifications);
            Assert.Contains("actions: waze -> Intent { act=android.intent.action.VIEW dat=https://waze.com/ul?ll=", notifications);
            Assert.DoesNotContain("id 1", notifications);

            var rows = RowsAfterRestart();
            Assert.DoesNotContain("updateTime TextView \"N/A\"", rows[0]);
            Assert.Contains("updateTime TextView \"N/A\"", rows[1]);
        }

        [Fact]
        public void ARouteFromTheDevicesPositionWithAStopIsCheckedOverAllItsLegs()
        {
            // Before the first launch, item 0 is set to start from the device's position. It also
            // gets a stop inserted after its first waypoint, cloned from that waypoint with
            // PointType 1 and new coordinates.
            Prepare(items =>
            {
                items[0]["StartFromGPS"] = true;
                var waypoints = (JArray)items[0]["Waypoints"]["$values"];
                var stop = waypoints[0].DeepClone();
                stop["PointType"] = 1;
                stop["Point"]["latitude"] = 48.1430;
                stop["Point"]["longitude"] = 11.5748;
                waypoints.Insert(1, stop);
            });
            Start();
            Run("gps");
            Timed(0, DateTime.Now);
            Run("back");
            Assert.Equal("PeriodicGetTrafficWorker: Success", Run("work"));

            string checkedRow = RowsAfterRestart()[0];
            string updatedRow = Run("gps", "swipe my_list 0 left", "wait", "screen").Split("row 1")[0];
            // The minutes and seconds saved by the background check must equal those shown after
            // row 0 is swiped left to update it again.
            Assert.Equal(Lines(updatedRow, "timeValMin"), Lines(checkedRow, "timeValMin"));
            Assert.Equal(Lines(updatedRow, "timeValSec"), Lines(checkedRow, "timeValSec"));
        }

        [Fact]
        public void OnlyItemsWithinAnHourOfTheirTimeAreDueAndNothingIsPostedWithNotificationsOff()
        {
            Start();
            // Before noon both times fall later today, at most 13:09; after noon they fall earlier
            // today, no earlier than 10:50.
            int sign = DateTime.Now.Hour < 12 ? 1 : -1; // stays on today
            Timed(0, DateTime.Now.AddMinutes(sign * 70));
            Timed(1, DateTime.Now.AddMinutes(sign * 50));
            Run("back");

            Assert.Equal("PeriodicGetTrafficWorker: Success", Run("work"));
            // Notifications were never enabled in this test, so the due row is updated without
            // anything being posted.
            Assert.Equal("no notifications", Run("notifications"));

            var rows = RowsAfterRestart();
            Assert.Contains("updateTime TextView \"N/A\"", rows[0]);
            Assert.DoesNotContain("updateTime TextView \"N/A\"", rows[1]);
        }

        [Fact]
        public void AnUpdatedItemIsNotifiedWhenItsDelayShareReachesTheLimitOrItHasAJamWhileJamsNotify()
        {
            Start();
            Timed(0, DateTime.Now);
            Timed(1, DateTime.Now);
            // A limit of 0 is reached by any delay share, so both due rows are notified even with
            // jam notices off.
            NotifySettings(0, false);
            Run("back");
            Run("work");
            string notifications = Run("notifications");
            Assert.Contains("id 0 [Traffic alerts] \"Home to Work: Traffic jam\"", notifications);
            Assert.Contains("id 1 [Traffic alerts] \"Ludwigstrasse: Delay\"", notifications);

            Restart();
            // With the limit at 90 and jam notices off, neither row is notified.
            NotifySettings(90, false);
            Run("back");
            Assert.Equal("PeriodicGetTrafficWorker: Success", Run("work"));
            Assert.Equal("no notifications", Run("notifications"));
        }
    }
}
