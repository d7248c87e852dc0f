/*
 * Calls the app's traffic-flow, routing and reverse-geocoding requests directly and checks the
 * parsed answers. The cases are a point near a road, a route through a jam, a route whose start
 * cannot be matched, and a road with its number. Every test waits through Await, which keeps the
 * UI loop running so the requests' continuations can complete.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Gms.Maps.Model;
using Traffic_Assistant;
using Traffic_Assistant.Model;
using Xunit;

namespace Tests
{
    /// <summary>The traffic servers' answers as the app's own requests and parsing read them.</summary>
    public class ServerTests : DeviceTest
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the app is started before every one.
        /// </summary>
        public ServerTests() => Start();

        /// <summary>Waits for the app's request, running its continuations on the UI thread.</summary>
        private static T Await<T>(Task<T> task)
        {
            while (!task.IsCompleted) Android.Host.Phone.Pump(0.1);
            // GetResult rethrows a failed request's own exception rather than wrapping it, so the
            // tests can read its message.
            return task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// The coordinates are narrowed to float because the point type stores them that way.
        /// </summary>
        private static Waypoint Point(double lat, double lon) => new Waypoint { Point = new point_impl { latitude = (float)lat, longitude = (float)lon } };

        [Fact]
        public void TrafficFlowGivesTheNearestRoadPieceOrAnErrorFarFromRoads()
        {
            // A jam on the nearest piece makes the current travel time exceed the free-flow travel
            // time.
            var flow = Await(new GetTomTomData().GetSegmentData(new LatLng(48.1455, 11.5789), 15, CancellationToken.None));
            Assert.Equal(42, flow.currentSpeed);
            Assert.Equal(50, flow.freeFlowSpeed);
            Assert.True(flow.coordinates.Length > 1);
            Assert.True(flow.currentTravelTime > flow.freeFlowTravelTime);

            // A point away from roads fails with the message BadRequest.
            var error = Assert.ThrowsAny<Exception>(() => Await(new GetTomTomData().GetSegmentData(new LatLng(48.2, 11.5), 15, CancellationToken.None)));
            Assert.Equal("BadRequest", error.Message);
        }

        [Fact]
        public void ARouteThroughAJamHasItsTrafficSectionAndGuidance()
        {
            var waypoints = new ObservableCollection<Waypoint> { Point(48.1394, 11.5655), Point(48.1585, 11.5846) };
            // The start and finish roles are set because a route needs both.
            waypoints[0].PointType = enumWaypoints.StartPoint;
            waypoints[1].PointType = enumWaypoints.FinishPoint;
            var route = Await(new GetTomTomData().GetRoute(waypoints, CancellationToken.None)).route[0];

            Assert.True(route.summary[0].liveTrafficIncidentsTravelTimeInSeconds > route.summary[0].noTrafficTravelTimeInSeconds);
            var jam = Assert.Single(route.sections);
            Assert.Equal(enumTrafficEvents.TrafficJam, SimpleCategoryToEnum.GetEvent(jam));
            // The jam section must cover at least one step and end within the points of all legs
            // taken together.
            Assert.InRange(jam.endPointIndex, jam.startPointIndex + 1, route.leg.Sum(l => l.points.Length) - 1);
            Assert.Contains(route.guidance[0].instructions, i => i.street == "Leopoldstraße");
        }

        [Fact]
        public void ARouteNeedsAStartAndAFinishAndTheServerSaysWhatItCannotRoute()
        {
            var finish = Point(48.1585, 11.5846);
            finish.PointType = enumWaypoints.FinishPoint;
            var tomTom = new GetTomTomData();
            string message = null;
            tomTom.FinishUpdateEvent += (sender, data, status, error) => message = error;
            // A finish on its own gives null rather than throwing.
            Assert.Null(Await(tomTom.GetRoute(new ObservableCollection<Waypoint> { finish }, CancellationToken.None)));
            // An unroutable start throws, and the handler receives the server's error text.
            Assert.ThrowsAny<Exception>(() => Await(tomTom.GetRoute(new ObservableCollection<Waypoint> { Point(48.2, 11.5), finish }, CancellationToken.None)));
            Assert.Contains("MAP_MATCHING_FAILURE", message);
        }

        [Fact]
        public void GeocodingGivesTheNearestPlacesRoadWithItsNumber()
        {
            var answer = Await(Geocoding.GeocodingLatLng(new LatLng(48.158, 11.585), CancellationToken.None));
            // The first address component holds the road's long name and its short road number.
            Assert.Equal("Leopoldstraße", answer.result[0].address_component[0].long_name.Value);
            Assert.Equal("B13", answer.result[0].address_component[0].short_name.Value);
        }
    }
}
