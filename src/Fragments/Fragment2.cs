/*
 * Shows a Google map of the view model's traffic segments, drawn as speed-colored polylines with
 * speed-label markers, and lets the user place points that become new or updated segments. OnStart
 * asks for the map through GetMapAsync. OnMapReady then wires the map events and picks the first
 * camera: a passed middle point, the selected item's segments, or the last known location.
 * OnResume and OnPause attach and detach view-model listeners, and the collection and
 * segment-updated listeners redraw the whole map through drawAllSegment. A long press drops a
 * temporary marker, looks up its address in the background, and opens a popup whose buttons run
 * the view model's segment commands with the shared newSegmentParam.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Views;
using Java.Lang;
using Traffic_Assistant.ViewModel;
using Android.Widget;
using Android.Graphics.Drawables;
using Android.Gms.Maps;
using Android.Content.PM;
using Google.Android.Material.FloatingActionButton;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.AppCompat.App;
using Traffic_Assistant.Model;
using Android.Gms.Maps.Model;
using Android.Gms.Maps.Utils.UI;
using Android.Graphics;
using Traffic_Assistant.Model.GeocodingResponse;
using System.Threading;
using Android.Gms.Location;
using Android.Locations;
using System.Collections.Specialized;
using System.Threading.Tasks;
using System.ComponentModel;
using Android.Net;
using Android.Runtime;

namespace Traffic_Assistant.Fragments
{
    /// <summary>
    /// Implements IOnMapReadyCallback so that GetMapAsync can hand the finished GoogleMap back to
    /// OnMapReady.
    /// </summary>
    public class Fragment2 : AndroidX.Fragment.App.Fragment, IOnMapReadyCallback
    {
        /// <summary>
        /// Shared main view model from the app locator. The selected item, the segment collections,
        /// NewSegmentFlag and every segment command used here come from it.
        /// </summary>
        public MainViewModel Vm => App.Locator.Main;
        /// <summary>
        /// Set once the camera has been centered on a first location fix, so that later fixes do
        /// not move the camera again.
        /// </summary>
        private bool centerBasePosition;

        /// <summary>
        /// Never assigned, so it keeps its default of 0 and is passed as the request code of both
        /// location permission requests.
        /// </summary>
        int MY_PERMISSIONS_REQUEST_FINELOCATION;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            actualPolylines = new List<Polyline>();
            actualMarkers = new List<Marker>();          
        }
        
        /// <summary>
        /// Temporary marker placed by a long press. At most one exists; a map click, a new long
        /// press and every redraw remove it and reset this to null.
        /// </summary>
        Marker addMarker;

        /// <summary>
        /// Hosts the map. Every lifecycle call (create, start, resume, pause, stop, destroy, save
        /// state, low memory) must be forwarded to it, as the overrides below do.
        /// </summary>
        MapView _mapView;
        /// <summary>
        /// Null until OnMapReady runs and again after OnDestroyView, so drawAllSegment and
        /// SetUpMapIfNeeded test it.
        /// </summary>
        GoogleMap _map;
        MapMenu mapMenu;
        /// <summary>
        /// The item whose Items collection currently has Items_CollectionChanged attached. It is
        /// kept so the handler can be detached from that same instance after Vm.SelectedItem has
        /// moved on.
        /// </summary>
        ItemSegment subscribedItem;


        List<Polyline> actualPolylines = new List<Polyline>();
        List<Marker> actualMarkers = new List<Marker>();
        /// <summary>
        /// Point, zoom and address of the segment being created. The long press, the location
        /// handler and the confirm button all write to it, and NewSegmentCommand or
        /// UpdateSegmentCommand receives it.
        /// </summary>
        private NewSegmentParam newSegmentParam = new NewSegmentParam();
        PopupWindow popupWindow = new PopupWindow();
        /// <summary>
        /// Read from the arguments. When true, the first recent and accurate location fix creates a
        /// segment at the user's position, and then the flag is cleared.
        /// </summary>
        private bool updateMyPosition;
        /// <summary>
        /// Middle point from the arguments. OnMapReady treats it as present only when both
        /// coordinates are non-zero.
        /// </summary>
        private float middlePoint_lat;
        private float middlePoint_lon;
        /// <summary>
        /// Gives the fragment an empty Bundle so that OnCreateView's argument reads succeed with
        /// defaults (false and 0f) until the caller adds values.
        /// </summary>
        public static Fragment2 NewInstance()
        {
            var fragment = new Fragment2 { Arguments = new Bundle() };
            return fragment;
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            if (!IsAdded)
                FragmentManager.ExecutePendingTransactions();

            (Activity as AppCompatActivity).SupportActionBar.Title = string.IsNullOrEmpty(Vm.SelectedItem.Name) ? Resources.GetString(Resource.String.lblMap) : Vm.SelectedItem?.Name;
            var view = inflater.Inflate(Resource.Layout.fragment2_map, null);
            _mapView = view.FindViewById<MapView>(Resource.Id.map);
            // MapView needs its OnCreate, with the saved state, forwarded before the map can be
            // requested from it.
            _mapView.OnCreate(savedInstanceState);
            mapMenu = view.FindViewById<MapMenu>(Resource.Id.map_menu);
            var arguments = this.Arguments;
            // Missing keys return false and 0f, so a caller that sets nothing gets no position
            // update and a (0,0) middle point, which OnMapReady ignores.
            if (arguments != null)
            {
                updateMyPosition = arguments.GetBoolean("UpdateOnMyPosition");
                middlePoint_lat = arguments.GetFloat("MiddlePoint_lat");
                middlePoint_lon = arguments.GetFloat("MiddlePoint_lon");
            }
            return view;
        }

        /// <summary>
        /// Redraws everything when the view model reports a segment update, since drawAllSegment
        /// rebuilds all shapes from Vm.AllSegments.
        /// </summary>
        private void Vm_SelectedSegmentChanged(object sender, EventArgs e)
        {

            drawAllSegment();

        }

        /// <summary>
        /// Redraws the map and, on an add, zooms to the first added segment. zoomToSegment takes
        /// the minimum and maximum of its Coordinates, so that segment must have coordinates.
        /// </summary>
        private void TmpSegments_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {

            drawAllSegment();

            if (e.Action == NotifyCollectionChangedAction.Add)
                zoomToSegment((SegmentFlowData)e.NewItems[0]);
        }
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {

            drawAllSegment();
        }
        /// <summary>
        /// MapsInitializer must run before the factories used here (CameraUpdateFactory,
        /// BitmapDescriptorFactory) are called.
        /// </summary>
        public override void OnActivityCreated(Bundle p0)
        {
            base.OnActivityCreated(p0);
            MapsInitializer.Initialize(Activity);
        }
        public override void OnStart()
        {
            base.OnStart();
            _mapView.OnStart();
            // Runs on every start, but SetUpMapIfNeeded only requests a map while _map is null,
            // which is after the first creation or after OnDestroyView.
            InitializeMapAndHandlers();
        }
        private void InitializeMapAndHandlers()
        {
            SetUpMapIfNeeded();

        }
        /// <summary>
        /// Long press: replaces the temporary marker, resets ActualSegment, starts an address
        /// lookup, records the point and zoom, then opens the segment popup by calling the marker
        /// click handler with the new marker.
        /// </summary>
        private void _map_MapLongClick(object sender, GoogleMap.MapLongClickEventArgs e)
        {
            if (addMarker != null)
            {
                addMarker.Remove();
                addMarker = null;
            }

            Vm.ActualSegment = new SegmentFlowData();

            var markerOptions = new MarkerOptions();
            markerOptions.SetPosition(e.Point);
            markerOptions.Anchor(0.5f, 1f);

            addMarker = _map.AddMarker(markerOptions);


            Geocoder geocoder = new Geocoder(Context);

            // The network lookup runs off the UI thread; the result is applied back on the UI
            // thread through RunOnUiThread.
            Task.Run(async () =>
            {
                GeocodeResponse geoCode = null;
                Model.SegmentAddress address = new Model.SegmentAddress();
                try
                {
                    var cancelationTokenSource = new CancellationTokenSource();
                    // The lookup is cancelled after 5 seconds. A timeout, like any other failure,
                    // lands in the empty catch and leaves an empty SegmentAddress.
                    cancelationTokenSource.CancelAfter(new TimeSpan(0, 0, 5));
                    geoCode = await Geocoding.GeocodingLatLng(new LatLng(e.Point.Latitude, e.Point.Longitude), cancelationTokenSource.Token);

                    // Takes the first component of the first result. RoadNumber stays empty when
                    // the long and short names match: long "A1" and short "A1" give "", while long
                    // "Autostrada A1" and short "A1" give "A1".
                    address = new Model.SegmentAddress
                    {
                        Thoroughfare = geoCode?.result[0]?.address_component[0]?.long_name.Value,
                        RoadNumber = (geoCode?.result[0]?.address_component[0]?.long_name.Value == geoCode?.result[0]?.address_component[0]?.short_name.Value) ? string.Empty : geoCode?.result[0]?.address_component[0]?.short_name.Value
                    };
                }
                catch
                {
                }
                // RunOnUiThread posts from the background thread, so this runs only after the
                // long-press handler has returned and set newSegmentParam.Point.
                Activity.RunOnUiThread(() =>
                {
                    // Drops the result when a later long press or location fix has replaced the
                    // point, so a slow lookup cannot give a newer point a stale address.
                    if (!newSegmentParam.Point.Equals(e.Point))
                    {
                        return;
                    }
                    newSegmentParam.Address = address;
                    (Vm.ActualSegment as SegmentFlowData).Address = newSegmentParam.Address;
                });
            });

            // The point is copied into a new LatLng; the check at the end of the lookup compares
            // against it by coordinates.
            newSegmentParam.MapZoom = _map.CameraPosition.Zoom;
            newSegmentParam.Point = new LatLng(e.Point.Latitude, e.Point.Longitude);
            
            // Below zoom 14 the camera animates to zoom 16 over 300 ms, and the popup opens only
            // when the animation finishes, so its screen position comes from the final camera. If
            // the animation is cancelled, no popup opens.
            if (_map.CameraPosition.Zoom < 14f)
            {
                CameraUpdate cameraUpdate = CameraUpdateFactory.NewLatLngZoom(e.Point, 16f);
                _map.AnimateCamera(cameraUpdate,300, new MyCancelableCallback(() => { }, () =>
                {
                    _map_MarkerClick(addMarker, new GoogleMap.MarkerClickEventArgs(false, addMarker));

                }));

            }
            else _map_MarkerClick(addMarker, new GoogleMap.MarkerClickEventArgs(false, addMarker));

        }

        /// <summary>
        /// Rebuilds the map from Vm.AllSegments: clears every shape, drops the temporary marker,
        /// then adds one polyline and one speed marker per segment that has coordinates. Does
        /// nothing before the map is ready.
        /// </summary>
        private void drawAllSegment()
        {
            if (_map == null)
            {
                return;
            }
            _map.Clear();


            actualPolylines.Clear();
            actualMarkers.Clear();
            if (addMarker != null)
            {
                addMarker.Remove();
                addMarker = null;
            }

            List<point_impl> tmpPoints = new List<point_impl>();

            foreach (SegmentFlowData segment in Vm.AllSegments)
            {
                var polylineOptions = generatPolyline(segment, tmpPoints);
                if (polylineOptions != null)
                {
                    _map.AddPolyline(polylineOptions);
                }
                var markerOptions = generateMarker(segment);
                if (markerOptions != null) _map.AddMarker(markerOptions);
            }
        }
        /// <summary>
        /// Builds the bounding box of the segment's coordinates and animates to it with 32 px
        /// padding.
        /// </summary>
        private void zoomToSegment(SegmentFlowData segment)
        {
            var southWest = new LatLng(segment.Coordinates.Min(x => x.latitude), segment.Coordinates.Min(x => x.longitude));
            var northEast = new LatLng(segment.Coordinates.Max(x => x.latitude), segment.Coordinates.Max(x => x.longitude));

            CameraUpdate bounds = CameraUpdateFactory.NewLatLngBounds(new LatLngBounds(southWest, northEast), 32);
            _map.AnimateCamera(bounds, 300, new MyCancelableCallback(() => { }, () => { }));
        }
        /// <summary>
        /// Fits the camera to every point of the pending TmpSegments plus the selected item's
        /// segments. SelectedItem must be an ItemSegment here. With no points the camera does not
        /// move.
        /// </summary>
        private void zoomToItem()
        {
            List<point_impl> tmpPoints = new List<point_impl>();

            Vm.TmpSegments.ToList().ForEach(segment =>
            {
                segment.Coordinates.ToList().ForEach(point =>
                {
                    tmpPoints.Add(point);
                });
            });

            (Vm.SelectedItem as ItemSegment).Items.ToList().ForEach(segment =>
            {
                segment.Coordinates.ToList().ForEach(point =>
                {
                    tmpPoints.Add(point);
                });
            });

            if (tmpPoints.Count > 0)
            {
                // For example, points (45.1, 9.2) and (45.3, 9.0) give a south-west corner of
                // (45.1, 9.0) and a north-east corner of (45.3, 9.2).
                var southWest = new LatLng(tmpPoints.Min(x => x.latitude), tmpPoints.Min(x => x.longitude));
                var northEast = new LatLng(tmpPoints.Max(x => x.latitude), tmpPoints.Max(x => x.longitude));



                CameraUpdate bounds = CameraUpdateFactory.NewLatLngBounds(new LatLngBounds(southWest, northEast), 32);
                _map.AnimateCamera(bounds, 300, new MyCancelableCallback(() => { }, () => { }));
            }
        }

        /// <summary>
        /// Centers the camera on the passed middle point at zoom 14, with no tilt and no bearing.
        /// </summary>
        private void zoomToIndex()
        {
            CameraUpdate bounds = CameraUpdateFactory.NewCameraPosition(new CameraPosition(new LatLng(middlePoint_lat, middlePoint_lon), 14f, 0f,0f));
            _map.AnimateCamera(bounds, 300, new MyCancelableCallback(() => { }, () => { }));



        }


        /// <summary>
        /// Returns null when the segment has no coordinates. Otherwise returns a clickable 10-px
        /// line whose color Settings.SpeedColorHelper picks from free-flow versus current speed.
        /// Each point is also appended to tmpPoints when a list is given.
        /// </summary>
        PolylineOptions generatPolyline(SegmentFlowData flowSegment, List<point_impl> tmpPoints = null)
        {

            if (flowSegment.Coordinates == null) return null;


            var polylineOptions = new PolylineOptions();
            polylineOptions.Clickable(true);
            polylineOptions.InvokeColor(Settings.SpeedColorHelper(flowSegment.FreeFlowSpeed, flowSegment.CurrentSpeed));
            polylineOptions.InvokeWidth(10f);

            if (flowSegment.Coordinates != null)
            {
                foreach (var layer in flowSegment.Coordinates)
                {
                    polylineOptions.Add(new LatLng(layer.latitude, layer.longitude));
                    tmpPoints?.Add(layer);
                }
            }
            return polylineOptions;
        }

        /// <summary>
        /// Builds a label marker showing the segment's current speed, or returns null when there
        /// are no coordinates or the array is empty.
        /// </summary>
        MarkerOptions generateMarker(SegmentFlowData flowSegment)
        {
            if (flowSegment.Coordinates == null) return null;

            var item = new MarkerOptions();

            var iconGenerator = new IconGenerator(Context);

            if (flowSegment.Coordinates.Length > 0)
            {
                // Placed at index Length/2: five points give index 2 (the center), and four points
                // also give index 2 (the third point).
                item.SetPosition(new LatLng(flowSegment.Coordinates[flowSegment.Coordinates.Length / 2].latitude, flowSegment.Coordinates[flowSegment.Coordinates.Length / 2].longitude));
                if (flowSegment.TrafficEvent == enumTrafficEvents.TrafficJam)
                {
                    iconGenerator.SetBackground(ContextCompat.GetDrawable(Context, Resource.Drawable.TrafficJam_marker_bitmap));
                    // For traffic jams, the left padding equals the jam drawable's width, so the
                    // speed text is shifted past that width; other segments get 8 px on every
                    // side.
                    int iconPadding = ContextCompat.GetDrawable(Context, Resource.Drawable.TrafficJam_marker_bitmap).IntrinsicWidth;
                    iconGenerator.SetContentPadding(iconPadding, 8, 8, 8);

                }
                else
                {
                    iconGenerator.SetBackground(ContextCompat.GetDrawable(Context, Resource.Drawable.marker_bitmap));
                    iconGenerator.SetContentPadding(8, 8, 8, 8);
                }



                // With the "unitSelector" setting at "mi", the speed is converted and rounded to a
                // whole number with an "mph" suffix; any other value shows the raw speed with
                // "km/h".
                item.SetIcon(BitmapDescriptorFactory.FromBitmap(iconGenerator.MakeIcon(Settings.LoadValueString("unitSelector") == "mi" ? System.Math.Round(ConvertDistance.ConvertKilometersToMiles(flowSegment.CurrentSpeed), 0).ToString() + "mph" : flowSegment.CurrentSpeed.ToString()  + "km/h")));

                
                // Centers the label on the point. _map_MarkerClick finds a marker's segment by
                // comparing the marker position exactly with each segment's MiddlePoint.
                item.Anchor(0.5f, 0.5f);
                return item;
            }
            return null;
        }

        private void _map_MarkerDragEnd(object sender, GoogleMap.MarkerDragEndEventArgs e)
        {

        }

        private void _map_MarkerDragStart(object sender, GoogleMap.MarkerDragStartEventArgs e)
        {
        }

        /// <summary>
        /// Reacts only while both location permissions are granted. The first fix, when no item is
        /// selected, moves the camera there and zooms to 13 once. With updateMyPosition set, it
        /// turns a suitable fix into a new segment.
        /// </summary>
        private async void _map_MyLocationChange(object sender, GoogleMap.MyLocationChangeEventArgs e)
        {
            if (ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.AccessFineLocation) == Permission.Granted && ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.AccessCoarseLocation) == Permission.Granted)
            {
                if (!centerBasePosition && App.Locator.Main.SelectedItem == null)
                {
                    CameraUpdate cameraUpdate = CameraUpdateFactory.NewLatLng(new LatLng(e.Location.Latitude, e.Location.Longitude));
                    CameraUpdate zoomUpdate = CameraUpdateFactory.ZoomTo(13f);
                    _map.MoveCamera(cameraUpdate);
                    _map.AnimateCamera(zoomUpdate);
                    centerBasePosition = true;
                }

                if (updateMyPosition)
                {
                    // Location.Time is in milliseconds since the Unix epoch (UTC), so fixes older
                    // than 5 seconds are skipped; one taken 7000 ms ago is ignored.
                    if (((long)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds - e.Location.Time > 5000))
                    {
                        return;
                    }

                    // Skips fixes whose reported accuracy radius is above 10 meters.
                    if (e.Location.Accuracy > 10)
                    {
                        return;
                    }


                    try
                    {
                        IList<Address> result = null;
                        Geocoder geocoder = new Geocoder(Context);
                        // Asks the platform Geocoder for at most one address. With no result, each
                        // address field becomes an empty string.
                        result = await geocoder.GetFromLocationAsync(e.Location.Latitude, e.Location.Longitude, 1);

                        newSegmentParam.MapZoom = _map.CameraPosition.Zoom;
                        newSegmentParam.Point = new LatLng(e.Location.Latitude, e.Location.Longitude);
                        newSegmentParam.Address = new Model.SegmentAddress
                        {
                            Locality = (result != null && result.Count > 0) ? result[0].Locality : string.Empty,
                            SubLocality = (result != null && result.Count > 0) ? result[0].SubLocality : string.Empty,
                            Thoroughfare = (result != null && result.Count > 0) ? result[0].Thoroughfare : string.Empty,
                            PostalCode = (result != null && result.Count > 0) ? result[0].PostalCode : string.Empty
                        };

                        (Vm.ActualSegment as SegmentFlowData).Address = newSegmentParam.Address;

                        Vm.NewSegmentCommand.Execute(newSegmentParam);
                        // Cleared only after the command has run. If anything throws, the error is
                        // reported to App Center and the flag stays set, so the next suitable fix
                        // tries again.
                        updateMyPosition = false;
                    }
                    catch (System.Exception ex)
                    {
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                    }
                }                
            }
        }


        /// <summary>
        /// Detaches every map handler that OnMapReady attached and drops _map, so the next OnStart
        /// requests a fresh map. Then destroys the MapView and unbinds the map menu.
        /// </summary>
        public override void OnDestroyView()
        {
            base.OnDestroyView();
            if (_map != null)
            {
                _map.MapClick -= _map_MapClick;
                _map.MapLongClick -= _map_MapLongClick;
                _map.MyLocationChange -= _map_MyLocationChange;
                _map.MarkerDragStart -= _map_MarkerDragStart;
                _map.MarkerDragEnd -= _map_MarkerDragEnd;
                _map.MarkerClick -= _map_MarkerClick;
            }

            _map = null;
            _mapView.OnDestroy();
            mapMenu.DetachBinding();
        }

        /// <summary>
        /// Attaches the view-model listeners. OnPause detaches the same set; without that pairing,
        /// each resume would add another listener and cause extra redraws. SelectedItem must be an
        /// ItemSegment here.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            _mapView.OnResume();

            Vm.PropertyChanged += Vm_PropertyChanged;
            subscribedItem = Vm.SelectedItem as ItemSegment;
            subscribedItem.Items.CollectionChanged += Items_CollectionChanged;

            Vm.TmpSegments.CollectionChanged += TmpSegments_CollectionChanged;
            Vm.SelectedSegmentUpdated += Vm_SelectedSegmentChanged;
        }


        /// <summary>
        /// When SelectedItem changes, moves the Items listener to the new item. The stored
        /// subscribedItem is needed because Vm.SelectedItem already refers to the new item.
        /// </summary>
        private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedItem")
            {
                subscribedItem.Items.CollectionChanged -= Items_CollectionChanged;
                subscribedItem = Vm.SelectedItem as ItemSegment;
                subscribedItem.Items.CollectionChanged += Items_CollectionChanged;
            }
        }
        /// <summary>
        /// Mirrors OnResume, detaching the listeners from subscribedItem, which may differ from the
        /// item that was selected at resume.
        /// </summary>
        public override void OnPause()
        {
            base.OnPause();
            _mapView.OnPause();

            Vm.PropertyChanged -= Vm_PropertyChanged;
            subscribedItem.Items.CollectionChanged -= Items_CollectionChanged;

            Vm.TmpSegments.CollectionChanged -= TmpSegments_CollectionChanged;
            Vm.SelectedSegmentUpdated -= Vm_SelectedSegmentChanged;
        }

        public override void OnStop()
        {
            base.OnStop();
            _mapView.OnStop();
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            _mapView?.OnSaveInstanceState(outState);
        }

        public override void OnLowMemory()
        {
            base.OnLowMemory();
            _mapView.OnLowMemory();
        }
        /// <summary>
        /// Requests the map only when none is held. The result arrives later in OnMapReady, so _map
        /// stays null until then.
        /// </summary>
        private void SetUpMapIfNeeded()
        {
            if (_map == null)
            {
                var mapView = View.FindViewById<MapView>(Resource.Id.map);
                mapView.GetMapAsync(this);
            }
        }
        /// <summary>
        /// Stores the map, turns the traffic layer off and wires the handlers. My-location tracking
        /// is enabled only with both permissions; otherwise fine location is requested. Then picks
        /// the first camera and shows the map guide toast until the "FirstLaunchPassed" setting is
        /// true.
        /// </summary>
        public async void OnMapReady(GoogleMap map)
        {
            _map = map;

            if (_map != null)
            {
                _map.TrafficEnabled = false;
               
                _map.MapClick += _map_MapClick;
                _map.MapLongClick += _map_MapLongClick;
                if (ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.AccessFineLocation) == Permission.Granted && ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.AccessCoarseLocation) == Permission.Granted)
                {
                    _map.MyLocationEnabled = true;

                    _map.MyLocationChange += _map_MyLocationChange;
                }
                else
                    ActivityCompat.RequestPermissions(Activity, new string[] { Android.Manifest.Permission.AccessFineLocation }, MY_PERMISSIONS_REQUEST_FINELOCATION);

                _map.MarkerDragStart += _map_MarkerDragStart;
                _map.MarkerDragEnd += _map_MarkerDragEnd;
                _map.MarkerClick += _map_MarkerClick;
                _map.SetInfoWindowAdapter(new CustomInfoWindows(LayoutInflater.From(Context)));
            }
            // A middle point lying exactly on latitude 0 or longitude 0 counts as absent; for
            // example (0, 12.5) falls through to the next branch.
            if (middlePoint_lat != 0 && middlePoint_lon != 0)
            {
                drawAllSegment();
                zoomToIndex();
            }
            else
            if (((ItemSegment)Vm.SelectedItem).Items.Count > 0)
            {
               
                drawAllSegment();
                zoomToItem();
            }
            else
            {

                // With no middle point and no segments in the selected item, the camera goes to
                // the last known fused location at zoom 16, if there is one. Without permission,
                // it asks for permission and sets SuppressInitialization on the view model.
                if (ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.AccessFineLocation) == Permission.Granted && ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.AccessCoarseLocation) == Permission.Granted)
                {
                        
                    Android.Locations.Location location = await LocationServices.GetFusedLocationProviderClient(Activity).GetLastLocationAsync();
                    if (location != null)
                    {
                        CameraUpdate cameraUpdate = CameraUpdateFactory.NewLatLngZoom(new LatLng(location.Latitude, location.Longitude), 16f);
                        _map.AnimateCamera(cameraUpdate, 300, new MyCancelableCallback(() => { }, () => { }));
                    }
                }
                else
                {
                    ActivityCompat.RequestPermissions(Activity, new string[] { Android.Manifest.Permission.AccessFineLocation }, MY_PERMISSIONS_REQUEST_FINELOCATION);
                    App.Locator.Main.SuppressInitialization = true;
                }
            }
            if (!Settings.LoadValueBool("FirstLaunchPassed"))
            {
                Toast.MakeText(Activity, Resource.String.guide_map, ToastLength.Long).Show();
            }
        }
  

        /// <summary>
        /// A plain map click shows the traffic layer, clears ActualSegment and removes the
        /// temporary marker, which ends a pending long-press selection.
        /// </summary>
        private void _map_MapClick(object sender, GoogleMap.MapClickEventArgs e)
        {
            _map.TrafficEnabled = true;
            Vm.ActualSegment = new SegmentFlowData();

            if (addMarker != null)
            {
                addMarker.Remove();
                addMarker = null;
            }
        }

        /// <summary>
        /// Dims the screen behind a popup that is already showing by editing its window's layout
        /// params. The view holding those params sits one or two parents above the content,
        /// depending on whether a background is set and whether the API level is at least 23.
        /// </summary>
        public static void dimBehind(PopupWindow popupWindow)
        {
            View container = null;
            if (popupWindow.Background == null)
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                {
                    container = (View)popupWindow.ContentView.Parent;
                }
                else
                {
                    container = popupWindow.ContentView;
                }
            }
            else
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
                {
                    container = (View)popupWindow.ContentView.Parent.Parent;
                }
                else
                {
                    container = (View)popupWindow.ContentView.Parent;
                }
            }
            IWindowManager wm = popupWindow.ContentView.Context.GetSystemService("window").JavaCast<IWindowManager>();
            WindowManagerLayoutParams p = (WindowManagerLayoutParams)container.LayoutParameters;

            p.Flags |= WindowManagerFlags.DimBehind;
            p.DimAmount = 0.4f;
            // Only a view attached to a window has WindowManager layout params, so this must run
            // after ShowAtLocation, as _map_MarkerClick does.
            wm.UpdateViewLayout(container, p);
        }

        /// <summary>
        /// Returns at once when sender is null, which happens when the long-press path runs after a
        /// redraw has already removed the temporary marker. Clicking any other marker hides the
        /// traffic layer.
        /// </summary>
        private void _map_MarkerClick(object sender, GoogleMap.MarkerClickEventArgs e)
        {
            if (sender == null) return;


            if (!sender.Equals(addMarker))
                _map.TrafficEnabled = false;


            foreach (var tmpSeg in Vm.AllSegments)
            {

                // A segment marker is matched by exact position. The first click on a segment that
                // is not already ActualSegment selects it and returns; a click on the selected
                // segment, or any click while ActualSegment is null, goes on to the popup.
                if (tmpSeg.MiddlePoint.latitude == e.Marker.Position.Latitude && tmpSeg.MiddlePoint.longitude == e.Marker.Position.Longitude)
                {

                    if(Vm.ActualSegment != null)
                    if (!Vm.ActualSegment.Equals(tmpSeg))
                    {
                        Vm.ActualSegment = tmpSeg;
                        return;
                    }

                }

            }


            // Popup position is the marker's screen point. The action bar height is added because
            // ShowAtLocation measures from the window rather than from the map view.
            Point p = _map.Projection.ToScreenLocation(e.Marker.Position);

            // inflate the layout of the popup window
            View popupView = LayoutInflater.Inflate(Resource.Layout.view_popup_btt, null);
            popupWindow = new PopupWindow(popupView, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            popupWindow.OutsideTouchable = true;

            // A transparent 1x1 background lets OutsideTouchable dismiss the popup on an outside
            // touch. It also makes dimBehind take its background branch.
            popupWindow.SetBackgroundDrawable(new BitmapDrawable(Context.Resources, Bitmap.CreateBitmap(1, 1, Bitmap.Config.Argb8888)));

           
            var newButton = popupView.FindViewById<RoundButton>(Resource.Id.buttonNew);
            newButton.Visibility = App.Locator.Main.NewSegmentFlag ? ViewStates.Gone : ViewStates.Visible;

            var actualButton = popupView.FindViewById<RoundButton>(Resource.Id.buttonActual);
            // "Actual" appears only in new-segment mode once ActualSegment has coordinates; "New"
            // appears only outside that mode.
            actualButton.Visibility = (App.Locator.Main.NewSegmentFlag && App.Locator.Main.ActualSegment.Coordinates?.Count() > 0) ? ViewStates.Visible : ViewStates.Gone;

            var confirmButton = popupView.FindViewById<RoundButton>(Resource.Id.buttonConfirm);

            popupWindow.ShowAtLocation(_mapView, GravityFlags.NoGravity, p.X, p.Y + (Activity as AppCompatActivity).SupportActionBar.Height);

            dimBehind(popupWindow);
            actualButton.Click += delegate
            {
                int routesCount = 0;

                // Counts every segment in every ItemSegment plus one per ItemRoute. For example,
                // items with 4 and 5 segments plus one route give 10, which shows the purchase
                // dialog to a non-premium user.
                Vm.Items.Where(x=>x is ItemSegment).ToList().ForEach(x=> { routesCount += (x as ItemSegment).Items.Count; });

                routesCount += Vm.Items.Where(x => x is ItemRoute).Count();

                // Premium users are limited only to 10 segments per selected item. The error toast
                // returns before Dismiss, so the popup stays open in that case.
                if ((Vm.SelectedItem as ItemSegment).Items.Count >= 10 && Vm.Premium_noAds == true)
                {
                    Toast.MakeText(Activity, Resources.GetString(Resource.String.lblErrorSegmentsCount), ToastLength.Long).Show();
                    return;
                }
                else
                if (routesCount >= 10 && Vm.Premium_noAds == false)
                {
                    DialogIAP dialog = new DialogIAP()
                    {
                        TextMain = Resources.GetString(Resource.String.lblIAPMessage),
                        TextTitle = Resources.GetString(Resource.String.lblIAPTitle)
                    };

                    dialog.Show(Activity.SupportFragmentManager, "dialog_fragment");
                }

                else
                {

                    Vm.AddSegmentCommand.Execute(Vm.SelectedItem);

                }
                popupWindow.Dismiss();
            };

            newButton.Click += delegate
            {
                Vm.RemoveSegmentCommand.Execute(null);
                popupWindow.Dismiss();
            };

            // Closes the popup, records the current zoom, then updates the segment when
            // ActualSegment is already in AllSegments and otherwise creates it from the last
            // recorded point and address.
            confirmButton.Click += delegate
            {
                popupWindow.Dismiss();

                newSegmentParam.MapZoom = _map.CameraPosition.Zoom;
                
                if (Vm.AllSegments.Contains(Vm.ActualSegment))

                    Vm.UpdateSegmentCommand.Execute(newSegmentParam);
                else
                    Vm.NewSegmentCommand.Execute(newSegmentParam);
                if (!Vm.ActualSegment.Equals(null))
                    _map.TrafficEnabled = false;
            };          

        }
        /// <summary>
        /// Adapts two .NET actions to the Java camera-animation callback. It derives from
        /// Java.Lang.Object so the Java side can call it. OnCancel runs when the animation is
        /// interrupted, for example by another camera move, and OnFinish runs when it completes.
        /// </summary>
        private class MyCancelableCallback : Java.Lang.Object, GoogleMap.ICancelableCallback
        {
            public Action CancelHandler { get; private set; }
            public Action FinishHandler { get; private set; }
            public MyCancelableCallback(Action cancelHandler, Action finishHandler)
            {
                CancelHandler = cancelHandler;
                FinishHandler = finishHandler;
            }
            public void OnCancel()
            {
                CancelHandler?.Invoke();
            }
            public void OnFinish()
            {
                FinishHandler?.Invoke();
            }
        }
    }
}
