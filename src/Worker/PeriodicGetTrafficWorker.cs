/*
 * Refreshes the saved items that are due around the current time and can post traffic
 * notifications for them, as a WorkManager job. Through CallbackToFutureAdapter, StartWork reaches
 * AttachCompleter, which runs the local Do function on the thread pool and resolves the completer
 * with success or failure. Do loads "UserData" and picks each item whose recurrence includes today
 * and whose check time is within an hour of now. It updates those items one at a time through
 * UpdateService. Depending on the notifyEnable, notifyLimit and notifyJam settings, it posts one
 * notification per item, using the item's index as the notification id. It saves the collection
 * after each update and finally tells the widgets to reload their list.
 */
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Widget;
using AndroidX.Concurrent.Futures;
using AndroidX.Core.App;
using AndroidX.Work;
using Google.Common.Util.Concurrent;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Traffic_Assistant.Model;

namespace Traffic_Assistant.Worker
{
    [Service(Name = "com.company.Traffic_Assistant.PeriodicGetTrafficWorker")]
    public class PeriodicGetTrafficWorker : ListenableWorker, CallbackToFutureAdapter.IResolver
    {
        public const string TAG = "PeriodicWorker";
        /// <summary>
        /// Serves both as the builder's channel id and as the id of the channel created on API 26+.
        /// </summary>
        private static readonly string NORMAL_CHANNEL = "Traffic alerts";
        private Context context;
        private AppWidgetManager appWidgetManager;
        private RemoteViews remoteView;

        private UpdateService updateService = new UpdateService();

        public PeriodicGetTrafficWorker(Context context, WorkerParameters workerParams)
            : base(context, workerParams)
        {
            this.context = context;
        }

