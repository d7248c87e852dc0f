// Stand-in for Google Play services maps' model (Android.Gms.Maps.Model): positions, bounds, camera, and the markers and polylines a map keeps.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Graphics;
using Android.Host;

namespace Android.Gms.Maps.Model
{
    public sealed class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude)
        {
            Latitude = Math.Max(-90, Math.Min(90, latitude));
            Longitude = longitude >= -180 && longitude < 180 ? longitude : ((longitude - 180) % 360 + 360) % 360 - 180;
        }
        public double Latitude { get; }
        public double Longitude { get; }
        public override bool Equals(object obj) => obj is LatLng other && other.Latitude == Latitude && other.Longitude == Longitude;
        public override int GetHashCode() => HashCode.Combine(Latitude, Longitude);
        public override string ToString() => Latitude.ToString("F5", CultureInfo.InvariantCulture) + "," + Longitude.ToString("F5", CultureInfo.InvariantCulture);
    }

    public sealed class LatLngBounds : Java.Lang.Object
    {
        /// <summary>
        /// Unlike the Maps SDK, which throws IllegalArgumentException when the southwest latitude
        /// lies north of the northeast latitude, this stub stores any two corners unchecked.
        /// </summary>
        public LatLngBounds(LatLng southwest, LatLng northeast) { Southwest = southwest; Northeast = northeast; }
        public LatLng Southwest { get; }
        public LatLng Northeast { get; }
    }

    public sealed class CameraPosition : Java.Lang.Object
    {
        public CameraPosition(LatLng target, float zoom, float tilt, float bearing) { Target = target; Zoom = zoom; Tilt = tilt; Bearing = bearing; }
        public LatLng Target { get; }
        public float Zoom { get; }
        public float Tilt { get; }
        public float Bearing { get; }
        public override string ToString() => Target + " zoom " + Zoom.ToString("F1", CultureInfo.InvariantCulture);

        public sealed class Builder : Java.Lang.Object
        {
            private LatLng target = new LatLng(0, 0);
            private float zoom;
            public Builder() { }
            public Builder Target(LatLng value) { target = value; return this; }
            public Builder Zoom(float value) { zoom = value; return this; }
            public CameraPosition Build() => new CameraPosition(target, zoom, 0, 0);
        }
    }

    /// <summary>A marker's image: a bitmap (e.g. from IconGenerator), a drawable resource, or the default pin.</summary>
    public sealed class BitmapDescriptor : Java.Lang.Object
    {
        internal BitmapDescriptor(Bitmap bitmap, int resourceId, float hue) { Bitmap = bitmap; ResourceId = resourceId; Hue = hue; }
        internal Bitmap Bitmap { get; }
        internal int ResourceId { get; }
        internal float Hue { get; }
        /// <summary>What the map dump shows: the bitmap's text in brackets, or the image's name.</summary>
        internal string Label => Bitmap?.Text != null ? "[" + Bitmap.Text + "]"
            : (Bitmap?.ResourceId ?? ResourceId) is int id && id != 0 ? "icon " + Phone.Resources.NameOf(id) : Bitmap != null ? "icon bitmap" : null;
    }

    public static class BitmapDescriptorFactory
    {
        public const float HueRed = 0;
        public static BitmapDescriptor FromBitmap(Bitmap image) => new BitmapDescriptor(image, 0, HueRed);
    }

    public sealed class MarkerOptions : Java.Lang.Object
    {
        public LatLng Position { get; private set; }
        public string Title { get; private set; }
        public string Snippet { get; private set; }
        public BitmapDescriptor Icon { get; private set; }
        public float AnchorU { get; private set; } = 0.5f;
        public float AnchorV { get; private set; } = 1f;
        public float Rotation { get; private set; }
        public float ZIndex { get; private set; }
        public float Alpha { get; private set; } = 1;
        public bool IsVisible { get; private set; } = true;
        public bool IsDraggable { get; private set; }
        public bool IsFlat { get; private set; }
        public MarkerOptions SetPosition(LatLng position) { Position = position; return this; }
        public MarkerOptions SetTitle(string title) { Title = title; return this; }
        public MarkerOptions SetIcon(BitmapDescriptor icon) { Icon = icon; return this; }
        public MarkerOptions Anchor(float u, float v) { AnchorU = u; AnchorV = v; return this; }
        public MarkerOptions SetRotation(float rotation) { Rotation = rotation; return this; }
        public MarkerOptions InvokeZIndex(float zIndex) { ZIndex = zIndex; return this; }
    }

    public sealed class Marker : Java.Lang.Object
    {
        private static int nextId;
        private readonly GoogleMap map;
        internal Marker(GoogleMap map, MarkerOptions o)
        {
            this.map = map;
            Id = "m" + nextId++;
            if (o.Position == null) throw new ArgumentException("Position must be specified");
            Position = o.Position; Title = o.Title; Snippet = o.Snippet; Icon = o.Icon; AnchorU = o.AnchorU; AnchorV = o.AnchorV;
            Rotation = o.Rotation; ZIndex = o.ZIndex; Alpha = o.Alpha; Visible = o.IsVisible; Draggable = o.IsDraggable; Flat = o.IsFlat;
        }
        public string Id { get; }
        public LatLng Position { get; set; }
        public string Title { get; set; }
        public string Snippet { get; set; }
        internal BitmapDescriptor Icon { get; private set; }
        internal float AnchorU { get; private set; }
        internal float AnchorV { get; private set; }
        public float Rotation { get; set; }
        public float ZIndex { get; set; }
        public float Alpha { get; set; }
        public bool Visible { get; set; }
        public bool Draggable { get; set; }
        public bool Flat { get; set; }
        public Java.Lang.Object Tag { get; set; }
        public bool IsInfoWindowShown => map.InfoWindowMarker == this;
        public void Remove() => map.Remove(this);
    }

    public sealed class PolylineOptions : Java.Lang.Object
    {
        private readonly List<LatLng> points = new List<LatLng>();
        public IList<LatLng> Points => points;
        public int Color { get; private set; } = unchecked((int)0xFF000000);
        public float Width { get; private set; } = 10;
        public float ZIndex { get; private set; }
        public bool IsClickable { get; private set; }
        public bool IsVisible { get; private set; } = true;
        public bool IsGeodesic { get; private set; }
        public PolylineOptions Add(LatLng point) { points.Add(point); return this; }
        public PolylineOptions InvokeColor(int color) { Color = color; return this; }
        public PolylineOptions InvokeWidth(float width) { Width = width; return this; }
        public PolylineOptions InvokeZIndex(float zIndex) { ZIndex = zIndex; return this; }
        public PolylineOptions Clickable(bool clickable) { IsClickable = clickable; return this; }
    }

    public sealed class Polyline : Java.Lang.Object
    {
        private static int nextId;
        private readonly GoogleMap map;
        private List<LatLng> points;
        internal Polyline(GoogleMap map, PolylineOptions o)
        {
            this.map = map;
            Id = "pl" + nextId++;
            points = o.Points.ToList(); Color = o.Color; Width = o.Width; ZIndex = o.ZIndex; Clickable = o.IsClickable; Visible = o.IsVisible; Geodesic = o.IsGeodesic;
        }
        public string Id { get; }
        /// <summary>A copy of the points, as the real binding returns; setting replaces them.</summary>
        public IList<LatLng> Points { get => points.ToList(); set => points = value.ToList(); }
        public int Color { get; set; }
        public float Width { get; set; }
        public float ZIndex { get; set; }
        public bool Clickable { get; set; }
        public bool Visible { get; set; }
        public bool Geodesic { get; set; }
        public void Remove() => map.Remove(this);
    }

    /// <summary>The app only names this type (a using alias); it adds no tile overlay.</summary>
    public sealed class TileOverlay : Java.Lang.Object { private TileOverlay() { } }
}
