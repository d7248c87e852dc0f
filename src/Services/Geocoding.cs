/*
 * Reverse geocodes a map position: it builds a Google Maps geocode request for the latitude and
 * longitude, downloads the XML reply and deserializes it into a GeocodeResponse. A saved setting
 * can override the host; if that setting is missing or empty, Google's Maps API host is used. Any
 * exception, including a non-success status or a cancellation, is reported to App Center crash
 * tracking and then rethrown to the caller.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Android.Gms.Maps.Model;
using Microsoft.AppCenter.Crashes;
using Traffic_Assistant.Model.GeocodingResponse;

namespace Traffic_Assistant
{
    public static class Geocoding
    {
        private static string GoogleMapsHost => string.IsNullOrEmpty(Settings.LoadValueString("GoogleMapsHost")) ? "https://maps.googleapis.com" : Settings.LoadValueString("GoogleMapsHost");

        public static async Task<GeocodeResponse> GeocodingLatLng(LatLng position, CancellationToken cancellationToken)
        {
            // InvariantCulture keeps a dot as the decimal separator, so the query reads 52.5,13.4
            // rather than 52,5,13,4 under a comma locale.
            string urlAdres = GoogleMapsHost + "/maps/api/geocode/xml?latlng=" + position.Latitude.ToString(CultureInfo.InvariantCulture) + "," + position.Longitude.ToString(CultureInfo.InvariantCulture) + "&key=YOUR_GOOGLE_API_KEY";
            try
            {
                using HttpClient httpClient = new HttpClient();
                using HttpResponseMessage response = await httpClient.GetAsync(urlAdres, cancellationToken);
                response.EnsureSuccessStatusCode();
                using (Stream stream = await response.Content.ReadAsStreamAsync())
                {
                    return (GeocodeResponse)new XmlSerializer(typeof(GeocodeResponse)).Deserialize(stream);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                throw;
            }
        }
    }
}
