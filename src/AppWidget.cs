/*
 * Home-screen widget provider that fills a list view through a remote adapter service and reacts
 * to custom broadcasts. On update it rebuilds each widget's views and tells the list to reload. A
 * data-update broadcast queues a background worker that needs a network connection and carries the
 * tapped item index and widget ID. An open-app broadcast starts the app's launch activity, and
 * every action still passes on to the base provider.
 */
using System;
using Android.App;
using Android.Content;
using Android.Appwidget;
using Android.Widget;
using Android.Net;
using AndroidX.Work;
using System.Linq;
using AndroidX.Concurrent.Futures;

namespace Traffic_Assistant
{
    [BroadcastReceiver(Label = "Traffic Assistant", Name = "md515bf29d93542f117c866266c13ec6e5d.AppWidget")]
    [IntentFilter(new[] { "android.appwidget.action.APPWIDGET_UPDATE", "com.company.Traffic_Assistant.BACKGROUND_REFRESH", "android.appwidget.action.APPWIDGET_DATA_UPDATE", "android.appwidget.action.APPWIDGET_OPEN_APP" })]
    [MetaData("android.appwidget.provider", Resource = "@xml/appwidgetprovider")]
    public class AppWidget : AppWidgetProvider
    {
        public override void OnUpdate(Android.Content.Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds)
        {
            base.OnUpdate(context, appWidgetManager, appWidgetIds);
            for (var i = 0; i < appWidgetIds.Count(); i++)
            {
                // Each widget gets its own views because the adapter intent embeds its ID;
                // notifying the list view afterwards makes the adapter reload its rows.
                RemoteViews updateViews = UpdateWidgetListView(context, appWidgetIds[i]);
                appWidgetManager?.UpdateAppWidget(appWidgetIds[i], updateViews);
                appWidgetManager?.NotifyAppWidgetViewDataChanged(appWidgetIds[i], Resource.Id.ListView1);
            }
        }

        public override void OnReceive(Context context, Intent intent)
        {
            // Missing extras default to 0, both for the widget ID here and for the item index
            // below.
            int appWidgetId = intent.GetIntExtra("appWidgetId", 0);
            if (intent.Action.Equals("android.appwidget.action.APPWIDGET_DATA_UPDATE"))
            {
                int itemIndex = intent.GetIntExtra("itemIndex", 0);
                Data data = new Data.Builder()
                        .PutInt("itemIndex", itemIndex)
                        .PutInt("appWidgetId", appWidgetId)
                        .Build();

                Constraints constraints = new Constraints.Builder()
                .SetRequiredNetworkType(NetworkType.Connected)

                   .Build();
                OneTimeWorkRequest request =
                        new OneTimeWorkRequest.Builder(typeof(Worker.GetTransportDataWorker))
                                .SetConstraints(constraints)
                                .SetInputData(data)
                                .Build();

                // Unique work with the Keep policy: while a request under this name is still
                // pending or running, a new tap is dropped rather than queued, and the worker
                // waits until a network connection exists.
                WorkManager.GetInstance(context).EnqueueUniqueWork("SimpleWorker", ExistingWorkPolicy.Keep, request);
            }
            
            if (intent.Action.Equals("android.appwidget.action.APPWIDGET_OPEN_APP"))
            {
                Intent launchIntent = Application.Context.PackageManager.GetLaunchIntentForPackage(Application.Context.PackageName);
                launchIntent.AddFlags(ActivityFlags.ClearTop);
                PendingIntent.GetActivity(Android.App.Application.Context, 0, launchIntent, PendingIntentFlags.UpdateCurrent).Send();
            }
            // Called last so standard widget actions such as APPWIDGET_UPDATE still reach
            // OnUpdate.
            base.OnReceive(context, intent);
        }


        RemoteViews UpdateWidgetListView(Android.Content.Context context, int appWidgetId)
        {
            //which layout to show on widget
            RemoteViews remoteViews = new RemoteViews(context.PackageName, Resource.Layout.widget_layout);
            Android.Content.Intent adapterIntent = new Android.Content.Intent(context, typeof(WidgetService));
            adapterIntent.SetPackage(context.PackageName);
            adapterIntent.PutExtra("appWidgetId", appWidgetId);
            // Android compares intents without their extras, so the widget ID is also encoded into
            // the data URI; without it every widget would share one adapter and show the same
            // list.
            adapterIntent.SetData(Android.Net.Uri.Parse(adapterIntent.ToUri(IntentUriType.AndroidAppScheme)));
            remoteViews.SetRemoteAdapter(Resource.Id.ListView1, adapterIntent);
            // This intent is used as a template for the ListView items
            // A PendingIntent collection is used to generate the required intents for all rows
            Android.Content.Intent viewIntent = new Android.Content.Intent(context, typeof(AppWidget));
            viewIntent.PutExtra("appWidgetId", appWidgetId);
            // Row clicks fire this broadcast back to AppWidget, merged with whatever fill-in
            // intent the clicked row carries.
            PendingIntent viewPendingIntent = PendingIntent.GetBroadcast(context, 0, viewIntent, PendingIntentFlags.UpdateCurrent);
            remoteViews.SetPendingIntentTemplate(Resource.Id.ListView1, viewPendingIntent);
            return remoteViews;
        }
    }
}
