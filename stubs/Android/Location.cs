// Stand-in for Android.Locations: a location fix (the Device's `gps` sets the phone's one).
using System;

namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        public Location(string provider) { Provider = provider; }
        public string Provider { get; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public float Accuracy { get; set; } = 5;
        public float Speed { get; set; }
        public float Bearing { get; set; }
        public long Time { get; set; } = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        public bool HasAccuracy => true;
        public float DistanceTo(Location dest)
        {
            double r = 6371000, dLat = (dest.Latitude - Latitude) * Math.PI / 180, dLon = (dest.Longitude - Longitude) * Math.PI / 180;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(Latitude * Math.PI / 180) * Math.Cos(dest.Latitude * Math.PI / 180) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return (float)(r * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a)));
        }
    }
}

namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object
    {
        public long Duration { get; set; }
        public event EventHandler AnimationEnd;
        public event EventHandler AnimationStart;
    }
    public static class AnimationUtils
    {
        public static Animation LoadAnimation(Android.Content.Context context, int id) => new Animation();
    }
}
