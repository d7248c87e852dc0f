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
    }
}
