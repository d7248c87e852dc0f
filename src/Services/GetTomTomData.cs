/*
 * Fetches traffic flow and route data from the TomTom web API over HTTP, turns the XML responses
 * into model objects, and reports progress through start and finish events. GetSegmentsData
 * refreshes a list of segments by calling GetSegmentData with notifications turned off, so
 * listeners see one start and one finish for the whole batch. GetRoute sends an ordered list of
 * waypoints, and GetRouteData posts a thinned list of points as supporting points between the
 * first and last waypoint. On a non-success status, the error description is read from the XML
 * body and passed through FinishUpdateEvent, and an exception is thrown. Failures are recorded
 * with Crashes.TrackError before they are rethrown.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Net.Http;
using System.Xml.Serialization;
using System.Xml;
using System.Net;
using System.Globalization;
using System.Threading;
using System.Linq;
using System.Threading.Tasks;
using Android.Gms.Maps.Model;
using Microsoft.AppCenter.Crashes;
using Traffic_Assistant.Model;

namespace Traffic_Assistant
{
    public class GetTomTomData
    {
        /// <summary>
        /// Read from settings on every access; a missing or empty setting falls back to the public
        /// API host.
        /// </summary>
        private static string TomTomHost => string.IsNullOrEmpty(Settings.LoadValueString("TomTomHost")) ? "https://api.tomtom.com" : Settings.LoadValueString("TomTomHost");

        public event FinishUpdate FinishUpdateEvent;
        public event StartUpdate StartUpdateEvent;

        /// <summary>
        /// Every call in this class passes null for segmentData; status and message keep their OK
        /// and empty defaults unless a request got a non-success response.
        /// </summary>
        public delegate void FinishUpdate(object sender, flowSegmentData segmentData, HttpStatusCode httpStatusCode = HttpStatusCode.OK, string ErrMessage = "");
        public delegate void StartUpdate(object sender);

        public async Task GetSegmentsData(List<SegmentFlowData> segments)
        {
            // One token source serves the whole batch, with a 15-second timeout.
            CancellationTokenSource cancelationTokenSource = new CancellationTokenSource();
            TimeSpan ts = new TimeSpan(0, 0, 15);
            cancelationTokenSource.CancelAfter(ts);
            flowSegmentData result;

            StartUpdateEvent?.Invoke(this);
            try
            { 
                for (int i = 0; i <= segments.Count - 1; i++)
                {
                    // Example: a segment updated 90 seconds ago is refreshed, while one updated 30
                    // seconds ago is skipped and keeps its values and IsValid flag.
                    if ((DateTime.Now - segments[i].UpdateTime).TotalSeconds > 60) //  если давно не обновлялась
                    {
                        result = null;
                        // While the source has not yet been cancelled, CancelAfter reschedules the
                        // timer, so each request gets a fresh 15-second window.
                        cancelationTokenSource.CancelAfter(ts);
                        try
                        {
                            // Notifications are off so that per-segment start and finish events do
                            // not interleave with the batch events.
                            result = await GetSegmentData(new LatLng(segments[i].OriginPoint.latitude, segments[i].OriginPoint.longitude), segments[i].OriginZoom, cancelationTokenSource.Token, false);
                        }
                        catch (Exception ex)
                        {
                            // A failure is logged and swallowed so the loop goes on; result stays
                            // null, and the segment is marked invalid.
                            Crashes.TrackError(ex);
                        }

                        // A failed segment keeps its old UpdateTime, so it is still stale and is
                        // retried on the next call.
                        if (result == null)
                            segments[i].IsValid = false;
                        else
                        {
                            segments[i].CurrentSpeed = result.currentSpeed;
                            segments[i].FreeFlowSpeed = result.freeFlowSpeed;

                            segments[i].CurrentTravelTime = result.currentTravelTime;
                            segments[i].FreeFlowTravelTime = result.freeFlowTravelTime;
                            // Runs after the new speeds and travel times are stored.
                            segments[i].AddHistoryValue();

                            segments[i].UpdateTime = System.DateTime.Now;
                            segments[i].IsValid = true;
                            result = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            finally
            {
                // Raised with default status and empty message whatever happened to individual
                // segments.
                FinishUpdateEvent?.Invoke(this, null);
            }
        }

        public async Task<flowSegmentData> GetSegmentData(LatLng position, double zoomLevel, CancellationToken cancellationToken, bool eventsNotification = true)
        {
            if (eventsNotification)
                StartUpdateEvent?.Invoke(this);

            // Convert.ToInt16 rounds the zoom to the nearest integer, with halves going to even
            // (12.5 becomes 12, 13.5 becomes 14). Coordinates use the invariant culture so the
            // decimal separator is a dot whatever the device locale.
            string urlAdres = string.Format(TomTomHost + "/traffic/services/4/flowSegmentData/relative-delay/" + Convert.ToInt16(zoomLevel).ToString() + "/xml?key=YOUR_TOMTOM_API_KEY&unit=KMPH&point=" + position.Latitude.ToString(CultureInfo.InvariantCulture) + "," + position.Longitude.ToString(CultureInfo.InvariantCulture));
            string errMessage = string.Empty;
            HttpStatusCode httpStatusCode = HttpStatusCode.OK;
            // An absolute URL replaces the base, so the base only matters when the host setting is
            // relative.
            Uri requestUri = new Uri(new Uri("ms-appx://"), urlAdres); //Разрешает относительные URI-адреса
            using HttpClient httpClient = new HttpClient();
            HttpResponseMessage response;
            try
            {
                // If the request throws, control leaves before the second try, whose finally holds
                // the finish event, so that event is raised only once a response exists.
                response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead, cancellationToken);
                await response.Content.LoadIntoBufferAsync();
            }
            catch (TaskCanceledException ex)
            {
                Crashes.TrackError(ex);
                throw ex;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                throw e;
            }
            try
            {
                // Flow errors carry their text in the description attribute of an errorResponse
                // element.
                if (!response.IsSuccessStatusCode)
                {
                    httpStatusCode = response.StatusCode;
                    string text = await response.Content.ReadAsStringAsync();
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, the parser does not fetch external DTDs or entities named
                    // in the body.
                    doc.XmlResolver = null;
                    doc.LoadXml(text);
                    XmlNodeList nodeList = doc.GetElementsByTagName("errorResponse");
                    errMessage = nodeList[0].Attributes["description"].Value;
                    // The exception message is only the status name; the readable description
                    // reaches listeners through the finish event.
                    throw new Exception(response.StatusCode.ToString());
                }


                var serializer = new XmlSerializer(typeof(flowSegmentData));
                using (var content = await response.Content.ReadAsStreamAsync())
                {
                    return (flowSegmentData)serializer.Deserialize(content);
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                throw e;
            }
            finally
            {
                // On success, status stays OK and the message stays empty.
                response.Dispose();
                if (eventsNotification)
                    FinishUpdateEvent?.Invoke(this, null, httpStatusCode, errMessage);
            }
        }

        public async Task<calculateRouteResponse> GetRoute(ObservableCollection<Waypoint> waypoints, CancellationToken cancellationToken)
        {
            // Works on a snapshot of the collection. Without at least one start point and one
            // finish point, it returns null before any event is raised.
            List <Waypoint> _waypoints = new List<Waypoint>(waypoints);
            // начало и конец пути указаны?

            if (!_waypoints.Any(x => x.PointType == enumWaypoints.FinishPoint) || !_waypoints.Any(x => x.PointType == enumWaypoints.StartPoint))
                return null;

            // Points are joined as lat,lon pairs separated by colons in collection order, not
            // sorted by type; for example, (55.75, 37.61) then (59.93, 30.33) gives
            // "55.75,37.61:59.93,30.33".
            string pointsStr = string.Join(":", _waypoints.Select(x => x.Point.latitude.ToString(CultureInfo.InvariantCulture) + "," + x.Point.longitude.ToString(CultureInfo.InvariantCulture)));
            StartUpdateEvent?.Invoke(this);

            string urlAdres = string.Format(TomTomHost + "/routing/1/calculateRoute/" + pointsStr + "/xml?key=YOUR_TOMTOM_API_KEY&traffic=false&computeTravelTimeFor=all&sectionType=traffic&instructionsType=tagged", new object[0]);
            string errMessage = string.Empty;
            HttpStatusCode httpStatusCode = HttpStatusCode.OK;

            Uri requestUri = new Uri(new Uri("ms-appx://"), urlAdres); //Разрешает относительные URI-адреса 
            using HttpClient httpClient = new HttpClient();
            HttpResponseMessage response = null;
            try
            {
                response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead, cancellationToken);
                await response.Content.LoadIntoBufferAsync();
            }
            catch (TaskCanceledException ex)
            {
                Crashes.TrackError(ex);
                throw;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                throw;
            }
            finally
            {
                // When no response was obtained, this is the only place the finish event is
                // raised, because the later finally is never reached.
                if (response == null)
                    FinishUpdateEvent?.Invoke(this, null);
            }

            try
            {
                if (!response.IsSuccessStatusCode)
                {
                    httpStatusCode = response.StatusCode;
                    string text = await response.Content.ReadAsStringAsync();
                    // An empty body gives a message made from the status name plus the localized
                    // unknown-error string.
                    if (!string.IsNullOrEmpty(text))
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.XmlResolver = null;
                        doc.LoadXml(text);
                        // Routing errors use an error element, unlike the errorResponse element of
                        // the flow service.
                        XmlNodeList nodeList = doc.GetElementsByTagName("error");
                        errMessage = nodeList[0].Attributes["description"].Value;
                    }
                    else
                        errMessage = response.StatusCode.ToString() + " " + Android.App.Application.Context.Resources.GetString(Resource.String.Err_Unknown);
                    throw new Exception(response.StatusCode.ToString());
                }
                var serializer = new XmlSerializer(typeof(calculateRouteResponse));
                using (var content = await response.Content.ReadAsStreamAsync())
                {
                    return (calculateRouteResponse)serializer.Deserialize(content);
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                throw e;
            }
            finally
            {
                response.Dispose();
                // Raised for both success and failure once a response exists.
                FinishUpdateEvent?.Invoke(this, null, httpStatusCode, errMessage);
            }
        }

        /// <summary>
        /// Only the first and last waypoints become the route ends; points are sent as supporting
        /// points so the route follows a given path. Fewer than two waypoints return null before
        /// the start event.
        /// </summary>
        public async Task<calculateRouteResponse> GetRouteData(List<point_impl> points, ObservableCollection<Waypoint> waypoints, CancellationToken cancellationToken)
        {
            string errMessage = string.Empty;
            HttpStatusCode httpStatusCode = HttpStatusCode.OK;

            if (waypoints.Count < 2)
                return null;

            StartUpdateEvent?.Invoke(this);

            try
            {
                string wayPoints = waypoints[0].Point.latitude.ToString(CultureInfo.InvariantCulture) + "," + waypoints[0].Point.longitude.ToString(CultureInfo.InvariantCulture) + ":" +
                waypoints.Last().Point.latitude.ToString(CultureInfo.InvariantCulture) + "," + waypoints.Last().Point.longitude.ToString(CultureInfo.InvariantCulture);
                string urlAdres = string.Format(TomTomHost + "/routing/1/calculateRoute/" + wayPoints + "/xml?key=YOUR_TOMTOM_API_KEY&computeTravelTimeFor=all&sectionType=traffic&minDeviationDistance=0&minDeviationTime=0&instructionsType=tagged", new object[0]);

                using (var httpClient = new HttpClient())
                {
                    var request = new HttpRequestMessage(HttpMethod.Post, urlAdres);
                    string postData = GenerateRequestBody(points);
                    request.Content = new StringContent(postData, Encoding.UTF8, "application/xml");
                    // Posts the XML body built from the thinned points and honours the caller's
                    // cancellation token.
                    HttpResponseMessage response = await httpClient.SendAsync(request, cancellationToken);
                    string result;                    
                    if (response.IsSuccessStatusCode)
                    {
                        result = await response.Content.ReadAsStringAsync();
                        var xs = new XmlSerializer(typeof(calculateRouteResponse));
                        // Returning here still runs the finally, which raises finish with OK and
                        // an empty message.
                        return (calculateRouteResponse)xs.Deserialize(new StringReader(result));
                    }

                    httpStatusCode = response.StatusCode;
                    string text = await response.Content.ReadAsStringAsync();
                    if (!string.IsNullOrEmpty(text))
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.XmlResolver = null;
                        doc.LoadXml(text);
                        XmlNodeList nodeList = doc.GetElementsByTagName("error");
                        errMessage = nodeList[0].Attributes["description"].Value;
                    }
                    else
                        errMessage = response.StatusCode.ToString() + " " + Android.App.Application.Context.Resources.GetString(Resource.String.Err_Unknown);
                    throw new Exception(response.StatusCode.ToString());
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                throw e;
            }
            finally
            {
                // Unlike GetSegmentData, this is raised on every path after the start event,
                // including transport failures.
                FinishUpdateEvent?.Invoke(this, null, httpStatusCode, errMessage);                
            }
        }

        /// <summary>
        /// Keeps every fifth point, starting at index 0. For 12 points, indices 0, 5 and 10 are
        /// kept, giving three supporting points; the last point is included only if its index is a
        /// multiple of five. An empty list yields an empty supportingPoints element.
        /// </summary>
        private string GenerateRequestBody(List<point_impl> points)
        {
            string postData = string.Empty;
            postData = postData + "<postData>" + Environment.NewLine;

            postData = postData + "<supportingPoints>" + Environment.NewLine;
            foreach (var point in points.Where((x, i) => i % 5 == 0))
                postData = postData + "<supportingPoint latitude=\"" + point.latitude.ToString(CultureInfo.InvariantCulture) + "\" longitude=\"" + point.longitude.ToString(CultureInfo.InvariantCulture) + "\"/>" + Environment.NewLine;
            postData = postData + "</supportingPoints>" + Environment.NewLine;

            postData = postData + "</postData>";

            return postData;
        }
   }
}
