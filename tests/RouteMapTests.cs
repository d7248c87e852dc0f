/*
 * Tests the route map and the route details list. Long-clicks open a popup for adding a point,
 * marker popups move or remove points, and calculation adds the route's events and line. The
 * screen, map and toast text is checked at each step. AddPoint combines the long-click, the add
 * button and the menu choice that sets the point's role. Most tests restart the app at the end to
 * check that waypoints and the calculated route were kept.
 */
using Xunit;

namespace Tests
{
    /// <summary>The route map and the route details list.</summary>
    public class RouteMapTests : DeviceTest
    {
        /// <summary>
        /// Returns the screen after the point is placed, so callers can check the address fields
        /// straight away.
        /// </summary>
        private string AddPoint(string lat, string lon, string menu) => Run("map longclick " + lat + " " + lon, "tap button_add_start", "menu " + menu, "screen");

        [Fact]
        public void ARouteIsPlannedCalculatedShownWithItsEventsEditedAndKept()
        {
            Start();
            // Long-clicking on the first row's map fills the popup with the address looked up for
            // that point.
            string screen = Run("row my_list 0", "map longclick 48.1476 11.5799", "screen");
            Assert.Contains("subLocalityVal TextView \"Maxvorstadt,München,Ludwigstraße,80539\"", screen);
            Assert.Contains("popup\n  button_add_start", screen);
            // The popup is already open from the long-click above, so this stop is added without
            // AddPoint.
            Run("tap button_add_start", "menu menu_set_waypoint");
            screen = AddPoint("48.1430", "11.5748", "menu_set_waypoint");
            Assert.Contains("hint \"Stop\"\n            address AutoCompleteTextView \"Maxvorstadt,München,Ludwigstraße,80539\"", screen);
            Assert.Contains("hint \"Stop\"\n            address AutoCompleteTextView \"Maxvorstadt,München,Brienner Straße,80333\"", screen);

            // Marker 1 is the first stop added. Moving it down puts it at marker 2, as the toast
            // and the next check show.
            Assert.Contains("popup\n  button_down", Run("map marker 1", "screen"));
            Assert.Contains("toast: Stop moved to position 2.", Run("tap button_down"));
            Assert.Contains("marker 2: 48.14760,11.57990", Run("map"));
            // The menu button of marker 2 removes that stop, so its coordinates leave the map.
            Assert.DoesNotContain("48.14760,11.57990", Run("map marker 2", "tap button_menu", "map"));

            // After calculation, marker 0 is an event labelled with its speed, the remaining stop
            // has an empty label, and the route is drawn as a 13-point polyline.
            string map = Run("tap calculate_route", "map");
            Assert.Contains("marker 0: 48.15560,11.58400 \"14km/h\" [14km/h]", map);
            Assert.Contains("48.14300,11.57480 \"\"", map);
            Assert.Contains("\"Finish\"", map);
            Assert.Contains("polyline 1: color #FFFF9800, 13 points", map);

            // Tapping the event marker shows its speed, its delay in minutes and the event's text.
            screen = Run("map marker 0", "screen");
            Assert.Contains("speedVal TextView \"14\"", screen);
            Assert.Contains("delayValMin TextView \"2\"", screen);
            Assert.Contains("txtTaskUserCommented TextView \"Stationary traffic\"", screen);

            // Back returns to the list, where the route row now shows its travel time in minutes.
            Assert.Contains("timeValMin TextView \"6\"", Run("back", "screen"));
            // After the restart, the event speed and the kept stop must still be on the map
            // without recalculating.
            Restart();
            map = Run("row my_list 0", "map");
            Assert.Contains("[14km/h]", map);
            Assert.Contains("48.14300,11.57480", map);
        }

