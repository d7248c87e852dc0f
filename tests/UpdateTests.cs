/*
 * Updates items from the traffic servers through a row's menu and checks speeds, events, the route
 * progress bar, invalid items and the history charts. Expected speeds are read from roads.json
 * next to the test binaries, so they follow that table rather than fixed numbers. Update routes
 * row 0 with a left swipe first, then updates row 1 from its menu.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Traffic_Assistant.Model;
using Xunit;

namespace Tests
{
    /// <summary>Updating items from the traffic servers, and their history charts.</summary>
    public class UpdateTests : DeviceTest
    {
        /// <summary>
        /// Looks up a road's currentKmh by name. First throws if the table does not contain the
        /// road.
        /// </summary>
        private static int TableSpeed(string road) =>
            (int)JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "roads.json")))["roads"].First(r => (string)r["name"] == road)["currentKmh"];

        private void Update() => Run("swipe my_list 0 left", "longrow my_list 1", "menu update");

        [Fact]
        public void UpdatesARouteAndASegmentWithTheServersTraffic()
        {
            Start();
            Update();
            string screen = Run("screen");
            // Index 1 is the segment row, whose speed must match the table.
            Assert.Equal($"speedValue TextView \"{TableSpeed("Ludwigstraße")}\"", Lines(screen, "speedValue")[1]);
            Assert.Equal("eventIcon ImageView ic_trafic_jam", Lines(screen, "eventIcon")[0]);
            // The route row's progress bar must draw a rectangle in the #FFFF4444 colour for its
            // jam section.
            Assert.Matches("routeProgressBar RouteProgressBar drawn \\[rect .*#FFFF4444\\]", Lines(screen, "routeProgressBar")[0]);
            Assert.NotEqual("delayValMin TextView \"0\"", Lines(screen, "delayValMin")[0]);
            Assert.DoesNotContain("updateTime TextView \"N/A\"", screen);
        }

        [Fact]
        public void ShowsSpeedsAndDistancesInMilesWithTheMileUnit()
        {
            Start();
            Run("menu menu_settings", "pref unitSelector mi", "back");
            Update();
            string screen = Run("screen");
            // The table's km/h value is multiplied by 0.621371 and rounded. For example, 42 gives
            // 26.1, shown as 26.
            Assert.Equal($"speedValue TextView \"{Math.Round(TableSpeed("Ludwigstraße") * 0.621371)}\"", Lines(screen, "speedValue")[1]);
            Assert.Equal("speedUnit TextView \"mph\"", Lines(screen, "speedUnit")[1]);
        }

        [Fact]
        public void ARouteWithoutFinishIsLeftAndASegmentFarFromRoadsBecomesInvalid()
        {
            Start();
            Device.Quit();
            // Removes the route's second waypoint, leaving it without a finish, and moves the
            // segment's origin to a point far from roads.
            EditSavedList(items =>
            {
                ((JArray)items[0]["Waypoints"]["$values"]).RemoveAt(1);
                items[1]["Items"]["$values"][0]["OriginPoint"]["latitude"] = 48.2;
            });
            Start();
            Update();
            // Both rows keep N/A as their update time.
            Assert.Equal(2, Lines(Run("screen"), "updateTime").Count(l => l.EndsWith("\"N/A\"")));
            // The model marks the segment's piece as invalid.
            Assert.False(((ItemSegment)Traffic_Assistant.App.Locator.Main.Items[1]).Items[0].IsValid);
        }

        [Fact]
        public void ASpeedHistoryWithoutDelaysShowsItsChart()
        {
            // Two history points, taken three and one minute ago, both at 30 km/h and with no
            // delay entries.
            Prepare(items => items[1]["Items"]["$values"][0]["HistorySpeed"]["$values"] = new JArray(
                new JObject { ["Timestamp"] = DateTime.Now.AddMinutes(-3), ["Value"] = 30 }, new JObject { ["Timestamp"] = DateTime.Now.AddMinutes(-1), ["Value"] = 30 }));
            Start();
            // The chart line must list both values and end after them.
            Assert.Matches("chartViewSpeed ChartView LineChart: \\S+=30, \\S+=30$", Lines(Run("screen"), "chartViewSpeed")[0]);
        }

        [Fact]
        public void ChartsFollowUpdatesFromTwoMinutesAndOpenAsHistoryScreens()
        {
            Start();
            Run("drag my_list 0 1"); // the segment first: after its delete, its row shows the route
            Update();
            // Right after the first update, no chart is drawn.
            Assert.DoesNotContain("chartView", Run("screen"));
            Device.Quit();
            EditSavedList(items =>
            {
                // Every stored timestamp and update time is moved two minutes back, so the next
                // update falls two minutes after the first.
                foreach (var time in items.SelectTokens("$..['Timestamp','UpdateTime']").OfType<JValue>().Where(v => v.Value is DateTime))
                    time.Value = ((DateTime)time.Value).AddMinutes(-2);
            });
            Start();
            Update();
            string screen = Run("screen");
            // Both rows now show a delay chart, and the second row's speed chart has two points.
            Assert.Equal(2, Lines(screen, "chartViewDelay").Length);
            Assert.Matches("chartViewSpeed ChartView LineChart: \\S+=\\d+, \\S+=\\d+$", Lines(screen, "chartViewSpeed")[1]);

            // The route's delay menu opens a history screen listing its values.
            Assert.Matches("activity ChartDialogActivity \"Delay history\"\\n  - ChartView LineChart: \\S+=\\d+ .*, \\S+=\\d+ ", Run("longrow my_list 0", "menu delay", "screen"));
            Assert.StartsWith("activity MainActivity", Run("back", "screen"));
            Assert.StartsWith("activity ChartDialogActivity \"Speed history\"", Run("tap chartViewSpeed#1", "screen"));

            // Deleting row 0 moves the route into that row, and its jam icon and progress bar must
            // stay the same.
            screen = Run("back", "swipe my_list 0 right", "button positive", "screen");
            Assert.Equal("eventIcon ImageView ic_trafic_jam", Lines(screen, "eventIcon")[0]);
            Assert.Matches("routeProgressBar RouteProgressBar drawn \\[rect .*#FFFF4444\\]", Lines(screen, "routeProgressBar")[0]);
            // Takes the first delay point's label from the row's chart, which must reappear in the
            // history screen opened from it.
            string firstDelay = Lines(screen, "chartViewDelay")[0].Split(": ")[1].Split(", ")[0];
            Assert.Contains("LineChart: " + firstDelay + " (", Run("tap chartViewDelay#0", "screen"));
        }
    }
}
