/*
 * Runs as a scheduled Android job that refreshes the user's saved traffic items and raises alerts
 * for them. OnStartJob loads the items from settings into myCollection. A worker task then
 * refreshes each item whose recurrence includes today and whose check time is within an hour of
 * now: segments fetch flow data per stored segment, and routes are recalculated, with every
 * request bounded by a 15-second timeout linked to the job's stop token. After each refreshed item
 * it posts or cancels a notification keyed by the item's position in the collection. It then saves
 * the collection, broadcasts a widget update and finishes the job; OnStopJob cancels the shared
 * stop token so the worker returns without saving.
 */
using System;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using Android.App;
using Android.Util;
using Android.Net;
using Android.OS;
using Android.Content;
using Android.App.Job;
using AndroidX.Core.App;
using Microsoft.AppCenter.Crashes;
using Traffic_Assistant.Model;
using Android.Content.PM;
using Android.Gms.Maps.Model;
using Android.Locations;

namespace Traffic_Assistant
{
    /// <summary>
    /// Requires the BIND_JOB_SERVICE permission that JobScheduler binds with; the Name fixes the
    /// Java class name that scheduling code has to reference.
    /// </summary>
    [Service(Name = "com.company.Traffic_Assistant.UpdateJob", Exported = true, Permission = "android.permission.BIND_JOB_SERVICE")]
    public class BackgroundRefreshJob : JobService
    {
        /// <summary>
        /// Log tag shared by the lifecycle log lines below.
        /// </summary>
        private static string Tag = "SyncService";
        /// <summary>
        /// Channel id registered on Android 8 and later and attached to every notification this job
        /// posts.
        /// </summary>
        private string NORMAL_CHANNEL = "TrafficHigh_Channel";
        private string URGENT_CHANNEL = "TrafficSerious_Channel";

        /// <summary>
        /// Holds the source for the current request; each request creates a new one linked to
        /// stopTokenSource, so either the 15-second timeout or a job stop cancels the call.
        /// </summary>
        private CancellationTokenSource cancelationTokenSource;
        /// <summary>
        /// Recreated on every OnStartJob; cancelling it ends the item loop, aborts in-flight
        /// requests through the linked tokens and makes the worker skip saving.
        /// </summary>
        private CancellationTokenSource stopTokenSource;
        private NotificationManager notificationManager;

        GetTomTomData MyTomTom = new GetTomTomData();
        LocationHelper MyLocationHelper = new LocationHelper();


        /// <summary>
        /// Kept across runs but cleared and refilled at the start of each run, so the stored order
        /// decides each item's notification id through IndexOf.
        /// </summary>
        ObservableCollectionEx<BaseItem> myCollection = new ObservableCollectionEx<BaseItem>();

        public override void OnCreate()
        {
            base.OnCreate();
            Log.Info(Tag, "Service created");
        }

        public override void OnDestroy()
        {
            Log.Info(Tag, "Service destroyed");
            base.OnDestroy();
        }