        [Fact]
        public void OnlyAStartKeepsCalculateHiddenAndTheStartCanBeTheDevicesPositionKeptUntilAFix()
        {
            Start();
            Run("gps 48.1400 11.5665");
            // Once a device fix is given with gps, the new route Trip at row 2 opens centred on
            // that fix at zoom 16.
            Assert.StartsWith("camera 48.14000,11.56650 zoom 16.0", Run("tap fab", "set editText Trip", "button positive", "row my_list 2", "map"));
            // menu_set_gps makes the start the device's position, not the long-clicked point.
            string screen = AddPoint("48.1476", "11.5799", "menu_set_gps");
            Assert.Contains("hint \"Start address\"\n            address AutoCompleteTextView \"My position\"", screen);
            // A start on its own must not show the calculate button.
            Assert.DoesNotContain("calculate_route", screen);
            // The Start marker sits at the gps fix, not at the point that was long-clicked.
            Assert.Contains("48.14000,11.56650 \"Start\"", Run("map"));

            // Adding a finish makes the calculate button appear.
            Assert.Contains("calculate_route", AddPoint("48.1585", "11.5846", "menu_set_finish"));
            Assert.Contains("[14km/h]", Run("tap calculate_route", "map"));
            // The Start marker must still use the fix stored before the restart.
            Restart(); // no position yet
            Assert.Contains("48.14000,11.56650 \"Start\"", Run("row my_list 2", "tap calculate_route", "map"));
        }

        [Fact]
        public void ALongPressOnAZoomedOutMapOffersThePointAndAStopAfterALoneStartFollowsItAndRemovingBothHidesTheList()
        {
            Start();
            // With no gps fix, a new route's map opens at 0,0 with zoom 2, the zoomed-out case.
            Assert.StartsWith("camera 0.00000,0.00000 zoom 2.0", Run("tap fab", "set editText Trip", "button positive", "row my_list 2", "map"));
            Assert.Contains("popup\n  button_add_start", Run("map longclick 48.1476 11.5799", "screen"));
            // menu_set_start uses the long-clicked point itself, so its address appears under the
            // Start address hint.
            Run("tap button_add_start", "menu menu_set_start");
            string screen = AddPoint("48.1430", "11.5748", "menu_set_waypoint");
            Assert.Contains("hint \"Start address\"\n            address AutoCompleteTextView \"Maxvorstadt,München,Ludwigstraße,80539\"", screen);
            Assert.Contains("address AutoCompleteTextView \"Maxvorstadt,München,Brienner Straße,80333\"", screen);

            // The geocoder is made to throw, so the finish added next must get an empty address
            // field rather than the previous address.
            Android.Locations.Geocoder.Lookup = (lat, lon) => throw new System.IO.IOException("Service not available");
            Assert.Contains("hint \"Destination address\"\n            address AutoCompleteTextView\n", AddPoint("48.1585", "11.5846", "menu_set_finish"));
            // Removing marker 0 twice must leave no menu_route on the screen.
            Assert.DoesNotContain("menu_route", Run("map marker 0", "tap button_menu", "map marker 0", "tap button_menu", "screen"));
        }

        [Fact]
        public void RouteDetailsListRoadsSegmentsAndEventsAndLeadToTheMap()
        {
            Start();
            // The left swipe and the wait route row 0 first, then its menu opens the route
            // details.
            string screen = Run("swipe my_list 0 left", "wait", "longrow my_list 0", "menu details", "screen");
            Assert.Contains("roadName TextView \"Altstadtring\"", screen);
            Assert.Contains("roadName TextView \"Leopoldstraße (B13)\"", screen);
            // Distances from the start are shown in km with one decimal.
            Assert.Contains("distanceFromStart TextView \"2.1km\"", screen);
            Assert.Contains("txtTaskUserCommented TextView \"Stationary traffic\"", screen);

            // An event row centres the map on that event at zoom 14. Back followed by a road row
            // centres it on that road's point.
            Assert.StartsWith("camera 48.15560,11.58400 zoom 14.0", Run("row listViewEvents#0 0", "map"));
            Assert.StartsWith("camera 48.14470,11.57850 zoom 14.0", Run("back", "row recyclerView 1", "map"));
        }
    }
}
