// Stand-in for Google Play services maps (Android.Gms.Maps): a map view whose GoogleMap keeps its markers, polylines and camera in memory and raises its events.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.Host;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback { void OnMapReady(GoogleMap googleMap); }

    public static class MapsInitializer
    {
        public static int Initialize(Context context) => 0;
    }

    public class MapView : FrameLayout
    {
        private GoogleMap map;
        /// <summary>
        /// The height is fixed at 1600 pixels here; a real MapView takes its size from layout.
        /// </summary>
        public MapView(Context context, IAttributeSet attrs) : base(context, attrs) { Height = 1600; }
        internal GoogleMap Map => map;
        internal bool Destroyed { get; private set; }

        public void OnCreate(Bundle savedInstanceState) { Destroyed = false; }
        /// <summary>
        /// The lifecycle calls do nothing in this stub, while the real MapView passes each one on
        /// to its map.
        /// </summary>
        public void OnStart() { }
        public void OnResume() { }
        public void OnPause() { }
        public void OnStop() { }
        public void OnSaveInstanceState(Bundle outState) { }
        public void OnLowMemory() { }
        public void OnDestroy()
        {
            Destroyed = true;
            if (map != null) lock (MapsHost.LiveMaps) MapsHost.LiveMaps.Remove(map);
        }

        /// <summary>Hands the map to the callback on the UI thread, as the real view does once the map is loaded.</summary>
        public void GetMapAsync(IOnMapReadyCallback callback)
        {
            if (map == null) map = new GoogleMap(this);
            Phone.Ui.Post(_ =>
            {
                if (Destroyed) return;
                lock (MapsHost.LiveMaps) if (!MapsHost.LiveMaps.Contains(map)) MapsHost.LiveMaps.Add(map);
                callback.OnMapReady(map);
            }, null);
        }

        public override string Describe() => map == null ? null : $"{map.CameraPosition}, {map.Markers.Count} markers, {map.Polylines.Count} polylines";
    }

    public sealed class GoogleMap : Java.Lang.Object
    {
        private readonly List<Marker> markers = new List<Marker>();
        private readonly List<Polyline> polylines = new List<Polyline>();
        private IInfoWindowAdapter infoWindowAdapter;
        private bool myLocationEnabled;
        private int moveSerial;

        internal GoogleMap(MapView view) { View = view; }
        internal MapView View { get; }
        internal IReadOnlyList<Marker> Markers => markers;
        internal IReadOnlyList<Polyline> Polylines => polylines;
        internal Marker InfoWindowMarker { get; private set; }
        internal View InfoWindow { get; private set; }

        public CameraPosition CameraPosition { get; private set; } = new CameraPosition(new LatLng(0, 0), 2, 0, 0);
        /// <summary>
        /// Fixed at 21 here; the real map's maximum depends on the camera's place and the map type.
        /// </summary>
        public float MaxZoomLevel => 21;
        public float MinZoomLevel => 2;
        public Projection Projection => new Projection(CameraPosition, View.Width, View.Height);
        public bool TrafficEnabled { get; set; }
        /// <summary>Shows the blue dot; the map then reports the device's fixes through MyLocationChange.</summary>
        public bool MyLocationEnabled
        {
            get => myLocationEnabled;
            // No location permission is checked here; the real setter throws SecurityException
            // without it.
            set { bool was = myLocationEnabled; myLocationEnabled = value; if (value && !was) PostMyLocation(); }
        }

        public event EventHandler<MapClickEventArgs> MapClick;
        public event EventHandler<MapLongClickEventArgs> MapLongClick;
        public event EventHandler<MarkerClickEventArgs> MarkerClick;
        public event EventHandler<PolylineClickEventArgs> PolylineClick;
        public event EventHandler<MarkerDragStartEventArgs> MarkerDragStart;
        public event EventHandler<MarkerDragEndEventArgs> MarkerDragEnd;
        public event EventHandler<MyLocationChangeEventArgs> MyLocationChange;
        public event EventHandler<CameraMoveStartedEventArgs> CameraMoveStarted;
        public event EventHandler CameraMove;
        public event EventHandler CameraIdle;

        public Marker AddMarker(MarkerOptions options) { var m = new Marker(this, options); markers.Add(m); return m; }
        public Polyline AddPolyline(PolylineOptions options) { var p = new Polyline(this, options); polylines.Add(p); return p; }
        public void Clear() { markers.Clear(); polylines.Clear(); ShowInfoWindow(null); }
        public void SetInfoWindowAdapter(IInfoWindowAdapter adapter) => infoWindowAdapter = adapter;
        internal void Remove(Marker marker) { markers.Remove(marker); if (InfoWindowMarker == marker) ShowInfoWindow(null); }
        internal void Remove(Polyline polyline) => polylines.Remove(polyline);

        internal void ShowInfoWindow(Marker marker)
        {
            InfoWindowMarker = marker;
            InfoWindow = marker == null ? null : infoWindowAdapter?.GetInfoWindow(marker) ?? infoWindowAdapter?.GetInfoContents(marker);
        }

        public void MoveCamera(CameraUpdate update) => Move(update, null);
        public void AnimateCamera(CameraUpdate update) => Move(update, null);
        /// <summary>
        /// The duration is ignored and the camera jumps at once, where the real map animates over
        /// that time.
        /// </summary>
        public void AnimateCamera(CameraUpdate update, int durationMs, ICancelableCallback callback) => Move(update, callback);

        /// <summary>The camera takes its new place at once; the move's events and the callback's OnFinish follow on the UI queue
        /// (OnCancel instead when another move came first).</summary>
        private void Move(CameraUpdate update, ICancelableCallback callback)
        {
            int serial = ++moveSerial;
            CameraPosition = update.Apply(this);
            Phone.Ui.Post(_ =>
            {
                if (serial != moveSerial) { callback?.OnCancel(); return; }
                CameraMoveStarted?.Invoke(this, new CameraMoveStartedEventArgs(OnCameraMoveStartedListener.ReasonDeveloperAnimation));
                CameraMove?.Invoke(this, EventArgs.Empty);
                callback?.OnFinish();
                if (serial == moveSerial) CameraIdle?.Invoke(this, EventArgs.Empty);
            }, null);
        }

        internal void PostMyLocation()
        {
            var fix = MapsHost.Fix("fused");
            if (fix != null) Phone.Ui.Post(_ => { if (myLocationEnabled) MyLocationChange?.Invoke(this, new MyLocationChangeEventArgs(fix)); }, null);
        }

        internal void RaiseMapClick(LatLng point) { ShowInfoWindow(null); MapClick?.Invoke(this, new MapClickEventArgs(point)); }
        internal void RaiseMapLongClick(LatLng point) => MapLongClick?.Invoke(this, new MapLongClickEventArgs(point));
        internal void RaisePolylineClick(Polyline polyline) => PolylineClick?.Invoke(this, new PolylineClickEventArgs(polyline));
        /// <summary>As the binding does: handlers consume the click unless they clear Handled; unconsumed, the map shows the
        /// marker's info window and centres on it.</summary>
        internal void RaiseMarkerClick(Marker marker)
        {
            var args = new MarkerClickEventArgs(MarkerClick != null, marker);
            MarkerClick?.Invoke(this, args);
            if (args.Handled) return;
            if (marker.Title != null || infoWindowAdapter != null) ShowInfoWindow(marker);
            Move(CameraUpdateFactory.NewLatLng(marker.Position), null);
        }

        public static class OnCameraMoveStartedListener { public const int ReasonGesture = 1, ReasonDeveloperAnimation = 3; }
        public interface ICancelableCallback { void OnCancel(); void OnFinish(); }
        public interface IInfoWindowAdapter { View GetInfoContents(Marker marker); View GetInfoWindow(Marker marker); }

        public class MapClickEventArgs : EventArgs { public MapClickEventArgs(LatLng point) { Point = point; } public LatLng Point { get; } }
        public class MapLongClickEventArgs : EventArgs { public MapLongClickEventArgs(LatLng point) { Point = point; } public LatLng Point { get; } }
        public class MarkerClickEventArgs : EventArgs
        {
            public MarkerClickEventArgs(bool handled, Marker marker) { Handled = handled; Marker = marker; }
            public bool Handled { get; set; }
            public Marker Marker { get; }
        }
        public class PolylineClickEventArgs : EventArgs { public PolylineClickEventArgs(Polyline polyline) { Polyline = polyline; } public Polyline Polyline { get; } }
        public class MarkerDragStartEventArgs : EventArgs { }
        public class MarkerDragEndEventArgs : EventArgs { }
        public class MyLocationChangeEventArgs : EventArgs { public MyLocationChangeEventArgs(Android.Locations.Location location) { Location = location; } public Android.Locations.Location Location { get; } }
        public class CameraMoveStartedEventArgs : EventArgs { public CameraMoveStartedEventArgs(int reason) { Reason = reason; } public int Reason { get; } }
    }

    public sealed class CameraUpdate : Java.Lang.Object
    {
        private readonly Func<GoogleMap, CameraPosition> apply;
        internal CameraUpdate(Func<GoogleMap, CameraPosition> apply) { this.apply = apply; }
        internal CameraPosition Apply(GoogleMap map)
        {
            var p = apply(map);
            return new CameraPosition(p.Target, Math.Max(map.MinZoomLevel, Math.Min(map.MaxZoomLevel, p.Zoom)), p.Tilt, p.Bearing);
        }
    }

    public static class CameraUpdateFactory
    {
        private static CameraUpdate With(Func<CameraPosition, CameraPosition> change) => new CameraUpdate(map => change(map.CameraPosition));
        public static CameraUpdate NewCameraPosition(CameraPosition position) => new CameraUpdate(_ => position);
        public static CameraUpdate NewLatLng(LatLng target) => With(c => new CameraPosition(target, c.Zoom, c.Tilt, c.Bearing));
        public static CameraUpdate NewLatLngZoom(LatLng target, float zoom) => With(c => new CameraPosition(target, zoom, c.Tilt, c.Bearing));
        public static CameraUpdate ZoomTo(float zoom) => With(c => new CameraPosition(c.Target, zoom, c.Tilt, c.Bearing));
        public static CameraUpdate NewLatLngBounds(LatLngBounds bounds, int padding) => new CameraUpdate(map => Fit(bounds, map.View.Width, map.View.Height, padding));

        /// <summary>The largest zoom at which the bounds fit the view inside the padding, centred on them.</summary>
        private static CameraPosition Fit(LatLngBounds bounds, int width, int height, int padding)
        {
            double x0 = Projection.WorldX(bounds.Southwest.Longitude), x1 = Projection.WorldX(bounds.Northeast.Longitude);
            double y0 = Projection.WorldY(bounds.Northeast.Latitude), y1 = Projection.WorldY(bounds.Southwest.Latitude);
            double w = Math.Max(1, width - 2 * padding), h = Math.Max(1, height - 2 * padding);
            double scale = Math.Min(x1 > x0 ? w / (x1 - x0) : double.MaxValue, y1 > y0 ? h / (y1 - y0) : double.MaxValue);
            float zoom = scale == double.MaxValue ? 21 : (float)Math.Log2(scale);
            return new CameraPosition(Projection.FromWorld((x0 + x1) / 2, (y0 + y1) / 2), zoom, 0, 0);
        }
    }

    /// <summary>Screen pixels from/to positions: Web Mercator at the camera's zoom, the camera's target in the view's centre.</summary>
    public sealed class Projection : Java.Lang.Object
    {
        private readonly CameraPosition camera;
        private readonly int width, height;
        internal Projection(CameraPosition camera, int width, int height) { this.camera = camera; this.width = width; this.height = height; }
        private double Scale => Math.Pow(2, camera.Zoom);

        internal static double WorldX(double longitude) => (longitude + 180) / 360 * 256;
        internal static double WorldY(double latitude)
        {
            double s = Math.Sin(Math.Max(-85.05, Math.Min(85.05, latitude)) * Math.PI / 180);
            return (0.5 - Math.Log((1 + s) / (1 - s)) / (4 * Math.PI)) * 256;
        }
        internal static LatLng FromWorld(double x, double y) =>
            new LatLng(Math.Atan(Math.Sinh(Math.PI * (1 - 2 * y / 256))) * 180 / Math.PI, x / 256 * 360 - 180);

        public Point ToScreenLocation(LatLng location) => new Point(
            (int)Math.Round(width / 2.0 + (WorldX(location.Longitude) - WorldX(camera.Target.Longitude)) * Scale),
            (int)Math.Round(height / 2.0 + (WorldY(location.Latitude) - WorldY(camera.Target.Latitude)) * Scale));
    }
}
