/*
 * Tests the segment map of the second item. Long-clicking a road offers to save that piece, and
 * the marker popups add the saved piece to the item or remove it. When Settings asks for it, the
 * details list opens instead of the map. Some tests edit the stored list as JSON to set up many
 * segments or a one-point segment. Prepare does this before Start, and EditSavedList does it after
 * Device.Quit.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>The segment map and the segment details list.</summary>
    public class SegmentMapTests : DeviceTest
    {
        [Fact]
        public void ASegmentIsPickedSavedAddedKeptAndRemoved()
        {
            Start();
            // Row 1 is the segment item, and the activity title becomes its name.
            Assert.Contains("activity MainActivity \"Ludwigstrasse\"", Run("row my_list 1", "screen"));
            // The long-click looks up the road near the point and offers to save it.
            string screen = Run("map longclick 48.1470 11.5797", "screen");
            Assert.Contains("subLocalityVal TextView \"Ludwigstraße\"", screen);
            Assert.Contains("popup\n  btn_MapPopup_saveSegment", screen);

            // Saving loads the piece's speed and length and draws it as a marker plus a 4-point
            // polyline from its first point to its last.
            screen = Run("tap btn_MapPopup_saveSegment", "screen");
            Assert.Contains("speedVal TextView \"42\"", screen);
            Assert.Contains("distanceVal TextView \"0.9\"", screen);
            string map = Run("map");
            Assert.Contains("marker 2: 48.15050,11.58070 [42km/h]", map);
            Assert.Contains("polyline 1: color #FFAEEA00, 4 points: 48.14470,11.57850 .. 48.15240,11.58220", map);

            // The saved piece's popup offers to add it to the item. After back, the list row shows
            // the piece's speed.
            Assert.Contains("popup\n  btn_MapPopup_addSegment", Run("map marker 2", "screen"));
            Assert.Contains("speedValue TextView \"42\"", Run("tap btn_MapPopup_addSegment", "back", "screen"));

            Restart();
            Assert.Contains("[42km/h]", Run("row my_list 1", "map"));
            // The first tap selects the saved segment, the second opens its popup.
            Assert.Contains("popup\n  btn_MapPopup_removeSegment", Run("map marker 2", "map marker 2", "screen"));
            // Removing the piece takes its speed label off the map.
            Assert.DoesNotContain("[42km/h]", Run("tap btn_MapPopup_removeSegment", "map"));
            // After the piece at marker 0 is saved, its delay is shown in seconds.
            Assert.Contains("delayValSec TextView \"12\"", Run("map marker 0", "map marker 0", "tap btn_MapPopup_saveSegment", "screen")); // not the travel time
        }

        [Fact]
        public void AFailedAddressLookupLeavesTheNewPointWithoutTheLastAddress()
        {
            Start();
            Assert.Contains("subLocalityVal TextView \"Ludwigstraße\"", Run("row my_list 1", "map longclick 48.1470 11.5797", "screen"));
            // The setting changes in the running app, so only lookups after this line fail.
            Traffic_Assistant.Settings.SaveValue("GoogleMapsHost", "http://127.0.0.1:9"); // nothing answers there
            // No subLocalityVal line may remain, so the earlier Ludwigstraße address must not
            // carry over to the new point.
            Assert.Empty(Lines(Run("map click 48.1450 11.5634", "map longclick 48.1450 11.5634", "screen"), "subLocalityVal"));
        }

        [Fact]
        public void WithTenSegmentsAndNoPremiumAddingShowsTheLimitAndAddsNothing()
        {
            Start();
            Device.Quit();
            // With the device quit, nine copies of the first stored segment are added to it,
            // making ten.
            EditSavedList(items =>
            {
                var segments = (JArray)items.Single(i => ((string)i["$type"]).Contains("ItemSegment"))["Items"]["$values"];
                for (int i = 0; i < 9; i++) segments.Add(segments[0].DeepClone());
            });
            Start();
            // Marker 20 is the piece just saved, numbered after the markers of the ten stored
            // segments.
            Run("row my_list 1", "map longclick 48.1470 11.5797", "tap btn_MapPopup_saveSegment", "map marker 20", "tap btn_MapPopup_addSegment");
            Assert.Contains("The free version watches up to 10 road segments.", Run("screen"));

            Run("button positive");
            // After the restart, marker 19 is the last marker, so nothing was added past the
            // limit.
            Restart();
            string map = Run("row my_list 1", "map");
            Assert.Contains("marker 19:", map);
            Assert.DoesNotContain("marker 20:", map);
        }

        [Fact]
        public void ASavedSegmentOfOnePointIsDrawnWithoutAnArrowAndTheMapZoomsToIt()
        {
            Prepare(items =>
            {
                // Cuts the first segment's coordinates down to a single point.
                var coordinates = (JArray)items[1]["Items"]["$values"][0]["Coordinates"]["$values"];
                while (coordinates.Count > 1) coordinates.RemoveAt(1);
            });
            Start();
            string map = Run("row my_list 1", "map");
            Assert.StartsWith("camera 48.14550,11.57950", map);
            Assert.Contains("marker 0: 48.14550,11.57950 [0km/h]", map);
            Assert.DoesNotContain("ic_navigation_black", map);
        }

        [Fact]
        public void SegmentDetailsOpenOnATapAndARowLeadsToTheMap()
        {
            Start();
            // clickEventSelector 1 makes a tap on a row open its details instead of the map.
            string screen = Run("menu menu_settings", "pref clickEventSelector 1", "back", "row my_list 1", "screen");
            Assert.Contains("recyclerView RecyclerView", screen);
            Assert.Contains("address TextView \"Ludwigstraße\"", screen);
            Assert.Contains("freeFlowSpeed TextView", screen);

            // A details row opens the map centred on that piece at zoom 14.
            Assert.StartsWith("camera 48.14800,11.58000 zoom 14.0", Run("row recyclerView 0", "map"));
        }
    }
}
