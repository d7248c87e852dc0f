/*
 * Refreshes an item with live traffic data and returns it. For segment items, each segment older
 * than 60 seconds is re-queried and gets new speeds and travel times. For route items, a new route
 * is requested, starting from the current GPS fix when StartFromGPS is set, and distance, times,
 * route points, traffic sections and guidance are rebuilt from the response. Failures are reported
 * to Crashes and rethrown, except that an InternalServerError on a stored route is retried once as
 * a plain waypoint route. Each successful refresh adds a history value and stamps the update time.
 */
using Android.App;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Microsoft.AppCenter.Crashes;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Traffic_Assistant.Model;

namespace Traffic_Assistant
{
    public class UpdateService
    {
        private GetTomTomData MyTomTom = new GetTomTomData();
        private LocationHelper MyLocationHelper = new LocationHelper();
        public async Task<BaseItem> Update(Context context, BaseItem item)
        {
            // The segment loop shares one token source. CancelAfter is called again before each
            // request, which restarts the 10 second window for each segment instead of sharing one
            // budget across the list.
            CancellationTokenSource cancelationTokenSource = new CancellationTokenSource();
            cancelationTokenSource.CancelAfter(new TimeSpan(0, 0, 10));
            BaseItem resultItem = null;
            if (item is ItemSegment)
            {

                foreach (var segment in (item as ItemSegment).Items)
                {
                    // Segments refreshed in the last 60 seconds are skipped, so calling this often
                    // does not re-query fresh data.
                    if ((DateTime.Now - segment.UpdateTime).TotalSeconds > 60)
                    {
                        Log.Info("TrafficAssistant", $"Update: {segment.Address.Thoroughfare}");
                        flowSegmentData result = null;
                        cancelationTokenSource.CancelAfter(new TimeSpan(0, 0, 10));
                        try
                        {
                            result = await MyTomTom.GetSegmentData(new LatLng(segment.OriginPoint.latitude, segment.OriginPoint.longitude), segment.OriginZoom, cancelationTokenSource.Token, true);
                        }
                        catch(Exception ex)
                        {
                            Crashes.TrackError(ex);
                            throw ex;
                        }
                        // A missing response marks the segment invalid but keeps its old values
                        // and UpdateTime, so the next call tries it again.
                        if (result == null)
                        {
                            segment.IsValid = false;
                            continue;
                        }
                        segment.CurrentSpeed = result.currentSpeed;
                        segment.FreeFlowSpeed = result.freeFlowSpeed;
                        segment.CurrentTravelTime = result.currentTravelTime;
                        segment.FreeFlowTravelTime = result.freeFlowTravelTime;
                        segment.AddHistoryValue();
                        segment.UpdateTime = DateTime.Now;
                        segment.IsValid = true;
                    }
                }

                // The segment item is returned even when some or all of its segments ended up
                // invalid.
                resultItem = item;
            }

            if (item is ItemRoute)
            {
                // Route requests get their own token source with a longer 15 second limit,
                // separate from the segment timer.
                cancelationTokenSource = new CancellationTokenSource();
                cancelationTokenSource.CancelAfter(new TimeSpan(0, 0, 15));
                calculateRouteResponse customRouteResponse = null;
                try
                {
                    // With StartFromGPS the start waypoint is first moved to the device location.
                    // A missing fix throws a plain exception, which the general handler reports
                    // and rethrows because its message is not the server-error text.
                    if ((item as ItemRoute).StartFromGPS)
                    {
                        Location location = null;

                        location = await MyLocationHelper.RequestLocation(context);
                        if (location != null)
                            (item as ItemRoute).UpdateStartPosition(location);
                        else throw new Exception();
                        customRouteResponse = await MyTomTom.GetRoute((item as ItemRoute).Waypoints, cancelationTokenSource.Token);
                    }
                    else
                    {
                        // Otherwise the stored RoutePoints are sent along with the waypoints to
                        // recompute the existing route.
                        customRouteResponse = await MyTomTom.GetRouteData((item as ItemRoute).RoutePoints, (item as ItemRoute).Waypoints, cancelationTokenSource.Token);
                    }
                }
                catch (TaskCanceledException ex)
                {
                    // Cancellation is caught before the general handler, so a timeout is reported
                    // and rethrown and never reaches the server-error retry.
                    Crashes.TrackError(ex);
                    throw ex;
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    // The retry depends on the exception message being exactly
                    // "InternalServerError". In that case a plain waypoint route is requested with
                    // the same token. If that also fails, the first exception is rethrown.
                    if (ex.Message == HttpStatusCode.InternalServerError.ToString())
                    {
                        try
                        {
                            customRouteResponse = await MyTomTom.GetRoute((item as ItemRoute).Waypoints, cancelationTokenSource.Token);
                        }
                        catch
                        {
                            throw ex;
                        }
                    }
                    else throw ex;
                }

                // Old collections are cleared only once a response exists, so a null response
                // leaves the previous route data in place.
                if (customRouteResponse != null)
                {
                    (item as ItemRoute).Distance = customRouteResponse.route[0].summary[0].lengthInMeters;
                    (item as ItemRoute).FreeTravelTime = customRouteResponse.route[0].summary[0].noTrafficTravelTimeInSeconds;
                    (item as ItemRoute).CurrentTravelTime = customRouteResponse.route[0].summary[0].liveTrafficIncidentsTravelTimeInSeconds;

                    //clear older items 
                    (item as ItemRoute).Items.Clear();
                    (item as ItemRoute).RoutePoints.Clear();
                    (item as ItemRoute).Instructions.Clear();

                    //Update Route
                    //Save Points to draw the route on the map
                    foreach (var leg in customRouteResponse.route[0].leg)
                    {
                        // Points of every leg are appended in order into one flat list. The
                        // section start and end indices below refer to this combined list.
                        foreach (var point in leg.points)
                        {
                            (item as ItemRoute).RoutePoints.Add(new point_impl() { latitude = point.latitude, longitude = point.longitude });
                        }
                    }
                    //Save Segments (Sections) to highight traffic events and save their coordinates
                    if (customRouteResponse.route[0].sections != null)
                        foreach (var section in customRouteResponse.route[0].sections)
                        {
                            // Each section becomes a segment covering RoutePoints from
                            // startPointIndex to endPointIndex inclusive; for example, indices 10
                            // to 14 copy five points.
                            SegmentRoutingData tempSegment = new SegmentRoutingData();
                            tempSegment.CurrentSpeed = section.effectiveSpeedInKmh;
                            tempSegment.IsValid = true;
                            tempSegment.UpdateTime = DateTime.Now;
                            var tempSegmentCoords = new System.Collections.Generic.List<point_impl>();
                            for (int i = section.startPointIndex; i <= section.endPointIndex; i++)
                            {
                                tempSegmentCoords.Add(new point_impl() { latitude = (item as ItemRoute).RoutePoints[i].latitude, longitude = (item as ItemRoute).RoutePoints[i].longitude });
                            }
                            tempSegment.Coordinates = tempSegmentCoords.ToArray();
                            tempSegment.Delay = section.delayInSeconds;
                            // The event type comes from the section's category through
                            // SimpleCategoryToEnum.
                            tempSegment.TrafficEvent = SimpleCategoryToEnum.GetEvent(section);
                            tempSegment.StartPointIndex = section.startPointIndex;
                            tempSegment.EndPointIndex = section.endPointIndex;
                            (item as ItemRoute).Items.Add(tempSegment);
                        }

                    //Guidance
                    if (customRouteResponse.route[0].guidance[0] != null)
                    {
                        // Instructions are appended first and FillInstructions runs only after all
                        // of them are present.
                        if (customRouteResponse.route[0].guidance[0]?.instructions != null)
                        {
                            //Update instructions
                            foreach (var instruction in customRouteResponse.route[0].guidance[0].instructions)
                            {
                                (item as ItemRoute).Instructions.Add(instruction);
                            }
                            (item as ItemRoute).FillInstructions();
                        }
                    }

                    (item as ItemRoute).AddHistoryValue();
                    (item as ItemRoute).UpdateTime = DateTime.Now;
                    resultItem = item;
                }
            }

            // Null when the item is neither an ItemSegment nor an ItemRoute, or when a route
            // request returned no response.
            return resultItem;
        }
    }
}
