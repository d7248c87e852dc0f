/*
 * Shows a route item from the shared main view model on a Google map and lets the user edit its
 * waypoints. Lifecycle overrides forward to the embedded MapView: OnStart requests the map,
 * OnMapReady hooks map events and chooses the first camera view, and OnResume/OnPause attach and
 * detach view-model events and bindings. drawAllSegment rebuilds all markers and polylines from
 * the selected ItemRoute whenever its segments, waypoints or route change. Long-clicks drop a
 * temporary marker and reverse-geocode it. Marker clicks either select a traffic segment or open a
 * popup whose menus insert, move or remove waypoints, and those edits trigger a redraw through the
 * collection-changed handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using Google.Android.Material.FloatingActionButton;
using Traffic_Assistant.Model;
using GalaSoft.MvvmLight.Helpers;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Newtonsoft.Json;
using Traffic_Assistant.Resources.layout;
using Android.Gms.Location;
using Color = Android.Graphics.Color;
using Android.Animation;
using Android.Views.Animations;
using Microsoft.AppCenter.Crashes;
using Traffic_Assistant.ViewModel;
using Android.Gms.Maps.Utils.UI;
using SkiaSharp;
using GalaSoft.MvvmLight.Command;

namespace Traffic_Assistant.Fragments
{
    public class MapFragmentRoute : AndroidX.Fragment.App.Fragment, IOnMapReadyCallback
    {
        /// <summary>
        /// Shared scratch state for the most recent long-click or GPS fix: point, zoom and geocoded
        /// address. The long-click geocode callback and the marker popup both read it.
        /// </summary>
        private NewSegmentParam newSegmentParam = new NewSegmentParam();
        /// <summary>
        /// Segment markers added by drawAllSegment, each tagged with its TrafficEvent as an int.
        /// drawAllSegment empties it at the start of every rebuild.
        /// </summary>
        private ObservableCollection<Marker> displayedMarkers = new ObservableCollection<Marker>();
        private bool animatedRouteVisible = false;
        /// <summary>
        /// Holds an animator with no values until drawAllSegment builds one sized to the route's
        /// point count.
        /// </summary>
        ValueAnimator myRouteAnimator = ValueAnimator.OfInt(new int[] { });
        /// <summary>
        /// Segment polylines added as a side effect of generateMarker. They are removed in several
        /// places (redraw, map click, marker selection) so only the current set stays on the map.
        /// </summary>
        private List<Polyline> polylines = new List<Polyline>();
        /// <summary>
        /// Copy of the base route's points that the sweep animation slices on every frame.
        /// </summary>
        private List<LatLng> pointsTmp = new List<LatLng>();
        /// <summary>
        /// Set after the first location fix has centred the camera, so later fixes do not move it
        /// again.
        /// </summary>
        private bool centerBasePosition = false;
        private List<Binding> bindings = new List<Binding> { };
        /// <summary>
        /// Request code passed with every fine-location permission request. Nothing here assigns
        /// it, so it keeps the int default.
        /// </summary>
        private int MY_PERMISSIONS_REQUEST_FINELOCATION;
        PopupWindow popupWindow = new PopupWindow();

        /// <summary>
        /// Temporary marker placed by a long-click. It is removed on redraw, on map click, on a
        /// gesture camera move or on the next long-click.
        /// </summary>
        private Marker addMarker;

        /// <summary>
        /// myRoute is the base route line. myRouteAnimated is the second line that the animator
        /// grows over it.
        /// </summary>
        Polyline myRoute, myRouteAnimated;
        /// <summary>
        /// Line for the segment chosen by a marker click. A map click or another selection replaces
        /// it.
        /// </summary>
        Polyline selectedPolyline;

        FloatingActionButton updateButton;

        private MapView _mapView;
        private GoogleMap _map;

        private MapMenuRoute mapMenu;
        private RouteMenu routeMenu;
        private MapEventList mapEventList;
        /// <summary>
        /// The ItemRoute whose Waypoints collection currently holds our handler. Keeping it lets
        /// the handler be removed from that same collection even after Vm.SelectedItem has changed.
        /// </summary>
        private ItemRoute subscribedItem;

        public MainViewModel Vm => App.Locator.Main;

        public BaseItem SelectedItem { get; set; }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Initialises the Maps SDK before the MapView is created in OnCreateView.
            Android.Gms.Maps.MapsInitializer.Initialize(Activity);
        }

        /// <summary>
        /// Arguments start as an empty Bundle, so in OnCreateView the reads fall back to false and
        /// 0 unless a caller fills them in.
        /// </summary>
        public static MapFragmentRoute NewInstance() => new MapFragmentRoute { Arguments = new Bundle() };

        /// <summary>
        /// When true, the next accurate, fresh location fix becomes a new segment. See
        /// _map_MyLocationChange.
        /// </summary>
        private bool updateMyPosition = false;
        /// <summary>
        /// A middle point of 0,0 means "none given". OnMapReady only zooms to it when both values
        /// are non-zero.
        /// </summary>
        private float middlePoint_lat = 0f, middlePoint_lon = 0f;
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Flushes queued fragment transactions when this fragment is not yet attached.
            if (!IsAdded)
            {
                Activity.SupportFragmentManager.ExecutePendingTransactions();
            }

            (this.Activity as AppCompatActivity).SupportActionBar.Title = string.IsNullOrEmpty(Vm.SelectedItem.Name) ? Resources.GetString(Resource.String.NewRoute) : Vm.SelectedItem.Name;

            // Inflated without a parent; the fragment manager attaches the returned view.
            View view = inflater.Inflate(Resource.Layout.map_fragment_route, null);

            updateButton = view.FindViewById<FloatingActionButton>(Resource.Id.calculate_route);
            // The calculate button is shown only when the route has both a valid start point and a
            // valid finish point. The same rule is repeated in Waypoints_CollectionChanged.
            updateButton.Visibility = (Vm.SelectedItem as ItemRoute).Waypoints.Any(x => x.PointType == enumWaypoints.StartPoint && x.IsValid) && (Vm.SelectedItem as ItemRoute).Waypoints.Any(x => x.PointType == enumWaypoints.FinishPoint && x.IsValid)
                ? ViewStates.Visible
                : ViewStates.Gone;

            // Recalculates the route from the current waypoints. The selected segment is reset
            // first so no stale segment stays shown. The redraw comes later through
            // Vm.ItemUpdated, which is hooked to RouteUpdatedEvent in OnResume.
            updateButton.Click += (sender, e) =>
            {
                routeMenu.HideMenu();
                Vm.ActualSegment = new SegmentRoutingData();
                Vm.UpdateRouteCommand.Execute(new NewRouteParam { Points = (Vm.SelectedItem as ItemRoute).Waypoints });
            };

            _mapView = view.FindViewById<MapView>(Resource.Id.mapView);
            // The MapView needs the saved state forwarded to it, matching OnSaveInstanceState
            // below.
            _mapView.OnCreate(savedInstanceState);

            mapMenu = view.FindViewById<MapMenuRoute>(Resource.Id.menu_map);
            routeMenu = view.FindViewById<RouteMenu>(Resource.Id.menu_route);
            mapEventList = view.FindViewById<MapEventList>(Resource.Id.event_list);

            var arg = Arguments;
            if (arg != null)
            {
                // Optional arguments: a flag to create a segment at the user's position, and a
                // point to centre on in OnMapReady.
                updateMyPosition = arg.GetBoolean("UpdateOnMyPosition");
                middlePoint_lat = arg.GetFloat("MiddlePoint_lat");
                middlePoint_lon = arg.GetFloat("MiddlePoint_lon");
            }

            return view;
        }

        /// <summary>
        /// Runs after the view model reports that the item changed. It redraws everything and then
        /// fits the camera to the new route.
        /// </summary>
        void RouteUpdatedEvent(object sender, EventArgs e)
        {
            drawAllSegment();

            zoomToItem();
        }

        /// <summary>
        /// Handles any waypoint edit: it re-checks the calculate button and redraws. Only an Add,
        /// which the start/waypoint/finish menu items raise through Insert or Add, also pans to the
        /// new point at zoom 14. Moves and removals just redraw.
        /// </summary>
        void Waypoints_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            updateButton.Visibility = (Vm.SelectedItem as ItemRoute).Waypoints.Any(x => x.PointType == enumWaypoints.StartPoint && x.IsValid) && (Vm.SelectedItem as ItemRoute).Waypoints.Any(x => x.PointType == enumWaypoints.FinishPoint && x.IsValid)
                ? ViewStates.Visible
                : ViewStates.Gone;

            drawAllSegment();

            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Only the first new item is used. Each menu action adds a single waypoint.
                zoomToPosition((e.NewItems[0] as Waypoint).Point.latitude, (e.NewItems[0] as Waypoint).Point.longitude);
            }
        }

        private void Vm_SelectedSegmentUpdated(object sender, EventArgs e)
        {
            drawAllSegment();
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            drawAllSegment();
        }

        /// <summary>
        /// OnStart comes after OnCreateView, so the View that SetUpMapIfNeeded searches already
        /// exists.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();
            _mapView.OnStart();
            InitializeMapAndHandlers();
        }

        private void InitializeMapAndHandlers()
        {
            SetUpMapIfNeeded();
        }

        /// <summary>
        /// Long-click sequence: drop any earlier temporary marker, place a new one anchored at its
        /// bottom centre, start reverse geocoding in the background, record the point and zoom,
        /// then open the marker popup. If the map is zoomed out it opens only after the camera has
        /// moved in.
        /// </summary>
        private void _map_MapLongClick(object sender, GoogleMap.MapLongClickEventArgs e)
        {
            if (addMarker != null)
            {
                addMarker.Remove();
                addMarker = null;
            }
            // Clears the previous selection and address so the popup starts without stale data.
            Vm.ActualSegment = new SegmentRoutingData();
            newSegmentParam.Address = null;

            #region GEOLOCATION

            MarkerOptions mark = new MarkerOptions();
            mark.SetPosition(e.Point);
            // Anchor at the bottom centre so the pin's tip sits on the pressed point.
            mark.Anchor(0.5f, 1);

            addMarker = _map.AddMarker(mark);

            Geocoder geocoder = new Geocoder(this.Context);
            IList<Address> results = null;
            // Geocoding runs off the UI thread. Only a single result is requested.
            Task.Run(async () =>
            {
                SegmentAddress address = new SegmentAddress();
                try
                {
                    results = await geocoder.GetFromLocationAsync(e.Point.Latitude, e.Point.Longitude, 1);

                    // Missing fields become empty strings when no result comes back. If the call
                    // throws, the address stays a default SegmentAddress.
                    address = new SegmentAddress { Locality = results?.Count > 0 ? results[0].Locality : string.Empty, SubLocality = results?.Count > 0 ? results[0].SubLocality : string.Empty, Thoroughfare = results?.Count > 0 ? results[0].Thoroughfare : string.Empty, PostalCode = results?.Count > 0 ? results[0].PostalCode : string.Empty };
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }

                // Applied on the UI thread because ActualSegment drives bound views.
                // newSegmentParam.Point is assigned below during this same UI-thread handler, so
                // it is always set by the time this runs.
                Activity.RunOnUiThread(() =>
                {
                    // Drops a late result if the user has long-clicked somewhere else since this
                    // lookup started, so an address never lands on the wrong point.
                    if (!newSegmentParam.Point.Equals(e.Point))
                    {
                        return;
                    }
                    newSegmentParam.Address = address;
                    Vm.ActualSegment.Address = newSegmentParam.Address;
                });
            });

            // Zoom and point are stored for the view model's segment commands.
            newSegmentParam.MapZoom = this._map.CameraPosition.Zoom;
            newSegmentParam.Point = new LatLng(e.Point.Latitude, e.Point.Longitude);

            // Below zoom 14 the camera first animates to zoom 16 over 300 ms. The popup opens only
            // when that animation finishes. If it is cancelled, for example by a gesture, no popup
            // appears.
            if (_map.CameraPosition.Zoom < 14)
            {
                CameraUpdate cameraPosition = CameraUpdateFactory.NewLatLngZoom(e.Point, 16);
                _map.AnimateCamera(cameraPosition, 300, new MyCancelableCallback(new Action(() =>
                {

                }), new Action(() =>
                {
                    // The marker field is read when the animation ends. If a gesture has already
                    // removed it, the sender is null and _map_MarkerClick returns at once.
                    _map_MarkerClick(addMarker, new GoogleMap.MarkerClickEventArgs(false, addMarker));
                })));
            }
            else
            {
                _map_MarkerClick(addMarker, new GoogleMap.MarkerClickEventArgs(false, addMarker));
            }

            #endregion
        }

        /// <summary>
        /// Rebuilds the whole overlay from the selected ItemRoute: it clears the map, stops any
        /// sweep animation, adds segment markers and polylines, then valid waypoint markers, then
        /// the route line with an optional sweep. Map.Clear also wipes the temporary long-click
        /// marker, so its field is dropped too.
        /// </summary>
        private void drawAllSegment()
        {
            // Nothing can be drawn before OnMapReady has set the map.
            if (_map == null)
            {
                return;
            }
            _map.Clear();
            displayedMarkers.Clear();
            if (myRoute != null)
            {
                myRoute.Remove();
                myRoute = null;
            }
            if (myRouteAnimated != null)
            {
                myRouteAnimator.Pause();
                // Handlers are removed before the line is removed, so no update touches a polyline
                // that has been deleted.
                myRouteAnimator.AnimationEnd -= MyRouteAnimator_AnimationEnd;
                myRouteAnimator.Update -= MyRouteAnimator_Update;
                myRouteAnimated.Remove();
                myRouteAnimated = null;
            }

            if (polylines != null && polylines.Count > 0)
            {
                polylines.ForEach(x => { x.Remove(); });
                polylines.Clear();
            }

            if (addMarker != null)
            {
                addMarker.Remove();
                addMarker = null;
            }

            // Segments are visited by descending TrafficEvent value. generateMarker skips any
            // segment that shares a Distance with a lower-valued event, so only the lowest-valued
            // event at each distance gets a marker.
            foreach (SegmentRoutingData item in (Vm.SelectedItem as ItemRoute).Items.OrderByDescending(x => (int)x.TrafficEvent))
            {
                MarkerOptions mark = generateMarker(item);
                if (mark is not null)
                {
                    Marker flowSegmentMarker = _map.AddMarker(mark);
                    // Tag keeps the event code on the map marker.
                    flowSegmentMarker.Tag = ((int)item.TrafficEvent);

                    displayedMarkers.Add(flowSegmentMarker);
                }
            }

            foreach (Waypoint item in (Vm.SelectedItem as ItemRoute).Waypoints)
            {
                // Invalid waypoints get no marker. They still count in zoomToItem and in the popup
                // lookups.
                if(!item.IsValid)
                    continue;

                MarkerOptions markOpt = generateWaypointMarker(item);
                if (markOpt is not null)
                {
                    _map.AddMarker(markOpt);
                }
            }

            // Animation is used only for routes with 11 to 499 points. For example, 10 points or
            // 500 points give a static blue line, while 200 points give an orange base with a blue
            // sweep.
            animatedRouteVisible = !((Vm.SelectedItem as ItemRoute).RoutePoints.Count >= 500 || (Vm.SelectedItem as ItemRoute).RoutePoints.Count <= 10);

            // Argument order is points, width, z-index, colour. The base line is drawn at z 1 and
            // the sweep at z 2, so the sweep stays on top.
            PolylineOptions route = generateRoutePolyline((Vm.SelectedItem as ItemRoute).RoutePoints, 15f, 1f, animatedRouteVisible ? ContextCompat.GetColor(Activity, Resource.Color.orange_label) : ContextCompat.GetColor(Activity, Resource.Color.blue_button));
            PolylineOptions route2 = generateRoutePolyline((Vm.SelectedItem as ItemRoute).RoutePoints, 15f, 2f, ContextCompat.GetColor(Activity, Resource.Color.blue_button));
            // Both options are null when the route has no points, so no route line is added.
            if (route is not null && route2 is not null)
            {
                myRoute = _map.AddPolyline(route);

                if (animatedRouteVisible)
                {
                    this.animatedRouteVisible = true;
                    // Animated line swiped over route.
                    myRouteAnimated = _map.AddPolyline(route2);
                    // A separate copy is kept because the animated line's own Points are replaced
                    // on every frame.
                    pointsTmp = new List<LatLng>(myRoute.Points);
                    // Counts from 0 to the point count linearly over 1000 ms. With 200 points, a
                    // frame at 500 ms shows the first 100.
                    myRouteAnimator = ValueAnimator.OfInt(0, myRoute.Points.Count);
                    myRouteAnimator.SetDuration(1000);
                    myRouteAnimator.SetInterpolator(new LinearInterpolator());
                    myRouteAnimator.Update += MyRouteAnimator_Update;
                    myRouteAnimator.AnimationEnd += MyRouteAnimator_AnimationEnd;
                    myRouteAnimator.Start();
                }
                else
                    this.animatedRouteVisible = false;
            }
        }

        /// <summary>
        /// Loops the sweep: each 1 s run is followed by a 2 s pause and then a restart.
        /// </summary>
        private async void MyRouteAnimator_AnimationEnd(object sender, EventArgs e)
        {
            await Task.Delay(2000);

            myRouteAnimator.Start();
        }

        private void MyRouteAnimator_Update(object sender, ValueAnimator.AnimatorUpdateEventArgs e)
        {
            // The animated value never goes above the list count, so GetRange(0, value) stays in
            // bounds. A value of 0 gives an empty line.
            List<LatLng> subPoints = pointsTmp.GetRange(0, (int)e.Animation.AnimatedValue);

            myRouteAnimated.Points = subPoints;
        }

        /// <summary>
        /// Fits the camera to the box around a segment's coordinates with 32 px padding, animated
        /// over 300 ms.
        /// </summary>
        private void zoomToSegment(flowSegmentData segment)
        {
            LatLng southwest = new LatLng(segment.coordinates.Min(x => x.latitude), segment.coordinates.Min(x => x.longitude));
            LatLng northeast = new LatLng(segment.coordinates.Max(x => x.latitude), segment.coordinates.Max(x => x.longitude));

            CameraUpdate cameraPosition = CameraUpdateFactory.NewLatLngBounds(new LatLngBounds(southwest, northeast), 32);
            _map.AnimateCamera(cameraPosition, 300, new MyCancelableCallback(new Action(() =>
            {

            }), new Action(() =>
            {

            })));
        }
        /// <summary>
        /// Fits the camera to the calculated route if there is one. Otherwise it uses the box
        /// around all waypoints, with 40 px padding. With no route points and no waypoints the
        /// camera is left alone.
        /// </summary>
        private void zoomToItem()
        {
            if (_map == null)
            {
                return;
            }
            if ((Vm.SelectedItem as ItemRoute).RoutePoints.Count > 0)
            {
                LatLng southwest = new LatLng((Vm.SelectedItem as ItemRoute).RoutePoints.Min(x => x.latitude), (Vm.SelectedItem as ItemRoute).RoutePoints.Min(x => x.longitude));
                LatLng northeast = new LatLng((Vm.SelectedItem as ItemRoute).RoutePoints.Max(x => x.latitude), (Vm.SelectedItem as ItemRoute).RoutePoints.Max(x => x.longitude));

                CameraUpdate cameraPosition = CameraUpdateFactory.NewLatLngBounds(new LatLngBounds(southwest, northeast), 40);
                _map.AnimateCamera(cameraPosition, 300, new MyCancelableCallback(new Action(() =>
                {

                }), new Action(() =>
                {

                })));
            }
            else if ((Vm.SelectedItem as ItemRoute).Waypoints.Count > 0)
            {
                LatLng southwest = new LatLng((Vm.SelectedItem as ItemRoute).Waypoints.Min(x => x.Point.latitude), (Vm.SelectedItem as ItemRoute).Waypoints.Min(x => x.Point.longitude));
                LatLng northeast = new LatLng((Vm.SelectedItem as ItemRoute).Waypoints.Max(x => x.Point.latitude), (Vm.SelectedItem as ItemRoute).Waypoints.Max(x => x.Point.longitude));

                CameraUpdate cameraPosition = CameraUpdateFactory.NewLatLngBounds(new LatLngBounds(southwest, northeast), 40);
                _map.AnimateCamera(cameraPosition, 300, new MyCancelableCallback(new Action(() =>
                {

                }), new Action(() =>
                {

                })));
            }
        }
        /// <summary>
        /// Centres on the middle point passed in Arguments at zoom 14, with no tilt and no bearing.
        /// </summary>
        private void zoomToIndex()
        {
            CameraUpdate cameraPosition = CameraUpdateFactory.NewCameraPosition(new CameraPosition(new LatLng(middlePoint_lat, middlePoint_lon), 14, 0, 0));
            _map.AnimateCamera(cameraPosition, 300, new MyCancelableCallback(new Action(() =>
            {

            }), new Action(() =>
            {

            })));
        }

        /// <summary>
        /// Pans to a point at zoom 14 using the default animation.
        /// </summary>
        private void zoomToPosition(double lat, double lon)
        {
            CameraPosition cameraPosition = new CameraPosition.Builder().Target(new LatLng(lat, lon)).Zoom(14).Build();

            _map.AnimateCamera(CameraUpdateFactory.NewCameraPosition(cameraPosition));
        }

        /// <summary>
        /// Builds a clickable polyline from model points; it returns null for an empty list.
        /// Clickable lines are what make _map_PolylineClick fire.
        /// </summary>
        private PolylineOptions generateRoutePolyline(List<point_impl> tmpPoints, float polylineWidth, float zIndex, int color)
        {
            if (tmpPoints.Count == 0)
            {
                return null;
            }

            PolylineOptions polyline = new PolylineOptions();
            polyline.Clickable(true);
            polyline.InvokeColor(color);
            polyline.InvokeWidth(polylineWidth);
            polyline.InvokeZIndex(zIndex);
            foreach (point_impl item in tmpPoints)
            {
                polyline.Add(new LatLng(item.latitude, item.longitude));
            }

            return polyline;
        }
        /// <summary>
        /// Builds a polyline for one traffic segment, coloured by event: dark red for TrafficJam,
        /// red for RoadWork or Accident, and blue for anything else. It returns null when the
        /// segment has no coordinates.
        /// </summary>
        private PolylineOptions generatePolyline(SegmentRoutingData flowSegment)
        {
            if (flowSegment.Coordinates is null)
            {
                return null;
            }

            int polylineColor = 0;
            float polylineWidth = 3f;
            switch (flowSegment.TrafficEvent)
            {
                case enumTrafficEvents.TrafficJam:
                    polylineColor = ContextCompat.GetColor(Activity, Resource.Color.dark_red);
                    polylineWidth = 4f;
                    break;
                case enumTrafficEvents.RoadWork:
                case enumTrafficEvents.Accident:
                    polylineColor = ContextCompat.GetColor(Activity, Resource.Color.red_button);
                    break;
                default:
                    polylineColor = ContextCompat.GetColor(Activity, Resource.Color.blue_button);
                    break;
            }

            #region POLYLINE

            // The value held in polylineWidth goes into the z-index argument. Segment lines are
            // drawn 10 wide at z 3, or at z 4 for TrafficJam, which places them above both route
            // lines.
            return generateRoutePolyline(flowSegment.Coordinates.ToList(), 10f, polylineWidth, polylineColor);

            #endregion
        }
        /// <summary>
        /// Builds the speed marker for a segment and returns null when it should not be shown. As a
        /// side effect, for TrafficJam, RoadWork and NarrowLines it adds the segment polyline
        /// straight to the map and to polylines, before any marker exists.
        /// </summary>
        private MarkerOptions generateMarker(SegmentRoutingData flowSegment)
        {
            if (flowSegment.Coordinates is null)
            {
                return null;
            }

            //If have smaller traffic event - not display
            if ((Vm.SelectedItem as ItemRoute).Items.Any(x => x.Distance == flowSegment.Distance && (int)x.TrafficEvent < (int)flowSegment.TrafficEvent))
            {
                return null;
            }

            if (flowSegment.TrafficEvent == enumTrafficEvents.TrafficJam || flowSegment.TrafficEvent == enumTrafficEvents.RoadWork || flowSegment.TrafficEvent == enumTrafficEvents.NarrowLines)
            {
                PolylineOptions polyline = generatePolyline(flowSegment);
                if (polyline is not null)
                {
                    polylines.Add(_map.AddPolyline(polyline));
                }
            }

            #region MARKER

            MarkerOptions mark = new MarkerOptions();
            // A segment with an empty coordinate array gets no marker and falls through to return
            // null.
            if (flowSegment.Coordinates.Length > 0)
            {
                // The marker sits on the middle coordinate, index Length / 2. With 5 coordinates
                // that is index 2; with 4 coordinates it is also index 2.
                mark.SetPosition(new LatLng(flowSegment.Coordinates[flowSegment.Coordinates.Length / 2].latitude, flowSegment.Coordinates[flowSegment.Coordinates.Length / 2].longitude));

                // Each branch sets an event-specific bubble background. The left content padding
                // equals the drawable's intrinsic width, which pushes the speed text to the right
                // of the pictured symbol; the other sides get 8 px.
                IconGenerator iconFactory = new IconGenerator(Context);
                if (flowSegment.TrafficEvent == enumTrafficEvents.Jam)
                {
                    iconFactory.SetBackground(ContextCompat.GetDrawable(Context, Resource.Drawable.speed_bubble_2));
                    int markerPadding = ContextCompat.GetDrawable(Context, Resource.Drawable.speed_bubble_2).IntrinsicWidth;
                    iconFactory.SetContentPadding(markerPadding, 8, 8, 8);
                }
                else if (flowSegment.TrafficEvent == enumTrafficEvents.TrafficJam)
                {
                    iconFactory.SetBackground(ContextCompat.GetDrawable(Context, Resource.Drawable.speed_bubble_3));
                    int markerPadding = ContextCompat.GetDrawable(Context, Resource.Drawable.speed_bubble_3).IntrinsicWidth;
                    iconFactory.SetContentPadding(markerPadding, 8, 8, 8);
                }
                else if (flowSegment.TrafficEvent == enumTrafficEvents.Accident)
                {
                    iconFactory.SetBackground(ContextCompat.GetDrawable(Context, Resource.Drawable.accident_1));
                    int markerPadding = ContextCompat.GetDrawable(Context, Resource.Drawable.accident_1).IntrinsicWidth;
                    iconFactory.SetContentPadding(markerPadding, 8, 8, 8);
                }
                else if (flowSegment.TrafficEvent == enumTrafficEvents.RoadWork)
                {
                    iconFactory.SetBackground(ContextCompat.GetDrawable(Context, Resource.Drawable.roadwork_1));
                    int markerPadding = ContextCompat.GetDrawable(Context, Resource.Drawable.roadwork_1).IntrinsicWidth;
                    iconFactory.SetContentPadding(markerPadding, 8, 8, 8);
                }
                else if (flowSegment.TrafficEvent == enumTrafficEvents.NarrowLines)
                {
                    iconFactory.SetBackground(ContextCompat.GetDrawable(Context, Resource.Drawable.narrow_lines_1));
                    int markerPadding = ContextCompat.GetDrawable(Context, Resource.Drawable.narrow_lines_1).IntrinsicWidth;
                    iconFactory.SetContentPadding(markerPadding, 8, 8, 8);
                }
                else if (flowSegment.TrafficEvent == enumTrafficEvents.SlipperyRoad || flowSegment.TrafficEvent == enumTrafficEvents.Aquaplaning)
                {
                    iconFactory.SetBackground(ContextCompat.GetDrawable(Context, Resource.Drawable.slippery_road_1));
                    int markerPadding = ContextCompat.GetDrawable(Context, Resource.Drawable.slippery_road_1).IntrinsicWidth;
                    iconFactory.SetContentPadding(markerPadding, 8, 8, 8);
                }
                else if (flowSegment.TrafficEvent == enumTrafficEvents.Precipitation)
                {
                    iconFactory.SetBackground(ContextCompat.GetDrawable(Context, Resource.Drawable.rain_1));
                    int markerPadding = ContextCompat.GetDrawable(Context, Resource.Drawable.rain_1).IntrinsicWidth;
                    iconFactory.SetContentPadding(markerPadding, 8, 8, 8);
                }
                else
                {
                    iconFactory.SetBackground(ContextCompat.GetDrawable(Context, Resource.Drawable.speed_bubble_1));
                    int markerPadding = ContextCompat.GetDrawable(Context, Resource.Drawable.speed_bubble_1).IntrinsicWidth;
                    iconFactory.SetContentPadding(markerPadding, 8, 8, 8);
                }

                // The label is the current speed. When the unitSelector setting is "mi" it is
                // converted and rounded to whole miles per hour; otherwise the raw value is shown
                // with km/h. The title repeats the same text.
                mark.SetIcon(BitmapDescriptorFactory.FromBitmap(iconFactory.MakeIcon(Settings.LoadValueString("unitSelector") == "mi" ? Math.Round(ConvertDistance.ConvertKilometersToMiles(flowSegment.CurrentSpeed), 0).ToString() + "mph" : flowSegment.CurrentSpeed.ToString() + "km/h")));

                mark.SetTitle(Settings.LoadValueString("unitSelector") == "mi" ? Math.Round(ConvertDistance.ConvertKilometersToMiles(flowSegment.CurrentSpeed), 0).ToString() + "mph" : flowSegment.CurrentSpeed.ToString() + "km/h");

                // Centred anchor and z-index 5 keep speed bubbles on their point and above
                // waypoint markers, which use the default z.
                mark.Anchor(0.5f, 0.5f);
                mark.InvokeZIndex(5);

                return mark;
            }
            #endregion

            return null;
        }
        /// <summary>
        /// Builds a pin for a waypoint, titled with the start or finish string. Intermediate
        /// waypoints get an empty title. Errors are reported to App Center and give null, which
        /// drawAllSegment skips.
        /// </summary>
        private MarkerOptions generateWaypointMarker(Waypoint waypoint)
        {
            #region MARKER

            try
            {
                MarkerOptions mark = new MarkerOptions();
                string txt = string.Empty;
                switch (waypoint.PointType)
                {
                    case enumWaypoints.StartPoint:
                        txt = Resources.GetString(Resource.String.Itinerary_Point_Start);
                        break;

                    case enumWaypoints.FinishPoint:
                        txt = Resources.GetString(Resource.String.Itinerary_Point_Finish);
                        break;
                }
                mark.SetTitle(txt);
                mark.SetPosition(new LatLng(waypoint.Point.latitude, waypoint.Point.longitude));
                mark.Anchor(0.5f, 1);

                return mark;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            #endregion

            return null;
        }

        /// <summary>
        /// Reacts to location fixes, but only while both location permissions are granted. The
        /// first fix centres the map at zoom 13 when no item is selected. While updateMyPosition is
        /// set, a fix turns into a new segment once.
        /// </summary>
        private async void _map_MyLocationChange(object sender, GoogleMap.MyLocationChangeEventArgs e)
        {
            if (ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.AccessFineLocation) == Permission.Granted && ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.AccessCoarseLocation) == Permission.Granted)
            {
                if (!centerBasePosition && App.Locator.Main.SelectedItem == null)
                {
                    CameraUpdate center = CameraUpdateFactory.NewLatLng(new LatLng(e.Location.Latitude, e.Location.Longitude));
                    CameraUpdate zoom = CameraUpdateFactory.ZoomTo(13);

                    _map.MoveCamera(center);
                    _map.AnimateCamera(zoom);

                    centerBasePosition = true;
                }
                if (updateMyPosition)
                {
                    // Location.Time is milliseconds since the Unix epoch, so this is the fix's
                    // age. A fix older than 5000 ms, for example 6 s, is ignored.
                    if ((Int64)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds - e.Location.Time > 5000)
                        return;

                    // Fixes with accuracy worse than 10 m are ignored. The handler waits for a
                    // better one.
                    if (e.Location.Accuracy > 10f)
                    {
                        return;
                    }

                    try
                    {
                        Geocoder geocoder = new Geocoder(this.Context);
                        IList<Address> results = null;

                        results = await geocoder.GetFromLocationAsync(e.Location.Latitude, e.Location.Longitude, 1);

                        // The point, zoom and address are stored before NewSegmentCommand runs, so
                        // the command receives a complete newSegmentParam.
                        newSegmentParam.MapZoom = this._map.CameraPosition.Zoom;
                        newSegmentParam.Point = new LatLng(e.Location.Latitude, e.Location.Longitude);

                        newSegmentParam.Address = new SegmentAddress { Locality = results is not null && results.Count > 0 ? results[0].Locality : string.Empty, SubLocality = results is not null && results.Count > 0 ? results[0].SubLocality : string.Empty, Thoroughfare = results is not null && results.Count > 0 ? results[0].Thoroughfare : string.Empty, PostalCode = results is not null && results.Count > 0 ? results[0].PostalCode : string.Empty };
                        Vm.ActualSegment.Address = newSegmentParam.Address;
                        Vm.NewSegmentCommand.Execute(newSegmentParam);
                        // Cleared only after a successful command, so a failure is reported and
                        // the next good fix tries again.
                        this.updateMyPosition = false;
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Stops the sweep animation, unhooks every map event and drops the map so that
        /// SetUpMapIfNeeded will request a new one. It then detaches menus, bindings and view-model
        /// events. Removing a delegate that OnPause already removed has no effect in C#.
        /// </summary>
        public override void OnDestroyView()
        {
            base.OnDestroyView();

            if (myRouteAnimated != null)
            {
                myRouteAnimator.Pause();
                myRouteAnimator.AnimationEnd -= MyRouteAnimator_AnimationEnd;
                myRouteAnimator.Update -= MyRouteAnimator_Update;
                myRouteAnimated.Remove();
                myRouteAnimated = null;
            }
            if (_map != null)
            {
                _map.MapClick -= _map_MapClick;
                _map.CameraMoveStarted -= _map_CameraMoveStarted;
                _map.MapLongClick -= _map_MapLongClick;
                _map.MyLocationChange -= _map_MyLocationChange;
                _map.MarkerClick -= _map_MarkerClick;
                _map.PolylineClick -= _map_PolylineClick;
            }
            _map = null;
            _mapView.OnDestroy();

            mapMenu.DetachBinding();
            routeMenu.DetachBinding();

            bindings.ForEach(x => { x.Detach(); });

            Vm.SelectedSegmentUpdated -= Vm_SelectedSegmentUpdated;

            (Vm.SelectedItem as ItemRoute).Waypoints.CollectionChanged -= Waypoints_CollectionChanged;

            Vm.ItemUpdated -= RouteUpdatedEvent;
        }

        public override void OnResume()
        {
            base.OnResume();
            _mapView.OnResume();
            Vm.PropertyChanged += Vm_PropertyChanged;
            Vm.SelectedSegmentUpdated += Vm_SelectedSegmentUpdated;

            // Remembers which item got the handler, so OnPause and Vm_PropertyChanged unhook that
            // same collection.
            subscribedItem = Vm.SelectedItem as ItemRoute;
            subscribedItem.Waypoints.CollectionChanged += Waypoints_CollectionChanged;

            Vm.ItemUpdated += RouteUpdatedEvent;

            routeMenu.AttachBinding();

            // One-way binding from the selected segment in the view model to the event list. It is
            // stored so OnPause can detach it.
            var bind = this.SetBinding(() => App.Locator.Main.ActualSegment, () => mapEventList.SelectedSegment).ConvertSourceToTarget(selectedSegment => (SegmentRoutingData)selectedSegment);
            bindings.Add(bind);
        }

        /// <summary>
        /// Moves the waypoint handler to the new item's Waypoints when the selected item changes,
        /// so edits to the old item no longer redraw this map.
        /// </summary>
        private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Vm.SelectedItem))
            {
                subscribedItem.Waypoints.CollectionChanged -= Waypoints_CollectionChanged;
                subscribedItem = Vm.SelectedItem as ItemRoute;
                subscribedItem.Waypoints.CollectionChanged += Waypoints_CollectionChanged;
            }
        }

        public override void OnPause()
        {
            base.OnPause();
            _mapView.OnPause();
            Vm.PropertyChanged -= Vm_PropertyChanged;
            Vm.SelectedSegmentUpdated -= Vm_SelectedSegmentUpdated;

            subscribedItem.Waypoints.CollectionChanged -= Waypoints_CollectionChanged;

            Vm.ItemUpdated -= RouteUpdatedEvent;

            routeMenu.DetachBinding();
            // Bindings are detached and the list is cleared, so each OnResume adds exactly one
            // fresh binding.
            bindings.ForEach(x => { x.Detach(); });
            bindings.Clear();
        }

        public override void OnStop()
        {
            base.OnStop();
            _mapView.OnStop();
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // Null-conditional because state can be saved before the view exists.
            _mapView?.OnSaveInstanceState(outState);
        }

        public override void OnLowMemory()
        {
            base.OnLowMemory();
            _mapView.OnLowMemory();
        }

        /// <summary>
        /// Requests the map only while none is held. OnStart calls this every time, but once
        /// OnMapReady has set _map nothing happens until OnDestroyView nulls it again.
        /// </summary>
        private void SetUpMapIfNeeded()
        {
            if (_map == null)
            {
                MapView mapFragment = View.FindViewById<MapView>(Resource.Id.mapView);
                mapFragment.GetMapAsync(this);
            }
        }

        /// <summary>
        /// Called by GetMapAsync. It hooks click, long-click, camera and marker/polyline events and
        /// installs the custom info window. It then picks the first view: the passed middle point,
        /// else the route or its waypoints, else the last known location at zoom 16.
        /// </summary>
        public async void OnMapReady(GoogleMap map)
        {
            _map = map;

            if (_map is not null)
            {
                _map.TrafficEnabled = false;
                _map.MapClick += _map_MapClick;
                _map.MapLongClick += _map_MapLongClick;
                _map.CameraMoveStarted += _map_CameraMoveStarted;
                if (ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.AccessFineLocation) == Permission.Granted && ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.AccessCoarseLocation) == Permission.Granted)
                {
                    _map.MyLocationEnabled = true;
                    _map.MyLocationChange += _map_MyLocationChange;
                }
                else
                {
                    // Without permission, the location layer and MyLocationChange stay off for
                    // this map instance. SuppressInitialization is set on the view model while the
                    // permission request is pending.
                    ActivityCompat.RequestPermissions(Activity, new string[] { Android.Manifest.Permission.AccessFineLocation }, MY_PERMISSIONS_REQUEST_FINELOCATION);
                    App.Locator.Main.SuppressInitialization = true;
                }

                _map.MarkerClick += _map_MarkerClick;
                _map.PolylineClick += _map_PolylineClick;

                _map.SetInfoWindowAdapter(new CustomInfoWindows(LayoutInflater.From(Context)));
            }

            // Both coordinates must be non-zero. A middle point with latitude 0 and a non-zero
            // longitude falls through to the next branches.
            if (middlePoint_lat != 0f && middlePoint_lon != 0f)
            {
                drawAllSegment();
                zoomToIndex();
            }
            else if ((Vm.SelectedItem as ItemRoute).Items.Count > 0 || (Vm.SelectedItem as ItemRoute).Waypoints.Count > 0)
            {
                drawAllSegment();
                zoomToItem();
            }
            else if (ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.AccessFineLocation) == Permission.Granted && ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.AccessCoarseLocation) == Permission.Granted)
            {
                // The last known location may be null, for example on a device with no recent fix.
                // In that case the camera stays where it is.
                var location = await LocationServices.GetFusedLocationProviderClient(Activity).GetLastLocationAsync();
                if (location is not null)
                {
                    CameraUpdate cameraPosition = CameraUpdateFactory.NewLatLngZoom(new LatLng(location.Latitude, location.Longitude), 16);
                    _map.AnimateCamera(cameraPosition, 300, new MyCancelableCallback(new Action(() =>
                    {

                    }), new Action(() =>
                    {

                    })));
                }
            }

            // Shows the hint on adding segments until the FirstLaunchPassed setting is true.
            if (!Settings.LoadValueBool("FirstLaunchPassed", false))
            {
                Toast.MakeText(Activity, Resource.String.HowToAddSegment, ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Only a user gesture discards the temporary marker. Camera moves started by code, such as
        /// the zoom-in after a long-click, keep it.
        /// </summary>
        private void _map_CameraMoveStarted(object sender, GoogleMap.CameraMoveStartedEventArgs e)
        {
            if (addMarker != null && e.Reason == GoogleMap.OnCameraMoveStartedListener.ReasonGesture)
            {
                addMarker.Remove();
                addMarker = null;
            }
        }

        /// <summary>
        /// Clicking a route line hides the traffic layer, clears the selection and redraws. A
        /// clicked line with the same point count as the base route gets the base colour back,
        /// which the full redraw then rebuilds anyway.
        /// </summary>
        private void _map_PolylineClick(object sender, GoogleMap.PolylineClickEventArgs e)
        {
            _map.TrafficEnabled = false;
            Vm.ActualSegment = new SegmentRoutingData();

            if (myRoute != null && e.Polyline.Points.Count == myRoute.Points.Count)
            {
                myRoute.Color = animatedRouteVisible ? ContextCompat.GetColor(Activity, Resource.Color.orange_label) : ContextCompat.GetColor(Activity, Resource.Color.blue_button);
            }

            drawAllSegment();
        }

        /// <summary>
        /// A map click switches to the live traffic layer and clears the selection: the route turns
        /// red, the sweep is hidden (its animator keeps running), and the temporary marker and all
        /// segment lines are removed.
        /// </summary>
        private void _map_MapClick(object sender, GoogleMap.MapClickEventArgs e)
        {
            _map.TrafficEnabled = true;
            routeMenu.HideMenu();
            Vm.ActualSegment = new SegmentRoutingData();

            if (myRoute != null)
            {
                myRoute.Color = ContextCompat.GetColor(Activity, Resource.Color.red_button);
            }
            if (myRouteAnimated != null)
            {
                myRouteAnimated.Visible = false;
            }

            if (addMarker != null)
            {
                addMarker.Remove();
                addMarker = null;
            }

            if (selectedPolyline != null)
            {
                selectedPolyline.Remove();
                selectedPolyline = null;
            }

            if (polylines != null && polylines.Count > 0)
            {
                polylines.ForEach(x => { x.Remove(); });
                polylines.Clear();
            }
        }

        /// <summary>
        /// Dims the activity behind a popup that is already showing. The popup's root window view
        /// sits one level higher when a background is set, and one more level higher on Android M
        /// and later. Its window layout params get the DimBehind flag at 40 % dim. It must run
        /// after the popup is shown, when that root view carries window layout parameters.
        /// </summary>
        public static void dimBehind(PopupWindow popupWindow)
        {
            View container;

            if (popupWindow.Background == null)
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                {
                    container = (View)popupWindow.ContentView.Parent;
                }
                else
                    container = popupWindow.ContentView;
            }
            else
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                {
                    container = (View)popupWindow.ContentView.Parent.Parent;
                }
                else
                    container = (View)popupWindow.ContentView.Parent;
            }

            IWindowManager wm = popupWindow.ContentView.Context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
            WindowManagerLayoutParams p = (WindowManagerLayoutParams)container.LayoutParameters;
            p.Flags |= WindowManagerFlags.DimBehind;
            p.DimAmount = 0.4f;
            wm.UpdateViewLayout(container, p);
        }
        /// <summary>
        /// Handles marker clicks in two ways. A traffic segment marker selects that segment and
        /// highlights its line, with no popup. Any other marker opens a popup menu: for the
        /// temporary marker it offers to add a start, waypoint or finish there, and for a waypoint
        /// pin it offers move and delete actions.
        /// </summary>
        private void _map_MarkerClick(object sender, GoogleMap.MarkerClickEventArgs e)
        {
            // A null sender comes from the long-click zoom callback after the temporary marker was
            // already removed.
            if (sender is null)
                return;

            routeMenu.HideMenu();

            if (!e.Marker.Equals(addMarker))
            {
                _map.TrafficEnabled = false;
            }

            // A segment is matched when its MiddlePoint equals the marker position exactly.
            // Waypoint pins and the temporary marker match nothing here.
            var item = (Vm.SelectedItem as ItemRoute).Items.Where(x => x.MiddlePoint.latitude == e.Marker.Position.Latitude && x.MiddlePoint.longitude == e.Marker.Position.Longitude).FirstOrDefault();
            if (item != null)
            {
                // Clicking the already selected segment changes nothing. Both paths return without
                // opening the popup.
                if (!Vm.ActualSegment.Equals(item))
                {
                    Vm.ActualSegment = item;

                    #region POLYLINE

                    // The previous highlight line is removed here and replaced below. The segment
                    // lines from drawAllSegment are cleared so that only the chosen segment stays
                    // highlighted.
                    if (selectedPolyline != null)
                    {
                        selectedPolyline.Remove();
                    }

                    if (polylines != null && polylines.Count > 0)
                    {
                        polylines.ForEach(x => { x.Remove(); });
                        polylines.Clear();
                    }

                    PolylineOptions polylineOpt = generatePolyline(item);

                    if (polylineOpt is not null)
                    {
                        selectedPolyline = _map.AddPolyline(polylineOpt);
                    }

                    #endregion

                    if (myRoute != null)
                    {
                        myRoute.Color = ContextCompat.GetColor(Activity, Resource.Color.red_button);
                    }
                    if (myRouteAnimated != null)
                    {
                        myRouteAnimated.Visible = false;
                    }
                }
                return;
            }
            else
            {
                // The popup works on a fresh selection. Its address comes from the long-click
                // geocode for the temporary marker, or from the waypoint at the marker's position;
                // it is null if neither matches.
                Vm.ActualSegment = new SegmentRoutingData
                {
                    Address = e.Marker.Equals(addMarker) ? newSegmentParam.Address : (Vm.SelectedItem as ItemRoute).Waypoints.FirstOrDefault(x => x.Point.latitude == e.Marker.Position.Latitude && x.Point.longitude == e.Marker.Position.Longitude)?.WaypointAddress
                };
            }

            Projection projection = _map.Projection;
            // The marker's screen position places the popup. The action bar height is added below
            // because the position is measured inside the map view.
            Android.Graphics.Point markerScreenPosition = projection.ToScreenLocation(e.Marker.Position);

            View view = LayoutInflater.Inflate(Resource.Layout.marker_menu, null);

            popupWindow = new PopupWindow(view, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent) { OutsideTouchable = true };

            // A 1x1 transparent bitmap gives the popup a non-null background, which also decides
            // which branch dimBehind takes.
            popupWindow.SetBackgroundDrawable(new BitmapDrawable(Context.Resources, Bitmap.CreateBitmap(1, 1, Bitmap.Config.Argb8888)));
            // Closing the popup in any way clears the selection. The menu handlers below therefore
            // read Vm.ActualSegment.Address before they call Dismiss.
            popupWindow.DismissEvent += (_sender, _e) =>
            {
                Vm.ActualSegment = new SegmentRoutingData();
            };

            RoundButton startAdd = view.FindViewById<RoundButton>(Resource.Id.button_add_start);
            startAdd.Visibility = e.Marker.Equals(addMarker) ? ViewStates.Visible : ViewStates.Gone;

            var waypointMenu = view.FindViewById<View>(Resource.Id.button_menu);
            waypointMenu.Visibility = !e.Marker.Equals(addMarker) ? ViewStates.Visible : ViewStates.Gone;
            RoundButton waypointMenu_Down = view.FindViewById<RoundButton>(Resource.Id.button_down);
            RoundButton waypointMenu_Up = view.FindViewById<RoundButton>(Resource.Id.button_up);

            // Only intermediate waypoints can be reordered. Start and finish pins never match this
            // lookup.
            Waypoint waypoint = (Vm.SelectedItem as ItemRoute).Waypoints.Where(x => x.Point.latitude == e.Marker.Position.Latitude && x.Point.longitude == e.Marker.Position.Longitude && x.PointType == enumWaypoints.Waypoint).FirstOrDefault();
            if (waypoint != null)
            {
                // Up and down visibility is set only when there are at least two intermediate
                // waypoints. With [start, w1, w2, w3, finish], w1 (index 1) can only go down, w3
                // (index 3, not below 5 - 2) can only go up, and w2 can go either way.
                if ((Vm.SelectedItem as ItemRoute).Waypoints.Where(x => x.PointType == enumWaypoints.Waypoint).Count() > 1)
                {
                    int idx = (Vm.SelectedItem as ItemRoute).Waypoints.IndexOf(waypoint);
                    waypointMenu_Down.Visibility = idx < (Vm.SelectedItem as ItemRoute).Waypoints.Count - 2 ? ViewStates.Visible : ViewStates.Gone;
                    waypointMenu_Up.Visibility = idx > 1 ? ViewStates.Visible : ViewStates.Gone;
                }
            }

            // Moving raises a Move change, which redraws without zooming. The toast shows the new
            // index, which equals the stop number when the start is at index 0.
            waypointMenu_Down.Click += (_sender, _e) => 
            { 
                if(waypoint != null)
                {
                    int idx = (Vm.SelectedItem as ItemRoute).Waypoints.IndexOf(waypoint);
                    (Vm.SelectedItem as ItemRoute).Waypoints.Move(idx, idx + 1);
                    Toast.MakeText(Activity, $"{Resources.GetString(Resource.String.Stop_Add)} {idx + 1}.", ToastLength.Long).Show();
                    popupWindow.Dismiss();
                }
            };
            waypointMenu_Up.Click += (_sender, _e) => 
            { 
                if(waypoint != null)
                {
                    int idx = (Vm.SelectedItem as ItemRoute).Waypoints.IndexOf(waypoint);
                    (Vm.SelectedItem as ItemRoute).Waypoints.Move(idx, idx - 1);
                    Toast.MakeText(Activity, $"{Resources.GetString(Resource.String.Stop_Add)} {idx - 1}.", ToastLength.Long).Show();
                    popupWindow.Dismiss();
                }
            };

            // The popup must be showing before dimBehind can reach its window layout parameters.
            popupWindow.ShowAtLocation(_mapView, GravityFlags.NoGravity, markerScreenPosition.X, markerScreenPosition.Y + (this.Activity as AppCompatActivity).SupportActionBar.Height);
            dimBehind(popupWindow);

            // The add button opens a PopupMenu anchored to a 1x1 transparent view placed at the
            // marker's screen position inside the MapView. That view is removed when the menu
            // closes.
            startAdd.Click += (_sender, _e) =>
            {
                View button = new View(this.Context);
                button.LayoutParameters = new ViewGroup.LayoutParams(1, 1);
                button.Background = new ColorDrawable(Color.Transparent);
                _mapView.AddView(button);
                button.SetX(markerScreenPosition.X);
                button.SetY(markerScreenPosition.Y);

                PopupMenu popup = new PopupMenu(Activity, button, GravityFlags.Center);
                popup.Inflate(Resource.Menu.popup_menu_marker);
                popup.Show();
                popup.DismissEvent += (__sender, __e) =>
                {
                    if (button is not null)
                    {
                        _mapView.RemoveView(button);
                    }
                };

                popup.MenuItemClick += (s1, arg1) =>
                {
                    // Use-GPS start: the start comes from the current location. The location is
                    // fetched off the UI thread, and the start is then updated and shown on the UI
                    // thread. Without permission it requests it instead and leaves the start
                    // unchanged.
                    if (arg1.Item.ItemId == Resource.Id.menu_set_gps)
                    {
                        (Vm.SelectedItem as ItemRoute).StartFromGPS = true;
                        if (ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.AccessFineLocation) == Permission.Granted && ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.AccessCoarseLocation) == Permission.Granted)
                        {
                            Task.Run(async () =>
                            {
                                Location myLocation = await Vm.GetLocation();
                                if (myLocation != null)
                                {
                                    Activity.RunOnUiThread(() =>
                                    {
                                        (Vm.SelectedItem as ItemRoute).UpdateStartPosition(myLocation, true);
                                        zoomToPosition(myLocation.Latitude, myLocation.Longitude);
                                    });
                                }
                            });
                        }
                        else
                        {
                            ActivityCompat.RequestPermissions(Activity, new string[] { Android.Manifest.Permission.AccessFineLocation }, MY_PERMISSIONS_REQUEST_FINELOCATION);
                            App.Locator.Main.SuppressInitialization = true;
                        }
                    }
                    // Set start: any existing start is replaced by a new one inserted at index 0,
                    // which keeps the start first. Manual start also turns GPS start off.
                    if (arg1.Item.ItemId == Resource.Id.menu_set_start)
                    {
                        Waypoint start = (Vm.SelectedItem as ItemRoute).Waypoints.FirstOrDefault(x => x.PointType == enumWaypoints.StartPoint);
                        if (start != null)
                        {
                            (Vm.SelectedItem as ItemRoute).Waypoints.Remove(start);
                        }
                        (Vm.SelectedItem as ItemRoute).Waypoints.Insert(0, new Waypoint { PointType = enumWaypoints.StartPoint, Point = new point_impl { latitude = (float)e.Marker.Position.Latitude, longitude = (float)e.Marker.Position.Longitude }, WaypointAddress = Vm.ActualSegment.Address });
                        (Vm.SelectedItem as ItemRoute).StartFromGPS = false;
                    }
                    // Set waypoint: the new waypoint goes just before the finish if there is one,
                    // otherwise at the end. For example, [start, finish] with count 2 inserts at
                    // index 1.
                    if (arg1.Item.ItemId == Resource.Id.menu_set_waypoint)
                    {
                        (Vm.SelectedItem as ItemRoute).Waypoints.Insert((Vm.SelectedItem as ItemRoute).Waypoints.Any(x => x.PointType == enumWaypoints.FinishPoint) ? (Vm.SelectedItem as ItemRoute).Waypoints.Count - 1 : (Vm.SelectedItem as ItemRoute).Waypoints.Count, new Waypoint { PointType = enumWaypoints.Waypoint, Point = new point_impl { latitude = (float)e.Marker.Position.Latitude, longitude = (float)e.Marker.Position.Longitude }, WaypointAddress = Vm.ActualSegment.Address });
                    }
                    // Set finish: any existing finish is replaced by a new one appended at the
                    // end, which keeps the finish last. Coordinates are stored as float because
                    // point_impl holds floats.
                    if (arg1.Item.ItemId == Resource.Id.menu_set_finish)
                    {
                        Waypoint finish = (Vm.SelectedItem as ItemRoute).Waypoints.FirstOrDefault(x => x.PointType == enumWaypoints.FinishPoint);
                        if (finish != null)
                        {
                            (Vm.SelectedItem as ItemRoute).Waypoints.Remove(finish);
                        }
                        (Vm.SelectedItem as ItemRoute).Waypoints.Add(new Waypoint { PointType = enumWaypoints.FinishPoint, Point = new point_impl { latitude = (float)e.Marker.Position.Latitude, longitude = (float)e.Marker.Position.Longitude }, WaypointAddress = Vm.ActualSegment.Address });
                    }

                    // Dismissing resets the selection through DismissEvent, after the address
                    // above has already been copied into the waypoint.
                    popupWindow.Dismiss();
                };
            };

            // Deletes the first waypoint whose float coordinates match the marker. Removal raises
            // a Remove change, which redraws without zooming.
            waypointMenu.Click += (_sender, _e) =>
            {
                if ((Vm.SelectedItem as ItemRoute).Waypoints.Any(x => x.Point.latitude == (float)e.Marker.Position.Latitude && x.Point.longitude == (float)e.Marker.Position.Longitude))
                {
                    (Vm.SelectedItem as ItemRoute).Waypoints.Remove((Vm.SelectedItem as ItemRoute).Waypoints.FirstOrDefault(x => x.Point.latitude == (float)e.Marker.Position.Latitude && x.Point.longitude == (float)e.Marker.Position.Longitude));
                }
                popupWindow.Dismiss();
            };
        }

        /// <summary>
        /// Adapts two .NET actions to the Maps camera-animation callback. It derives from
        /// Java.Lang.Object so it can implement the Java interface. Either handler may be null, in
        /// which case that event is ignored.
        /// </summary>
        private class MyCancelableCallback : Java.Lang.Object, GoogleMap.ICancelableCallback
        {
            public MyCancelableCallback(Action cancelHandler, Action finishHandler)
            {
                CancelHandler = cancelHandler;
                FinishHandler = finishHandler;
            }

            public Action CancelHandler { get; private set; }

            public Action FinishHandler { get; private set; }

            public void OnCancel()
            {
                // Runs when a camera animation is interrupted, for example by a user gesture or a
                // newer animation.
                CancelHandler?.Invoke();
            }

            public void OnFinish()
            {
                // Runs when a camera animation completes. The long-click flow uses this to open
                // the marker popup.
                FinishHandler?.Invoke();
            }
        }
    }
}
