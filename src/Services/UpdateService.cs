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
            CancellationTokenSource cancelationTokenSource = new CancellationTokenSource();
            cancelationTokenSource.CancelAfter(new TimeSpan(0, 0, 10));
            BaseItem resultItem = null;
            if (item is ItemSegment)
            {

                foreach (var item1 in (item as ItemSegment).Items)
                {
                    if ((DateTime.Now - item1.UpdateTime).TotalSeconds > 60)
                    {
                        Log.Info("TrafficAssistant", $"Update: {item1.Address.Thoroughfare}");
                        flowSegmentData result = null;
                        try
                        {
                            result = await MyTomTom.GetSegmentData(new LatLng(item1.OriginPoint.latitude, item1.OriginPoint.longitude), item1.OriginZoom, cancelationTokenSource.Token, true);
                        }
                        catch(Exception ex)
                        {
                            Crashes.TrackError(ex);
                            throw ex;
                        }
                        if (result == null)
                        {
                            item1.IsValid = false;
                            continue;
                        }
                        item1.CurrentSpeed = result.currentSpeed;
                        item1.FreeFlowSpeed = result.freeFlowSpeed;
                        item1.CurrentTravelTime = result.currentTravelTime;
                        item1.FreeFlowTravelTime = result.freeFlowTravelTime;
                        item1.AddHistoryValue();
                        item1.UpdateTime = DateTime.Now;
                        item1.IsValid = true;
                    }
                }

                resultItem = item;
            }

            if (item is ItemRoute)
            {
                cancelationTokenSource = new CancellationTokenSource();
                cancelationTokenSource.CancelAfter(new TimeSpan(0, 0, 15));
                calculateRouteResponse customRouteResponse = null;
                try
                {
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
                        customRouteResponse = await MyTomTom.GetRouteData((item as ItemRoute).RoutePoints, (item as ItemRoute).Waypoints, cancelationTokenSource.Token);
                    }
                }
                catch (TaskCanceledException ex)
                {
                    Crashes.TrackError(ex);
                    throw ex;
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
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
                        foreach (var point in leg.points)
                        {
                            (item as ItemRoute).RoutePoints.Add(new point_impl() { latitude = point.latitude, longitude = point.longitude });
                        }
                    }
                    //Save Segments (Sections) to highight traffic events and save their coordinates
                    if (customRouteResponse.route[0].sections != null)
                        foreach (var section in customRouteResponse.route[0].sections)
                        {
                            SegmentRoutingData tempSegement = new SegmentRoutingData();
                            tempSegement.CurrentSpeed = section.effectiveSpeedInKmh;
                            tempSegement.IsValid = true;
                            tempSegement.UpdateTime = DateTime.Now;
                            var tempSegementCoords = new System.Collections.Generic.List<point_impl>();
                            for (int i = section.startPointIndex; i <= section.endPointIndex; i++)
                            {
                                tempSegementCoords.Add(new point_impl() { latitude = (item as ItemRoute).RoutePoints[i].latitude, longitude = (item as ItemRoute).RoutePoints[i].longitude });
                            }
                            tempSegement.Coordinates = tempSegementCoords.ToArray();
                            tempSegement.Delay = section.delayInSeconds;
                            tempSegement.TrafficEvent = SimpleCategoryToEnum.GetEvent(section);
                            tempSegement.StartPointIndex = section.startPointIndex;
                            tempSegement.EndPointIndex = section.endPointIndex;
                            (item as ItemRoute).Items.Add(tempSegement);
                        }

                    //Guidance
                    if (customRouteResponse.route[0].guidance[0] != null)
                    {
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

            return resultItem;
        }
    }
}
