// Stand-in glue for the Device: boots the maps/location stand-in, tells it of new fixes, and shows and touches the visible map.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.Host;
using Android.Locations;
using Android.Views;

namespace Android.Gms.Maps
{
    public static class MapsHost
    {
        internal static readonly List<GoogleMap> LiveMaps = new List<GoogleMap>();

        /// <summary>Called by the Device after `gps`: maps showing my location get the new fix.</summary>
        public static void LocationChanged()
        {
            if (Phone.Location == null) return;
            lock (LiveMaps) foreach (var map in LiveMaps.ToList()) if (map.MyLocationEnabled) map.PostMyLocation();
        }

        /// <summary>A fresh fix at the device's location, or null when it has none.</summary>
        internal static Android.Locations.Location Fix(string provider)
        {
            var at = Phone.Location;
            if (at == null) return null;
            return new Android.Locations.Location(provider ?? "fused") { Latitude = at.Latitude, Longitude = at.Longitude, Altitude = at.Altitude, Accuracy = at.Accuracy, Speed = at.Speed, Bearing = at.Bearing };
        }
    }

    /// <summary>The Device's `map` commands. Touches return null when done (their events run when the UI queue is pumped), else what went wrong.</summary>
    public static class MapCommands
    {
        private static string F(double v) => v.ToString("F5", CultureInfo.InvariantCulture);
        private static string F(LatLng p) => F(p.Latitude) + "," + F(p.Longitude);

        private static MapView Find(View view)
        {
            if (view == null || view.Visibility != ViewStates.Visible) return null;
            if (view is MapView map && !map.Destroyed) return map;
            return view is ViewGroup group ? group.Children.Select(Find).FirstOrDefault(m => m != null) : null;
        }

        private static GoogleMap Map(View root, out string error)
        {
            var view = Find(root);
            error = view == null ? "no map on the screen" : view.Map == null ? "the map is not ready" : null;
            return view?.Map;
        }

        public static string Show(View root)
        {
            var map = Map(root, out var error);
            if (map == null) return error;
            var text = new StringBuilder("camera " + F(map.CameraPosition.Target) + " zoom " + map.CameraPosition.Zoom.ToString("F1", CultureInfo.InvariantCulture));
            if (map.TrafficEnabled) text.Append(", traffic");
            if (map.MyLocationEnabled) text.Append(", my location" + (MapsHost.Fix(null) is Android.Locations.Location me ? " " + F(me.Latitude) + "," + F(me.Longitude) : " unknown"));
            text.AppendLine();
            for (int i = 0; i < map.Markers.Count; i++)
            {
                var m = map.Markers[i];
                text.Append("marker " + i + ": " + F(m.Position));
                if (m.Title != null) text.Append(" \"" + m.Title + "\"");
                if (m.Icon?.Label is string label) text.Append(" " + label);
                if (!m.Visible) text.Append(" hidden");
                if (m.IsInfoWindowShown) text.Append(" (info window)");
                text.AppendLine();
            }
            for (int i = 0; i < map.Polylines.Count; i++)
            {
                var p = map.Polylines[i];
                var points = p.Points;
                text.Append("polyline " + i + ": color " + new Graphics.Color(p.Color) + ", " + points.Count + " points");
                if (points.Count > 0) text.Append(": " + F(points[0]) + " .. " + F(points[points.Count - 1]));
                if (!p.Visible) text.Append(" hidden");
                text.AppendLine();
            }
            return text.ToString().TrimEnd();
        }

        public static string Click(View root, double lat, double lon) => Touch(root, map => map.RaiseMapClick(new LatLng(lat, lon)));
        public static string LongClick(View root, double lat, double lon) => Touch(root, map => map.RaiseMapLongClick(new LatLng(lat, lon)));

        public static string MarkerClick(View root, int n)
        {
            var map = Map(root, out var error);
            if (map == null) return error;
            if (n < 0 || n >= map.Markers.Count) return "no marker " + n;
            var marker = map.Markers[n];
            if (!marker.Visible) return "marker " + n + " is hidden";
            return Touch(root, _ => map.RaiseMarkerClick(marker));
        }

        /// <summary>A tap on a line that is not clickable goes to the map, as on a phone.</summary>
        public static string PolylineClick(View root, int n)
        {
            var map = Map(root, out var error);
            if (map == null) return error;
            if (n < 0 || n >= map.Polylines.Count) return "no polyline " + n;
            var line = map.Polylines[n];
            var points = line.Points;
            if (!line.Visible || points.Count == 0) return "polyline " + n + " is hidden";
            if (!line.Clickable) { Touch(root, _ => map.RaiseMapClick(points[points.Count / 2])); return "polyline " + n + " is not clickable: the map got the tap"; }
            return Touch(root, _ => map.RaisePolylineClick(line));
        }

        private static string Touch(View root, Action<GoogleMap> raise)
        {
            var map = Map(root, out var error);
            if (map == null) return error;
            Phone.Ui.Post(_ => raise(map), null);
            return null;
        }
    }
}
