/*
 * Spherical geometry helpers over latitude/longitude given in degrees: great-circle distance by
 * the haversine formula, a small north/south plus east/west shift of a point, and the initial
 * bearing between two points. All angles are converted to radians before any trigonometry.
 */
using System;
namespace Traffic_Assistant
{
    public static class HaversineFormula
    {
        public static double CalculateDistance(bool unitMile, double lat1, double lon1, double lat2, double lon2)
        {
            //unit = The unit of measurement is true for miles and false for kilometers.
            double r = unitMile ? 3959 : 6372.8;
            double dLat = toRadians(lat2 - lat1);
            double dLon = toRadians(lon2 - lon1);
            lat1 = toRadians(lat1);
            lat2 = toRadians(lat2);

            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Sin(dLon / 2) * Math.Sin(dLon / 2) * Math.Cos(lat1) * Math.Cos(lat2);

            return r * 2 * Math.Asin(Math.Sqrt(a));
        }
        
        public static double toRadians(double angle)
        {
            return Math.PI * angle / 180.0;
        }

        public static double toDegrees(double angle)
        {
            return angle * 180.0 / Math.PI;
        }

        public static double[] calculateGeoOffset(double Lat, double Lng, double offset, bool parm)
        {

            // The offset must be in the same unit as this radius. parm true moves the point up in
            // latitude and down in longitude, and false does the reverse. Dividing by cos(Lat)
            // widens the longitude shift as |Lat| nears 90.
            double earthRadius = 6378000.0;
            double new_lat = Lat + (parm ? offset : -offset) / earthRadius * 57.29577951308232;
            double new_lon = Lng + (parm ? -offset : offset) / earthRadius * 57.29577951308232 / Math.Cos((Lat * Math.PI / 180.0));
            return new double[] { new_lat, new_lon };
        }

        public static double calculateBearing(double lat1, double lon1, double lat2, double lon2)
        {
            lat1 = toRadians(lat1);
            lat2 = toRadians(lat2);
            lon1 = toRadians(lon1);
            lon2 = toRadians(lon2);

            var lonDiff = lon2 - lon1;
            var y = Math.Sin(lonDiff) * Math.Cos(lat2);
            var x = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(lonDiff);

            var bearing = toDegrees(Math.Atan2(y, x));
            // Atan2 returns values in (-180, 180], so negatives wrap into the 0–360 range. An
            // exact 0, such as due north, becomes 360, so results lie in (0, 360]. Due east from
            // (0,0) to (0,1) gives y > 0 and x = 0, so the result is 90.
            bearing = bearing > 0 ? bearing : 360 + bearing;
            return bearing;
        }
    }
}
