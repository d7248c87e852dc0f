// Stand-in for Google Play services location (Android.Gms.Location) and the rest of Android.Locations: fixes from Phone.Location, addresses from Geocoder.Lookup.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Host;

namespace Android.Gms.Location
{
    public static class LocationServices
    {
        public static FusedLocationProviderClient GetFusedLocationProviderClient(Context context) => new FusedLocationProviderClient();
    }

    public class FusedLocationProviderClient : Java.Lang.Object
    {
        internal FusedLocationProviderClient() { }
        /// <summary>The device's current fix, or null when it has none.</summary>
        public Task<Android.Locations.Location> GetLastLocationAsync() => Task.FromResult(Android.Gms.Maps.MapsHost.Fix("fused"));
    }
}

namespace Android.Locations
{
    public class Address : Java.Lang.Object
    {
        public Address(Java.Util.Locale locale) { Locale = locale; }
        public Java.Util.Locale Locale { get; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Thoroughfare { get; set; }
        public string SubThoroughfare { get; set; }
        public string Locality { get; set; }
        public string SubLocality { get; set; }
        public string PostalCode { get; set; }
        public string CountryName { get; set; }
    }

    public sealed class Geocoder : Java.Lang.Object
    {
        /// <summary>The place nearest a position (set by the Device from the servers' place table); none set: no addresses.</summary>
        public static Func<double, double, Address> Lookup;
        public Geocoder(Context context) { }

        public IList<Address> GetFromLocation(double latitude, double longitude, int maxResults)
        {
            if (latitude < -90 || latitude > 90) throw new ArgumentException("latitude == " + latitude);
            if (longitude < -180 || longitude > 180) throw new ArgumentException("longitude == " + longitude);
            var found = maxResults > 0 ? Lookup?.Invoke(latitude, longitude) : null;
            return found == null ? new List<Address>() : new List<Address> { found };
        }

        public Task<IList<Address>> GetFromLocationAsync(double latitude, double longitude, int maxResults) =>
            Task.FromResult(GetFromLocation(latitude, longitude, maxResults));
    }
}
