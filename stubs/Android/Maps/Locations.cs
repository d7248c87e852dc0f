// Stand-in for Google Play services location (Android.Gms.Location) and the rest of Android.Locations: fixes from Phone.Location, addresses from Geocoder.Lookup.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Host;
using Android.OS;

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
    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider) { }
        void OnProviderEnabled(string provider) { }
    }

    /// <summary>Context.LocationService: listeners get the device's fix on the UI thread now and whenever it changes.</summary>
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps", NetworkProvider = "network", PassiveProvider = "passive", FusedProvider = "fused";
        internal static readonly LocationManager Instance = new LocationManager();
        private readonly List<(ILocationListener Listener, string Provider, bool Once)> listeners = new List<(ILocationListener, string, bool)>();
        private LocationManager() { }

        public bool IsLocationEnabled => Phone.Location != null;
        public bool IsProviderEnabled(string provider) => Phone.Location != null;
        public Location GetLastKnownLocation(string provider) => Android.Gms.Maps.MapsHost.Fix(provider);
        public void RequestLocationUpdates(string provider, long minTimeMs, float minDistanceM, ILocationListener listener) => Add(listener, provider, false);
        public void RequestLocationUpdates(string provider, long minTimeMs, float minDistanceM, ILocationListener listener, Looper looper) => Add(listener, provider, false);
        public void RequestSingleUpdate(string provider, ILocationListener listener, Looper looper) => Add(listener, provider, true);
        public void RemoveUpdates(ILocationListener listener) { lock (listeners) listeners.RemoveAll(l => l.Listener == listener); }

        private void Add(ILocationListener listener, string provider, bool once)
        {
            var entry = (listener, provider, once);
            lock (listeners) listeners.Add(entry);
            Deliver(entry);
        }

        internal void LocationChanged()
        {
            lock (listeners) foreach (var entry in listeners.ToList()) Deliver(entry);
        }

        private void Deliver((ILocationListener Listener, string Provider, bool Once) entry)
        {
            var fix = Android.Gms.Maps.MapsHost.Fix(entry.Provider);
            if (fix == null) return;
            if (entry.Once) lock (listeners) listeners.Remove(entry);
            Phone.Ui.Post(_ => entry.Listener.OnLocationChanged(fix), null);
        }
    }

    public class Address : Java.Lang.Object
    {
        private readonly List<string> lines = new List<string>();
        public Address(Java.Util.Locale locale) { Locale = locale; }
        public Java.Util.Locale Locale { get; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string FeatureName { get; set; }
        public string Thoroughfare { get; set; }
        public string SubThoroughfare { get; set; }
        public string Locality { get; set; }
        public string SubLocality { get; set; }
        public string PostalCode { get; set; }
        public string AdminArea { get; set; }
        public string CountryName { get; set; }
        public string CountryCode { get; set; }
        public int MaxAddressLineIndex => lines.Count - 1;
        public string GetAddressLine(int index) => index >= 0 && index < lines.Count ? lines[index] : null;
        public void SetAddressLine(int index, string line) { while (lines.Count <= index) lines.Add(null); lines[index] = line; }
    }

    public sealed class Geocoder : Java.Lang.Object
    {
        /// <summary>The place nearest a position (set by the Device from the servers' place table); none set: no addresses.</summary>
        public static Func<double, double, Address> Lookup;
        public Geocoder(Context context) { }
        public Geocoder(Context context, Java.Util.Locale locale) { }
        public static bool IsPresent => true;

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