        /// <summary>
        /// The work runs on a thread-pool task, so this returns true to tell the scheduler the job
        /// is still running; every exit of the task calls JobFinished except the stop-requested
        /// ones, where OnStopJob has already called it.
        /// </summary>
        public override bool OnStartJob(JobParameters jobParams)
        {
            stopTokenSource = new CancellationTokenSource();
            CancellationToken stopToken = stopTokenSource.Token;
            Task.Run(async () =>
            {
                try
                {
                    // A null result leaves the collection empty, so the loop does nothing and the
                    // save step below is skipped.
                    ObservableCollectionEx<BaseItem> loadedItems = await Settings.LoadObject<ObservableCollectionEx<BaseItem>>("UserData");
                    myCollection.Clear();
                    if (loadedItems != null)
                    {
                        // Items are copied into the existing collection instead of replacing the
                        // reference.
                        loadedItems.ToList().ForEach(x => myCollection.Add(x));
                    }

                    // Fetched before the loop because the day checks below cancel notifications
                    // even for items that are not refreshed.
                    notificationManager = (NotificationManager)GetSystemService(NotificationService);
                    if (myCollection == null)
                    {
                        myCollection = new ObservableCollectionEx<BaseItem>();
                    }
                    // TakeWhile checks the stop token before each item, so a stop ends iteration
                    // between items; an item already in progress is cut short only through the
                    // linked request tokens.
                    foreach (var baseItem in myCollection.TakeWhile(x => !stopToken.IsCancellationRequested))
                    {
                        //Day and time
                        for (int i = 0; i < 7; i++)
                        {
                            // Enabled days are walked in order; any enabled day that is not today
                            // cancels this item's notification, and a match on today ends the day
                            // loop through the break further down.
                            if (baseItem.RecurancyDay[i])
                            {
                                // The index follows DayOfWeek, where Sunday is 0 and Saturday is
                                // 6, so RecurancyDay[0] stands for Sunday.
                                if (i == (int)DateTime.Now.DayOfWeek)
                                {
                                    // The window reaches 60 minutes either side and does not wrap
                                    // midnight: CheckTime 08:00 with now 07:30 gives +30 minutes
                                    // and is refreshed, 09:10 gives -70 and is not, and CheckTime
                                    // 23:50 with now 00:10 gives 23h40 and is skipped.
                                    TimeSpan difference = baseItem.CheckTime.Subtract(DateTime.Now.TimeOfDay);
                                    if (Math.Abs(difference.TotalMinutes) < 60)
                                    {
                                        if (baseItem is ItemSegment)
                                        {
                                            foreach (SegmentFlowData segment in ((baseItem as ItemSegment).Items))
                                            {
                                                // Segments updated within the last 60 seconds are
                                                // skipped, so runs started close together do not
                                                // fetch them again.
                                                var deltaSec = DateTime.Now - segment.UpdateTime;
                                                if (deltaSec.TotalSeconds > 60)
                                                {
                                                    cancelationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(stopToken);
                                                    // A fresh source per request keeps one slow call
                                                    // from eating into the next one's 15 seconds.
                                                    cancelationTokenSource.CancelAfter(new TimeSpan(0, 0, 15));
                                                    flowSegmentData data = null;

                                                    try
                                                    {
                                                        // Any failure, including cancellation by the timeout
                                                        // or a stop, is reported and leaves data null.
                                                        data = await MyTomTom.GetSegmentData(new LatLng(segment.OriginPoint.latitude, segment.OriginPoint.longitude), segment.OriginZoom, cancelationTokenSource.Token);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Crashes.TrackError(ex);
                                                    }

                                                    if (data == null)
                                                    {
                                                        // A failed fetch marks the segment invalid but keeps
                                                        // its old values and UpdateTime, so the next run
                                                        // tries it again.
                                                        segment.IsValid = false;
                                                    }
                                                    else
                                                    {
                                                        segment.CurrentSpeed = data.currentSpeed;
                                                        segment.FreeFlowSpeed = data.freeFlowSpeed;
                                                        segment.CurrentTravelTime = data.currentTravelTime;
                                                        segment.FreeFlowTravelTime = data.freeFlowTravelTime;

                                                        segment.AddHistoryValue();
                                                        segment.UpdateTime = DateTime.Now;
                                                        segment.IsValid = true;
                                                    }
                                                    data = null;
                                                }
                                            }
                                        }
                                        else if (baseItem is ItemRoute)
                                        {
                                            // Route freshness is tracked on the item as a whole,
                                            // not per section.
                                            var deltaSec = DateTime.Now - baseItem.UpdateTime;
                                            if (deltaSec.TotalSeconds > 60)
                                            {
                                                cancelationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(stopToken);
                                                cancelationTokenSource.CancelAfter(new TimeSpan(0, 0, 15));
                                                calculateRouteResponse data = null;

                                                try
                                                {
                                                    if ((baseItem as ItemRoute).StartFromGPS)
                                                    {
                                                        Android.Locations.Location gpsLocation = null;

                                                        // The GPS fix and the route request share the same
                                                        // 15-second source, so a slow fix leaves less time
                                                        // for routing; without a fix the start position
                                                        // stays unchanged.
                                                        gpsLocation = await MyLocationHelper.GetSingleUpdate(cancelationTokenSource.Token, "backgroundLocation");
                                                        if (gpsLocation != null)
                                                        {
                                                            (baseItem as ItemRoute).UpdateStartPosition(gpsLocation, false);
                                                        }

                                                        // GPS-started routes are requested from Waypoints
                                                        // only, while fixed routes also pass the stored
                                                        // RoutePoints.
                                                        data = await MyTomTom.GetRoute((baseItem as ItemRoute).Waypoints, cancelationTokenSource.Token);
                                                    }
                                                    else
                                                        data = await MyTomTom.GetRouteData((baseItem as ItemRoute).RoutePoints, (baseItem as ItemRoute).Waypoints, cancelationTokenSource.Token);
                                                }
                                                catch (Exception ex)
                                                {
                                                    Crashes.TrackError(ex);
                                                }

                                                // On failure the route keeps its old geometry,
                                                // sections and times, and its UpdateTime stays old
                                                // so the next run retries it.
                                                if (data != null)
                                                {
                                                    (baseItem as ItemRoute).Distance = data.route[0].summary[0].lengthInMeters;
                                                    (baseItem as ItemRoute).FreeTravelTime = data.route[0].summary[0].noTrafficTravelTimeInSeconds;
                                                    (baseItem as ItemRoute).CurrentTravelTime = data.route[0].summary[0].liveTrafficIncidentsTravelTimeInSeconds;

                                                    (baseItem as ItemRoute).Items.Clear();
                                                    (baseItem as ItemRoute).RoutePoints.Clear();
                                                    (baseItem as ItemRoute).Instructions.Clear();

                                                    // RoutePoints has to be rebuilt from every leg
                                                    // before the sections are read, because section
                                                    // start and end indices point into this flattened
                                                    // list.
                                                    foreach (var leg in data.route[0].leg)
                                                    {
                                                        foreach (var point in leg.points)
                                                        {
                                                            (baseItem as ItemRoute).RoutePoints.Add(new point_impl() { latitude = point.latitude, longitude = point.longitude });
                                                        }
                                                    }

                                                    if (data.route[0].sections != null)
                                                    {
                                                        foreach (var section in data.route[0].sections)
                                                        {
                                                            var seg = new SegmentRoutingData()
                                                            {
                                                                CurrentSpeed = section.effectiveSpeedInKmh,
                                                                IsValid = true,
                                                                UpdateTime = DateTime.Now

                                                            };
                                                            List<point_impl> points = new List<point_impl>();
                                                            // The range is inclusive: a section from 3 to 7
                                                            // copies 5 points, and neighbouring sections share
                                                            // their boundary point.
                                                            for (int j = section.startPointIndex; j <= section.endPointIndex; j++)
                                                            {
                                                                points.Add(new point_impl() { latitude = (baseItem as ItemRoute).RoutePoints[j].latitude, longitude = (baseItem as ItemRoute).RoutePoints[j].longitude });
                                                            }
                                                            seg.Coordinates = points.ToArray();
                                                            seg.Delay = section.delayInSeconds;
                                                            seg.TrafficEvent = SimpleCategoryToEnum.GetEvent(section);
                                                            seg.StartPointIndex = section.startPointIndex;
                                                            seg.EndPointIndex = section.endPointIndex;
                                                            try
                                                            {
                                                                // Any exception here, such as a missing tec or
                                                                // causes entry, is swallowed and SubCauseCode keeps
                                                                // its default.
                                                                seg.SubCauseCode = Convert.ToInt16(section.tec[0]?.causes[0]?.subCauseCode);

                                                            }
                                                            catch
                                                            {

                                                            }

                                                            (baseItem as ItemRoute).Items.Add(seg);
                                                        }
                                                    }

                                                    // Instructions were cleared above, so they are only
                                                    // repopulated when the response carries guidance.
                                                    if (data.route[0].guidance[0] != null)
                                                    {
                                                        if (data.route[0].guidance[0]?.instructions != null)
                                                        {
                                                            foreach (var instruction in data.route[0].guidance[0].instructions)
                                                            {
                                                                (baseItem as ItemRoute).Instructions.Add(instruction);
                                                            }
                                                            (baseItem as ItemRoute).FillInstructions();
                                                        }
                                                    }

                                                    (baseItem as ItemRoute).AddHistoryValue();
                                                    (baseItem as ItemRoute).UpdateTime = DateTime.Now;
                                                }
                                                data = null;
                                            }

                                        }

                                        //send notification if needed...
                                        if (Settings.LoadValueBool("notifyEnable"))
                                        {
                                            // The item's index in myCollection is its notification
                                            // id; cancelling first removes an earlier alert, so an
                                            // item that falls below the threshold loses its old
                                            // notification.
                                            notificationManager.Cancel(myCollection.IndexOf(baseItem));
                                            // Delay as a percentage of free-flow time is compared
                                            // with the user's limit: a Delay of 120 with a
                                            // FreeTravelTime of 600 gives 20, which is below a
                                            // limit of 25 and skips the alert, unless jam alerts
                                            // are on and the item reports a jam. The break leaves
                                            // only the day loop, so the next item is processed.
                                            if ((baseItem.Delay * 100 / baseItem.FreeTravelTime < Settings.LoadValueInt("notifyLimit")) && (!Settings.LoadValueBool("notifyJam") || baseItem.TrafficEvent != enumTrafficEvents.TrafficJam))
                                            {
                                                break;
                                            }

                                            // Tapping the notification opens the app's launch
                                            // activity, and ClearTop removes activities stacked
                                            // above an existing instance.
                                            var intentOnClick = Android.App.Application.Context.PackageManager.GetLaunchIntentForPackage(Android.App.Application.Context.PackageName);
                                            intentOnClick.AddFlags(ActivityFlags.ClearTop);
                                            PendingIntent pendingIntent = PendingIntent.GetActivity(Android.App.Application.Context, 0, intentOnClick, PendingIntentFlags.UpdateCurrent);

                                            var event_str = string.Empty;
                                            // The title defaults to normal traffic, switches to
                                            // heavy traffic when Delay is positive, and the jam
                                            // text overrides both.
                                            string resp_str = Resources.GetString(Resource.String.notification_normal_traffic);
                                            if (baseItem.Delay > 0)
                                            {
                                                resp_str = Resources.GetString(Resource.String.notification_heavy_traffic);

                                            }

                                            if (baseItem.TrafficEvent == enumTrafficEvents.TrafficJam)
                                            {
                                                resp_str = Resources.GetString(Resource.String.notification_traffic_jam);
                                            }

                                            // Built without a channel id; the channel is attached
                                            // below on Android 8 and later.
                                            var notificationBuilder = new NotificationCompat.Builder(this)

                                                    .SetSmallIcon(Resource.Drawable.baseline_traffic)
                                                    .SetContentTitle(string.Format("{0}: {1}", baseItem.Name, resp_str))
                                                    .SetContentIntent(pendingIntent);

                                            if (baseItem is ItemRoute)
                                            {

                                                if (baseItem.Delay > 0)
                                                {
                                                    try
                                                    {
                                                        // The chosen section is the first one holding the
                                                        // largest jam delay. With no jam sections,
                                                        // FirstOrDefault returns null without running its
                                                        // predicate, so Max never sees an empty sequence and
                                                        // indexSection becomes -1.
                                                        var SectionJam = (baseItem as ItemRoute).Items.Where(o => o.TrafficEvent == enumTrafficEvents.TrafficJam);
                                                        var SectionDelay = SectionJam?.FirstOrDefault(z => z.Delay == SectionJam.Max(y => y.Delay));
                                                        int indexSection = (baseItem as ItemRoute).Items.IndexOf(SectionDelay);

                                                        if (SectionDelay != null)
                                                        {
                                                            // Picks the first instruction whose Events list
                                                            // contains the worst section's index, so the text
                                                            // can name that road.
                                                            var instruction = (baseItem as ItemRoute).Instructions?.FirstOrDefault(o => o.Events.Contains(indexSection));
                                                            if (instruction?.roadDescription != null)
                                                            {
                                                                event_str = string.IsNullOrEmpty(instruction?.roadDescription) ? (string.Empty) : (" " + instruction?.roadDescription + " - " + Resources.GetString(Resource.String.notification_msg_pt4) + ".");
                                                            }
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Crashes.TrackError(ex);
                                                    }

                                                    // Only the Minutes and Seconds parts are printed:
                                                    // 125 s gives "2m:5s.", 60 s gives "1m:0s." and 45 s
                                                    // gives "45s.".
                                                    var t = TimeSpan.FromSeconds((baseItem as ItemRoute).Delay);
                                                    notificationBuilder.SetContentText(Resources.GetString(Resource.String.notification_msg_pt1) + " " + ((t.Minutes > 0) ? t.Minutes + "m:" : string.Empty) + ((t.Seconds > 0 || t.Minutes > 0) ? (t.Seconds + "s.") : (string.Empty)) + event_str);
                                                }

                                                //Waze navigation button
                                                try
                                                {
                                                    // The destination is the last route point, formatted
                                                    // with the invariant culture so the decimal
                                                    // separator is a dot on any device locale.
                                                    string waze_link = "https://waze.com/ul?ll=" + (baseItem as ItemRoute).RoutePoints.Last().latitude.ToString(CultureInfo.InvariantCulture) + "," + (baseItem as ItemRoute).RoutePoints.Last().longitude.ToString(CultureInfo.InvariantCulture) + "&navigate=yes";
                                                    Android.Net.Uri gmmIntentUri = Android.Net.Uri.Parse(waze_link);

                                                    var mapIntent = new Intent(Intent.ActionView, gmmIntentUri);
                                                    if (mapIntent != null)
                                                    {
                                                        // Wraps an ACTION_VIEW intent for the navigation
                                                        // link, which becomes the notification's action
                                                        // button.
                                                        var mapPendingIntent = PendingIntent.GetActivity(this, 0, mapIntent, PendingIntentFlags.UpdateCurrent);
                                                        var action = new NotificationCompat.Action.Builder(Resource.Drawable.quantum_ic_navigation_grey600_24, "waze", mapPendingIntent).Build();
                                                        notificationBuilder.AddAction(action);
                                                    }
                                                }
                                                catch (PackageManager.NameNotFoundException e)
                                                {
                                                    Crashes.TrackError(e);
                                                    e.PrintStackTrace();
                                                }
                                            }
                                            else
                                            {
                                                // Uses the same worst-jam selection as the route
                                                // branch; the segment's road description becomes a
                                                // prefix of the text.
                                                var SegmentJam = (baseItem as ItemSegment).Items.Where(o => o.TrafficEvent == enumTrafficEvents.TrafficJam);
                                                var SegmentDelay = SegmentJam?.FirstOrDefault(z => z.Delay == SegmentJam.Max(y => y.Delay));
                                                if (SegmentDelay != null)
                                                {
                                                    if (SegmentDelay.Address.RoadDescription != null)
                                                    {
                                                        event_str = string.IsNullOrEmpty(SegmentDelay.Address.RoadDescription) ? (string.Empty) : (SegmentDelay.Address.RoadDescription + ": ");
                                                    }
                                                }
                                                // A speedType of "0" uses the first text with the
                                                // road prefix; any other value uses the alternative
                                                // text without it.
                                                string resp_2 = (Settings.LoadValueString("speedType") == "0") ? (event_str + Resources.GetString(Resource.String.notification_msg_pt2)) : Resources.GetString(Resource.String.notification_msg_pt3);
                                                // "mi" converts the speed to mph rounded to a whole
                                                // number; otherwise the stored value is shown as
                                                // km/h.
                                                notificationBuilder.SetContentText(resp_2 + " " + ((Settings.LoadValueString("unitSelector") == "mi") ? (Math.Round(ConvertDistance.ConvertKilometersToMiles(baseItem.CurrentSpeed), 0) + "mph") : (baseItem.CurrentSpeed + "km/h")));
                                            }

                                            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                                            {
                                                // Required on Android 8 and later for the
                                                // notification to appear; creating a channel whose
                                                // id already exists does not add a second one, so
                                                // this can run for every notification.
                                                NotificationChannel channel = new NotificationChannel(NORMAL_CHANNEL, "Traffic Assistant", NotificationImportance.High);


                                                channel.EnableVibration(true);
                                                channel.LockscreenVisibility = NotificationVisibility.Public;
                                                channel.EnableLights(true);
                                                notificationManager.CreateNotificationChannel(channel);
                                                notificationBuilder.SetChannelId(NORMAL_CHANNEL);
                                            }

                                            // Reusing the item's index as the id replaces any
                                            // notification already shown for it.
                                            notificationManager.Notify(myCollection.IndexOf(baseItem), notificationBuilder.Build());
                                        }
                                        // Today's entry has been handled, so the day loop ends
                                        // whether or not a notification was posted.
                                        break;
                                    }
                                    else
                                        notificationManager.Cancel(myCollection.IndexOf(baseItem));
                                }
                                else
                                    notificationManager.Cancel(myCollection.IndexOf(baseItem));
                            }
                        }
                    }
                    // After a stop, saving and JobFinished are both skipped, because OnStopJob has
                    // already finished the job; refreshed values from this run are not stored.
                    if (stopToken.IsCancellationRequested)
                        return;
                    if (myCollection?.Count > 0)
                    {
                        // Skipped when empty, so a run that loaded nothing does not write an empty
                        // list over the stored data.
                        await Settings.SaveObject<ObservableCollectionEx<BaseItem>>("UserData", myCollection);
                    }

                    // Sends the app widget update action so widget providers listening for it
                    // refresh their views.
                    var guiupdateintent = new Intent("android.appwidget.action.APPWIDGET_UPDATE");
                    SendBroadcast(guiupdateintent);
                    // false reports the run as complete with no reschedule.
                    JobFinished(jobParams, false);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    // A reschedule is requested only when the failure did not come from a stop,
                    // since OnStopJob has already finished that job.
                    if (!stopToken.IsCancellationRequested)
                        JobFinished(jobParams, true);
                }
            });
            return true;
        }

        /// <summary>
        /// Cancels the worker through the stop token, reports the job finished with a reschedule,
        /// and returns true to ask the scheduler to run it again later.
        /// </summary>
        public override bool OnStopJob(JobParameters jobParams)
        {
            Log.Info(Tag, "Service terminate");
            stopTokenSource?.Cancel();
            JobFinished(jobParams, true);
            return true;
        }

    }
}
