/*
 * Draws a horizontal bar that overlays a route's road-work and traffic-jam segments as rectangles
 * placed by their distance along the route. Setting Items or RoutePoints raises PropertyChanged,
 * and setting Items also invalidates the view so it redraws. While drawing, the scale is the view
 * width divided by the total route length. Each segment starts at the route distance to its first
 * coordinate and is as wide as its own Distance. Road work is yellow and jams are red on top;
 * distances are sums of haversine steps between consecutive points.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Traffic_Assistant.Model;


namespace Traffic_Assistant
{
    public class RouteProgressBar : LinearLayout, INotifyPropertyChanged
    {
        LinearLayout baseLayout;
        List<point_impl> routePoints;


        public event PropertyChangedEventHandler PropertyChanged;

        public List<point_impl> RoutePoints
        {
            get { return routePoints; }
            set
            {
                routePoints = value;
                RaisePropertyChanged();
            }
        }

        ObservableCollectionEx<SegmentRoutingData> items;
        public ObservableCollectionEx<SegmentRoutingData> Items
        {
            get { return items; }
            set
            {
                items = value;
                RaisePropertyChanged();
            }
        }
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

            // Only a new Items value forces a redraw; a new RoutePoints list appears on the next
            // draw from any other cause.
            if (propertyName == "Items")
            {
                Invalidate();
            }
        }


        public RouteProgressBar(Context context) : base(context)
        {
            Initialize();
        }

        public RouteProgressBar(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Initialize();
        }

        public RouteProgressBar(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            Initialize();
        }
        private void Initialize()
        {
            // Every constructor calls this, inflating the route_progress_bar layout into this view
            // and keeping its baseLayout.
            Inflate(Context, Resource.Layout.route_progress_bar, this);
            baseLayout = FindViewById<LinearLayout>(Resource.Id.baseLayout);
        }
      

        protected override void DispatchDraw(Canvas canvas)
        {
            base.DispatchDraw(canvas);

            // Nothing is overlaid until both lists are set.
            if (Items == null || RoutePoints == null) return;

              
            Paint yellowFill = new Paint { AntiAlias = true, Color = Android.Graphics.Color.Rgb(255, 215, 0), Alpha=180};
            yellowFill.SetStyle(Paint.Style.FillAndStroke);

            Paint redFill = new Paint { AntiAlias = true, Color = Android.Graphics.Color.Rgb(255, 68, 68), Alpha = 180 };
            redFill.SetStyle(Paint.Style.FillAndStroke);
            
            //Calculate segments in pixels
            int widthOfView = canvas.Width;
            // Example: a 1080 pixel canvas over a route summing to 54, scaled by 1000 to 54000
            // meters, gives 0.02 pixels per meter.
            float pixelPerMeter = ((float)widthOfView / (float)(GetDistanceFromPointList(RoutePoints) * 1000));

            try
            {

                // Road work is drawn first so jams painted afterwards cover any overlap;
                // rectangles keep 2 pixels free at the top and bottom.
                foreach (var item in Items.Where(x => x.TrafficEvent == enumTrafficEvents.RoadWork))
                {
                    // Example at 0.02 pixels per meter: a segment starting 13500 meters along with
                    // Distance 2 starts at 270 pixels and is 40 pixels wide.
                    var distanceFromStartInMeters = GetDistanceFromPointList(RoutePoints, RoutePoints.First(), item.Coordinates.First()) * 1000;
                    var segmentDistanceInMeters = item.Distance * 1000;
                    var offsetStart = distanceFromStartInMeters * pixelPerMeter;
                    var offsetEnd = segmentDistanceInMeters * pixelPerMeter;
                    canvas.DrawRect((float)offsetStart, 2f, (float)offsetStart + (float)offsetEnd, canvas.Height - 2, yellowFill);
                }
                foreach (var item in Items.Where(x => x.TrafficEvent == enumTrafficEvents.TrafficJam))
                {
                    var distanceFromStartInMeters = GetDistanceFromPointList(RoutePoints, RoutePoints.First(), item.Coordinates.First()) * 1000;
                    var segmentDistanceInMeters = item.Distance * 1000;
                    var offsetStart = distanceFromStartInMeters * pixelPerMeter;
                    var offsetEnd = segmentDistanceInMeters * pixelPerMeter;
                    canvas.DrawRect((float)offsetStart, 2f, (float)offsetStart + (float)offsetEnd, canvas.Height - 2, redFill);
                }
               
            }
            catch (Exception e)
            {
                // Any failure while drawing, such as a segment with no coordinates, is reported to
                // Crashes and the remaining overlays for that draw are skipped.
                Crashes.TrackError(e);
            }
        }


        private double GetDistanceFromPointList(List<point_impl> points, point_impl startPoint, point_impl endPoint)
        {

            double distance = 0.0;
            // Start and end are found by exact coordinate equality. The result sums the steps from
            // the start index to the end index, and is 0 when the end comes before the start.
            var p1 = points.IndexOf(points.FirstOrDefault(x => x.latitude == startPoint.latitude && x.longitude == startPoint.longitude));
            var p2 = points.IndexOf(points.FirstOrDefault(x => x.latitude == endPoint.latitude && x.longitude == endPoint.longitude));

            if (points != null && points.Count() > 1)
            {
                for (int i = p1; i < p2; i++)
                {
                    distance = distance + HaversineFormula.CalculateDistance(false, points[i].latitude, points[i].longitude, points[i + 1].latitude, points[i + 1].longitude);
                }
            }
            return distance;
        }

        private double GetDistanceFromPointList(List<point_impl> points)
        {

            double distance = 0.0;
            if (points != null && points.Count() > 1)
            {
                // Sums the distance of each consecutive pair of points; fewer than two points give
                // 0.
                for (int i = 0; i < (points.Count - 1); i++)
                {
                    distance = distance + HaversineFormula.CalculateDistance(false, points[i].latitude, points[i].longitude, points[i + 1].latitude, points[i + 1].longitude);
                }
            }
            return distance;
        }

    }
}