        /// <summary>
        /// Do captures p0 and always ends by setting it, so the future resolves once the task
        /// finishes.
        /// </summary>
        public Java.Lang.Object AttachCompleter(CallbackToFutureAdapter.Completer p0)
        {
            async Task<bool> Do()
            {
                try
                {
                    Log.Debug(TAG, $"{ DateTime.Now.ToString()} Started");
                    appWidgetManager = AppWidgetManager.GetInstance(context);
                    ComponentName thisAppWidget = new ComponentName(context, Java.Lang.Class.FromType(typeof(AppWidget)).Name);
                    remoteView = new RemoteViews(context.PackageName, Resource.Layout.widget_layout);

                    ObservableCollectionEx<BaseItem> myCollection = new ObservableCollectionEx<BaseItem>();

                    var collection = await Settings.LoadObject<ObservableCollectionEx<BaseItem>>("UserData");

                    collection?.ToList().ForEach(x => myCollection.Add(x));

                    // Indexes are kept instead of items so that an updated item can be written
                    // back in place and reused as the notification id.
                    var indexList = new List<int>();
                    foreach (var item in myCollection)
                    {
                        // Slot i is compared with the DayOfWeek value, so slot 0 is Sunday and
                        // slot 6 is Saturday.
                        for (int i = 0; i < 7; i++)
                        {
                            if (item.RecurancyDay[i])
                            {
                                if (i == (int)DateTime.Now.DayOfWeek)
                                {
                                    // Only times of day are compared. With CheckTime 08:00, a run
                                    // at 07:30 gives 30 minutes and is selected, while 09:15 gives
                                    // -75 and is not. 23:50 against 00:10 is 1420 minutes apart
                                    // and does not match.
                                    TimeSpan span = item.CheckTime.Subtract(DateTime.Now.TimeOfDay);
                                    if (Math.Abs(span.TotalMinutes) < 60)
                                    {
                                        indexList.Add(myCollection.IndexOf(item));
                                        // Stops scanning the week once the item has been selected.
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    foreach (var index in indexList)
                    {
                        try
                        {
                            // Items are updated one after another, each awaited before the next
                            // starts.
                            var item = await updateService.Update(context, myCollection[index]);

                            if (item != null)
                            {
                                myCollection[index] = item;
                                if (Settings.LoadValueBool("notifyEnable", false))
                                {
                                    var notificationManager = NotificationManagerCompat.From(context);
                                    // Any earlier notification for this item is removed first,
                                    // even if the new result no longer meets the threshold.
                                    notificationManager.Cancel(index);
                                    // The delay is taken as a percentage of free travel time. For
                                    // example, Delay 6 with FreeTravelTime 20 gives 30, which
                                    // notifies when notifyLimit is 30 or less. With the default
                                    // limit of 0, any non-negative percentage passes.
                                    if ((((item.Delay * 100 / item.FreeTravelTime)) >= Settings.LoadValueInt("notifyLimit", 0)) || (Settings.LoadValueBool("notifyJam", false) && item.TrafficEvent == enumTrafficEvents.TrafficJam))
                                    {
                                        // The tap action opens the app's launcher activity, and
                                        // ClearTop brings an existing instance to the front.
                                        Intent launchIntent = context.PackageManager.GetLaunchIntentForPackage(context.PackageName);
                                        launchIntent.AddFlags(ActivityFlags.ClearTop);
                                        PendingIntent pendingIntent = PendingIntent.GetActivity(context, 0, launchIntent, PendingIntentFlags.UpdateCurrent);
                                        string roadDescription = string.Empty;

                                        // Later assignments overwrite earlier ones, so a jam
                                        // outranks a delay, which outranks the no-jam text.
                                        string delayText = context.Resources.GetString(Resource.String.traffic_nojam);
                                        if (item.Delay > 0)
                                        {
                                            delayText = context.Resources.GetString(Resource.String.delay);
                                        }
                                        if (item.TrafficEvent == enumTrafficEvents.TrafficJam)
                                        {
                                            delayText = context.Resources.GetString(Resource.String.traffic_jam);
                                        }
                                        var builder = new NotificationCompat.Builder(context, NORMAL_CHANNEL)
                                                .SetSmallIcon(Resource.Drawable.ic_directions_black_24dp)
                                                .SetContentTitle($"{item.Name}: {delayText}")
                                                .SetStyle(new NotificationCompat.BigTextStyle())
                                                .SetContentIntent(pendingIntent);

                                        // Route items get a road hint and a Waze action; every
                                        // other item is treated as an ItemSegment.
                                        switch (item)
                                        {
                                            case ItemRoute rItem:
                                                {
                                                    if (rItem.Delay > 0)
                                                    {
                                                        try
                                                        {
                                                            // This picks the jam section whose delay equals the
                                                            // largest delay of all sections. If that largest
                                                            // delay belongs to a non-jam section, nothing is
                                                            // found and no road hint is added.
                                                            var jamSection = rItem.Items.Where(o => o.TrafficEvent == enumTrafficEvents.TrafficJam)?.FirstOrDefault(z => z.Delay == rItem.Items.Max(y => y.Delay));
                                                            if (jamSection != null)
                                                            {
                                                                // The instruction is matched by exact equality
                                                                // between its route offset and the section's offset
                                                                // from the start.
                                                                var instruction = rItem.Instructions.FirstOrDefault(o => o.routeOffsetInMeters == jamSection.OffsetFromStart);
                                                                if (instruction?.roadDescription != null)
                                                                {
                                                                    roadDescription = string.IsNullOrEmpty(instruction?.roadDescription) ? string.Empty : $"{instruction?.roadDescription} - {context.Resources.GetString(Resource.String.roadcheck)}";
                                                                }
                                                            }
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // A failure while finding the hint is only logged,
                                                            // and the notification is still built without it.
                                                            Crashes.TrackError(ex);
                                                        }
                                                        // The body text is set only for routes with a
                                                        // positive delay.
                                                        builder.SetContentText($"{context.Resources.GetString(Resource.String.traffic)} {item.DelayUserFriendly}min{Environment.NewLine}{roadDescription}");
                                                    }

                                                    try
                                                    {
                                                        // The link navigates to the last route point,
                                                        // formatted with the invariant culture so the
                                                        // decimal separator is a point. An empty RoutePoints
                                                        // would make Last() throw an exception that this
                                                        // catch does not handle, so the whole run ends as a
                                                        // failure.
                                                        string webURL = $"https://waze.com/ul?ll={rItem.RoutePoints.Last().latitude.ToString(CultureInfo.InvariantCulture)},{rItem.RoutePoints.Last().longitude.ToString(CultureInfo.InvariantCulture)}&navigate=yes";
                                                        launchIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(webURL));
                                                        if (launchIntent is not null)
                                                        {
                                                            PendingIntent wazePendingIntent = PendingIntent.GetActivity(context, 0, launchIntent, PendingIntentFlags.UpdateCurrent);

                                                            // The action button opens the Waze link instead of
                                                            // the app.
                                                            var wazeAction = new NotificationCompat.Action.Builder(Resource.Drawable.ic_action_waze, "waze", wazePendingIntent).Build();
                                                            builder.AddAction(wazeAction);
                                                        }
                                                    }
                                                    catch (Android.Content.PM.PackageManager.NameNotFoundException exception)
                                                    {
                                                        Crashes.TrackError(exception);
                                                        launchIntent = null;
                                                        exception.PrintStackTrace();
                                                    }

                                                }
                                                break;

                                            default:
                                                {
                                                    // The segment whose delay matches the largest delay
                                                    // among all segments supplies the road prefix, but
                                                    // only if it is a jam.
                                                    var jamSegment = (item as ItemSegment).Items.Where(o => o.TrafficEvent == enumTrafficEvents.TrafficJam)?.FirstOrDefault(o => o.Delay == (item as ItemSegment).Items.Max(y => y.Delay));
                                                    if (jamSegment != null)
                                                    {
                                                        if (jamSegment.Address.RoadDescription != null)
                                                        {
                                                            roadDescription = string.IsNullOrEmpty(jamSegment.Address.RoadDescription) ? string.Empty : $"{jamSegment.Address.RoadDescription}: ";
                                                        }
                                                    }
                                                    // With speedType "0" the relative-speed text is
                                                    // used, prefixed by the road. Any other value uses
                                                    // the absolute-speed text without the road.
                                                    string text = Settings.LoadValueString("speedType") == "0" ? $"{roadDescription}{context.Resources.GetString(Resource.String.current_speed_relative)}" : context.Resources.GetString(Resource.String.current_speed_absolute);

                                                    // With unitSelector "mi" the speed is converted and
                                                    // rounded to whole mph; otherwise it is shown as
                                                    // stored, in km/h.
                                                    builder.SetContentText($"{ text} {(Settings.LoadValueString("unitSelector") == "mi" ? $"{Math.Round(ConvertDistance.ConvertKilometersToMiles(item.CurrentSpeed), 0)}mph" : $"{item.CurrentSpeed}km/h")}");
                                                }
                                                break;


                                        }

                                        // Create the NotificationChannel, but only on API 26+ because
                                        // the NotificationChannel class is new and not in the support library
                                        if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                                        {
                                            // Creating a channel whose id already exists does not
                                            // reset the user's settings for it, so running this on
                                            // every notification is harmless.
                                            NotificationChannel channel = new NotificationChannel(NORMAL_CHANNEL, "Traffic Assistant", NotificationImportance.High);
                                            channel.EnableVibration(true);
                                            channel.LockscreenVisibility = NotificationVisibility.Public;
                                            channel.EnableLights(true);
                                            notificationManager.CreateNotificationChannel(channel);

                                            builder.SetChannelId(NORMAL_CHANNEL);
                                        }
                                        // Using the index as the id pairs this notification with
                                        // the Cancel call above.
                                        notificationManager.Notify(index, builder.Build());
                                    }
                                }
                                // Saving after each updated item keeps earlier results if a later
                                // item fails.
                                if (myCollection?.Count > 0)
                                {
                                    await Settings.SaveObject<ObservableCollectionEx<BaseItem>>("UserData", myCollection);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Crashes.TrackError(ex);
                            // The error is logged, then rethrown so the outer catch reports
                            // failure; items after this one are not processed.
                            throw new Exception();
                        }
                    }
                   
                    Log.Debug(TAG, "Completed.");

                    // Widgets are refreshed only when every selected item was processed without an
                    // exception.
                    var appWidgetIds = AppWidgetManager.GetInstance(context).GetAppWidgetIds(thisAppWidget);
                       appWidgetManager.NotifyAppWidgetViewDataChanged(appWidgetIds, Resource.Id.ListView1);
                }
                catch (Exception)
                {
                    return p0.Set(ListenableWorker.Result.InvokeFailure());
                }
                return p0.Set(ListenableWorker.Result.InvokeSuccess());
            }

            // The task is not awaited; its result reaches WorkManager only through p0.
            _ = Task.Run(() => Do());

            // The returned TAG only labels the future for debugging.
            return TAG;
        }

        public override IListenableFuture StartWork()
        {
            Log.Debug(TAG, "Started.");

            return CallbackToFutureAdapter.GetFuture(this);
        }
        public override void OnStopped()
        {
            // No extra cleanup; a run that is already in progress keeps going until it sets the
            // completer.
            base.OnStopped();
        }
    }
}
