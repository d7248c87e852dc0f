/*
 * Supplies the rows of an Android home-screen collection widget from the item list saved under
 * "UserData". The list is loaded when the factory is built and again each time the host calls
 * OnDataSetChanged, and Count and GetViewAt both read that same list, so a row's position is also
 * its index into the saved data. GetViewAt builds each row: name, delay or travel-time text,
 * speed, event icon, and click fill-in intents carrying the position. For routes with jams or road
 * works it also adds a 300x10 bitmap strip drawn by DispatchDraw, which places segments by summing
 * Haversine distances between consecutive route points and scaling them to the canvas width.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Text;
using Android.Text.Style;
using Android.Widget;
using Microsoft.AppCenter.Crashes;
using AndroidX.Core.Content;
using Traffic_Assistant.Model;

namespace Traffic_Assistant
{
    public class ListProvider : Java.Lang.Object, RemoteViewsService.IRemoteViewsFactory
    {
        Context context = null;
        /// <summary>
        /// Cleared and refilled in place by populateListItem; Count, GetViewAt and the row ids all
        /// index into it.
        /// </summary>
        private List<BaseItem> listItemList = new List<BaseItem>();

        public ListProvider(Context contextNew)
        {

            this.context = contextNew;

            populateListItem();
        }

        /// <summary>
        /// Blocks on the asynchronous settings load so the list is complete before Count is read.
        /// GetResult rethrows any load failure, which is reported to Crashes and leaves the list
        /// with whatever was added before the failure. When nothing is saved, the list stays empty
        /// and the widget shows no rows.
        /// </summary>
        private void populateListItem()
        {
            listItemList.Clear();

            try
            {
                var settingsData = Settings.LoadObject<Model.ObservableCollectionEx<Model.BaseItem>>("UserData").GetAwaiter().GetResult();
                if (settingsData == null)
                {
                    return;
                }

                settingsData.ToList().ForEach(x =>
                {
                    listItemList.Add(x);
                });



            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            if (listItemList == null)
            {
                listItemList = new List<BaseItem>();
            }
        }

        public int Count
        {
            get { return listItemList.Count; }
        }

        /// <summary>
        /// The id is the position itself, so ids follow list order rather than the items.
        /// </summary>
        public long GetItemId(int position)
        {
            return position;
        }
        public RemoteViews GetViewAt(int position)
        {
            // A position at or beyond Count returns null instead of throwing.
            if (position >= listItemList.Count)
                return null;

            RemoteViews remoteView = new RemoteViews(context.PackageName, Resource.Layout.traffic_assistant_widget_item);

            var item = listItemList[position];

            remoteView.SetTextViewText(Resource.Id.txtHeader, item.Name);

            string txt= "";
            // The sign test uses DelayUserFriendly, while the shown text formats Delay.
            if (item.DelayUserFriendly > 0)
            {
                txt = "+" + Settings.GetUserTimeFormat(item.Delay, true);
            }
            else
            {
                txt = "no delay";
            }

            if (item.TrafficEvent != Model.enumTrafficEvents.NoEvent)
            {
                remoteView.SetImageViewResource(Resource.Id.TrafficImage, EventCategoryToResource.GetResource(item.TrafficEvent));
                remoteView.SetViewVisibility(Resource.Id.TrafficImage, Android.Views.ViewStates.Visible);

            }
            else
            {
                remoteView.SetViewVisibility(Resource.Id.TrafficImage, Android.Views.ViewStates.Gone);
            }

            SpannableString spannableString = new SpannableString(txt);

            spannableString.SetSpan(new StyleSpan(item.Delay > 29 ? TypefaceStyle.Bold : TypefaceStyle.Normal), 0, spannableString.Length(), SpanTypes.ExclusiveExclusive);


            remoteView.SetTextViewText(Resource.Id.txtInfo, spannableString);



            remoteView.SetTextColor(Resource.Id.txtInfo, item.Delay > 29 ? Color.Red : new Color(ContextCompat.GetColor(context, Resource.Color.primaryTextColor)));


            // With timeType "1", the current travel time takes the place of the delay text. Any
            // other value shows the delay text and hides the travel time.
            if (Settings.LoadValueString("timeType") == "1")
            {
                remoteView.SetTextViewText(Resource.Id.txtTravelTime, Settings.GetUserTimeFormat(item.CurrentTravelTime, true));
                remoteView.SetTextColor(Resource.Id.txtTravelTime, item.Delay > 29 ? Color.Red : new Color(ContextCompat.GetColor(context, Resource.Color.primaryTextColor)));
                remoteView.SetViewVisibility(Resource.Id.txtTravelTime, Android.Views.ViewStates.Visible);
                remoteView.SetViewVisibility(Resource.Id.txtInfo, Android.Views.ViewStates.Gone);

            }
            else
            {
                remoteView.SetViewVisibility(Resource.Id.txtTravelTime, Android.Views.ViewStates.Gone);
                remoteView.SetViewVisibility(Resource.Id.txtInfo, Android.Views.ViewStates.Visible);

            }

            // Speed is shown only when Delay is positive; otherwise the view gets a single space.
            // With unitSelector "mi", the speed is converted and rounded to whole miles per hour;
            // otherwise the raw value is shown with "km/h".
            remoteView.SetTextViewText(Resource.Id.txtSpeed, item.Delay>0 ? " "+(Settings.LoadValueString("unitSelector") == "mi" ? Math.Round(ConvertDistance.ConvertKilometersToMiles(item.CurrentSpeed),0).ToString() + "mph" : item.CurrentSpeed.ToString() + "km/h") : " ");

            // Fill-in intents are merged into the collection's pending intent template when the
            // row is tapped. Each intent carries the row position as itemIndex, so the receiver
            // can tell which saved item was tapped.
            Android.Content.Intent dataintent = new Android.Content.Intent("android.appwidget.action.APPWIDGET_DATA_UPDATE");
            dataintent.PutExtra("itemIndex", position);
            remoteView.SetOnClickFillInIntent(Resource.Id.btnUpdate, dataintent);

            // The header and speed areas share one open-app intent, while the update button gets
            // its own data-update intent.
            Android.Content.Intent startAppintent = new Android.Content.Intent("android.appwidget.action.APPWIDGET_OPEN_APP");
            startAppintent.PutExtra("itemIndex", position);
            remoteView.SetOnClickFillInIntent(Resource.Id.headerContainer, startAppintent);
            remoteView.SetOnClickFillInIntent(Resource.Id.speedContainer, startAppintent);



            try
            {
                if (item is ItemRoute)
                {
                    // The strip appears only if some jam or road-work segment has a Distance over
                    // 0.1; otherwise its container is hidden.
                    if ((item as ItemRoute).Items.Any(x => (x.TrafficEvent == enumTrafficEvents.TrafficJam || x.TrafficEvent == enumTrafficEvents.RoadWork) && x.Distance > 0.1))
                    {
                        Bitmap bitmap = Bitmap.CreateBitmap(300, 10, Bitmap.Config.Rgb565);
                        Canvas canvas = new Canvas(bitmap);

                        DispatchDraw(item as ItemRoute, canvas);
                        remoteView.SetImageViewBitmap(Resource.Id.widget_image, bitmap);
                        remoteView.SetViewVisibility(Resource.Id.widget_image_container, Android.Views.ViewStates.Visible);
                    }
                    else
                    {
                        remoteView.SetViewVisibility(Resource.Id.widget_image_container, Android.Views.ViewStates.Gone);
                    }

                }
                else
                {
                    remoteView.SetViewVisibility(Resource.Id.widget_image_container, Android.Views.ViewStates.Gone);
                }
            }
            catch (Exception ex)
            {
                // A drawing failure is reported, but the row is still returned without the strip.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }

            return remoteView;
        }
        public RemoteViews LoadingView
        {
            // Returning null lets the host show its default loading view.
            get { return null; }
        }

        public int ViewTypeCount
        {
            get { return 1; }
        }

        public bool HasStableIds
        {
            get { return true; }
        }

        public void OnCreate()
        {

        }

        /// <summary>
        /// Reloads from settings each time the host is told the data changed, so newly saved items
        /// appear on the next GetViewAt calls.
        /// </summary>
        public void OnDataSetChanged()
        {
            populateListItem();
        }
        public void OnDestroy()
        {
        }


        /// <summary>
        /// Road works are drawn first and jams second, so a jam covers any road work it overlaps.
        /// Both paints use alpha 180, so the earlier colour partly shows through.
        /// </summary>
        private void DispatchDraw(ItemRoute item, Canvas canvas)
        {
            if (item == null || item.RoutePoints == null)
                return;


            Paint paintRoadWork = new Paint()
            {
                AntiAlias = true,
                Color = Color.Rgb(255, 215, 0),
                Alpha = 180,
            };
            paintRoadWork.SetStyle(Paint.Style.FillAndStroke);

            Paint paintJam = new Paint()
            {
                AntiAlias = true,
                Color = Color.Rgb(255, 68, 68),
                Alpha = 180,
            };
            paintJam.SetStyle(Paint.Style.FillAndStroke);

            // Despite its name, this factor is pixels per metre, because the total route length is
            // multiplied by 1000. For example, a 15 km route on a 300 px canvas gives 0.02; a
            // segment starting 5 km in sits at x = 100, and a 1.5 km segment spans 30 px.
            var factorPixelToKilometer = (float)canvas.Width / (float)(GetDistanceFromPointList(item.RoutePoints) * 1000);



            try
            {
                foreach (var segment in item.Items.Where(x => x.TrafficEvent == enumTrafficEvents.RoadWork))
                {
                    var x1 = (float)(GetDistanceFromPointList(item.RoutePoints, item.RoutePoints.First(), segment.Coordinates.First()) * 1000) * factorPixelToKilometer;
                    var distance = (float)(segment.Distance * 1000) * factorPixelToKilometer;
                    // Each bar runs from y = 2 to height - 2, which is rows 2 to 8 on the 10 px
                    // bitmap.
                    canvas.DrawRect(x1, 2, x1 + distance, canvas.Height - 2, paintRoadWork);
                }

                foreach (var segment in item.Items.Where(x => x.TrafficEvent == enumTrafficEvents.TrafficJam))
                {
                    var x1 = (float)(GetDistanceFromPointList(item.RoutePoints, item.RoutePoints.First(), segment.Coordinates.First()) * 1000) * factorPixelToKilometer;
                    var distance = (float)(segment.Distance * 1000) * factorPixelToKilometer;
                    canvas.DrawRect(x1, 2, x1 + distance, canvas.Height - 2, paintJam);
                }



            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }


        }



        /// <summary>
        /// Finds the first route points whose latitude and longitude exactly equal the start and
        /// end points, then sums the legs from the start index up to the end index. If the end
        /// index is not after the start index, the loop never runs and the result is 0.
        /// </summary>
        private double GetDistanceFromPointList(List<point_impl> points, point_impl startPoint, point_impl endPoint)
        {


            double distance = 0;

            var startIndex = points.IndexOf(points.FirstOrDefault(x => x.latitude == startPoint.latitude && x.longitude == startPoint.longitude));
            var endIndex = points.IndexOf(points.FirstOrDefault(x => x.latitude == endPoint.latitude && x.longitude == endPoint.longitude));

            if ((points != null && points.Count() > 1))
            {
                for (int i = startIndex; i < endIndex; i++)
                {

                    distance += HaversineFormula.CalculateDistance(false, points[i].latitude, points[i].longitude, points[i + 1].latitude, points[i + 1].longitude);
                }

            }

            return distance;
        }

        /// <summary>
        /// Sums every leg from the first point to the last to get the full route length; a null
        /// list or one with fewer than two points gives 0.
        /// </summary>
        private double GetDistanceFromPointList(List<point_impl> points)
        {
            double distance = 0;

            if ((points != null && points.Count() > 1))
            {

                for (int i = 0; i < points.Count - 1; i++)
                {
                    distance += HaversineFormula.CalculateDistance(false, points[i].latitude, points[i].longitude, points[i + 1].latitude, points[i + 1].longitude);
                }
            }

            return distance;



        }








    }
}
