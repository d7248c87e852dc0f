/*
 * Refreshes one saved item for a home-screen widget as a WorkManager job. StartWork hands the
 * worker to CallbackToFutureAdapter, which calls AttachCompleter. AttachCompleter starts a
 * background task that reads the widget id and item index from the input data, loads the
 * "UserData" collection, shows the widget's progress bar and updates the item through
 * UpdateService. It then saves the collection and asks every widget of the AppWidget provider to
 * reload its list. The remoteView, appWidgetManager and appWidgetId fields are shared with
 * OnStopped so that it can hide the progress bar if the job is stopped.
 */
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.Util;
using Android.Widget;
using AndroidX.Concurrent.Futures;
using AndroidX.Work;
using Google.Common.Util.Concurrent;
using Microsoft.AppCenter.Crashes;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Traffic_Assistant.Model;

namespace Traffic_Assistant.Worker
{
    [Service(Name = "com.company.Traffic_Assistant.GetTransportDataWorker")]
    public class GetTransportDataWorker : ListenableWorker, CallbackToFutureAdapter.IResolver
    {
        public const string TAG = "SimpleWorker";
        private Context context;
        private AppWidgetManager appWidgetManager;
        private RemoteViews remoteView;
        /// <summary>
        /// -1 means "not read yet"; OnStopped only touches the widget once this is above -1.
        /// </summary>
        private int appWidgetId = -1;
        private UpdateService updateService = new UpdateService();

        public GetTransportDataWorker(Context context, WorkerParameters workerParams)
            : base(context, workerParams)
        {
            this.context = context;
        }

        /// <summary>
        /// Returns at once; the future stays pending until the background task calls p0.Set, and
        /// the returned TAG only labels the future for debugging.
        /// </summary>
        public Java.Lang.Object AttachCompleter(CallbackToFutureAdapter.Completer p0)
        {
            _ = Task.Run(async () =>
            {
                try
                {
                    try
                    {
                        Log.Debug(TAG, $"{ DateTime.Now.ToString()} Started");
                        appWidgetManager = AppWidgetManager.GetInstance(context);
                        ComponentName thisAppWidget = new ComponentName(context, Java.Lang.Class.FromType(typeof(AppWidget)).Name);
                        remoteView = new RemoteViews(context.PackageName, Resource.Layout.widget_layout);
                        // The defaults 0 and -1 stand for missing keys, and both are rejected just
                        // below so bad input ends as a failure result.
                        appWidgetId = InputData.GetInt("appWidgetId", 0);
                        int index = InputData.GetInt("itemIndex", -1);

                        // Any exception thrown inside this try becomes Result failure in the catch
                        // below, and the finally still hides the progress bar.
                        if (index < 0) throw new Exception();
                        if (appWidgetId == 0) throw new Exception();

                        ObservableCollectionEx<BaseItem> myCollection = new ObservableCollectionEx<BaseItem>();

                        var collection = await Settings.LoadObject<ObservableCollectionEx<BaseItem>>("UserData");

                        // If nothing was saved, the collection stays empty, so the range check
                        // below fails for any index.
                        collection?.ToList().ForEach(x => myCollection.Add(x));

                        // For example, with 3 stored items only indexes 0 to 2 pass; index 3 ends
                        // the job as a failure.
                        if (index >= myCollection.Count) throw new Exception();

                        remoteView.SetViewVisibility(Resource.Id.progressBar, Android.Views.ViewStates.Visible);
                        // A partial update applies only the visibility change and keeps the
                        // widget's other views.
                        appWidgetManager.PartiallyUpdateAppWidget(appWidgetId, remoteView);

                        var item = await updateService.Update(context, myCollection[index]);

                        // A null result leaves the stored data untouched, and the job still
                        // reports success.
                        if (item != null)
                        {
                            myCollection[index] = item;
                            await Settings.SaveObject<ObservableCollectionEx<BaseItem>>("UserData", myCollection);
                        }

                        // Every widget instance of the provider is told to reload its list, not
                        // only appWidgetId.
                        var appWidgetIds = AppWidgetManager.GetInstance(context).GetAppWidgetIds(thisAppWidget);
                        appWidgetManager.NotifyAppWidgetViewDataChanged(appWidgetIds, Resource.Id.ListView1);

                    }
                    catch (Exception)
                    {
                        return p0.Set(ListenableWorker.Result.InvokeFailure());
                    }
                }
                finally
                {
                    // The null-conditional calls cover an exception thrown before these fields
                    // were assigned.
                    remoteView?.SetViewVisibility(Resource.Id.progressBar, Android.Views.ViewStates.Invisible);
                    appWidgetManager?.PartiallyUpdateAppWidget(appWidgetId, remoteView);
                }
                // Reached only when the inner block finished without an exception.
                return p0.Set(ListenableWorker.Result.InvokeSuccess());
            });

            // Logged as soon as the task is queued, before the work has actually finished.
            Log.Debug(TAG, "Completed.");
            return TAG;
        }

        public override IListenableFuture StartWork()
        {
            Log.Debug(TAG, "Started.");
            // GetFuture calls AttachCompleter synchronously and returns a future that the
            // completer resolves later.
            return CallbackToFutureAdapter.GetFuture(this);
        }
        public override void OnStopped()
        {
            base.OnStopped();
            // Hides the progress bar only when a layout exists and a widget id has been read.
            if (remoteView != null && appWidgetId > -1)
            {
                remoteView.SetViewVisibility(Resource.Id.progressBar, Android.Views.ViewStates.Invisible);
                appWidgetManager.PartiallyUpdateAppWidget(appWidgetId, remoteView);
            }
        }
    }
}
