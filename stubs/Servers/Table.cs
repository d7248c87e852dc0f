// Stand-in for the TomTom and Google servers: the road and place table (roads.json) and a little geometry.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Servers
{
    public class Road
    {
        public string Name { get; set; }
        public string Number { get; set; } = "";
        public string Frc { get; set; } = "FRC3";
        public double FreeFlowKmh { get; set; }       // both speeds > 0
        public double CurrentKmh { get; set; }
        public double Confidence { get; set; } = 1;
        public string Incident { get; set; }          // null or a TomTom simpleCategory: JAM, ROAD_WORK, ROAD_CLOSURE, OTHER
        public int MainCause { get; set; }            // TPEG tec cause codes of the incident
        public int SubCause { get; set; }
        public double[][] Points { get; set; }        // [lat, lon]
    }

    public class Place
    {
        public string Street { get; set; }
        public string Number { get; set; } = "";
        public string PostalCode { get; set; }
        public string Sublocality { get; set; }
        public string Locality { get; set; }
        public string Country { get; set; }
        public string CountryCode { get; set; }
        public double[] Point { get; set; }           // [lat, lon]
    }

    public class Table
    {
        public List<Road> Roads { get; set; } = new List<Road>();
        public List<Place> Places { get; set; } = new List<Place>();

        /// <summary>Reads roads.json from the running program's folder (or this assembly's folder).</summary>
        public static Table Load(string path = null)
        {
            path ??= new[] { AppContext.BaseDirectory, Path.GetDirectoryName(typeof(Table).Assembly.Location) }
                .Select(d => Path.Combine(d ?? "", "roads.json")).FirstOrDefault(File.Exists)
                ?? throw new FileNotFoundException("roads.json not found beside " + AppContext.BaseDirectory);
            return JsonSerializer.Deserialize<Table>(File.ReadAllText(path),
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip });
        }
    }

    public static class Geo
    {
        const double R = 6371000;
        static double Rad(double d) => d * Math.PI / 180;

        public static double Meters(double[] a, double[] b)
        {
            double dLat = Rad(b[0] - a[0]), dLon = Rad(b[1] - a[1]);
            double h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(Rad(a[0])) * Math.Cos(Rad(b[0])) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * R * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }

        public static double Length(IList<double[]> line) => Enumerable.Range(1, Math.Max(0, line.Count - 1)).Sum(i => Meters(line[i - 1], line[i]));

        /// <summary>Compass bearing from a to b in degrees (0 = north, 90 = east).</summary>
        public static double Bearing(double[] a, double[] b) =>
            (Math.Atan2(Rad(b[1] - a[1]) * Math.Cos(Rad((a[0] + b[0]) / 2)), Rad(b[0] - a[0])) * 180 / Math.PI + 360) % 360;

        /// <summary>Distance in meters from p to the segment a-b (flat projection, fine at city scale).</summary>
        public static double ToSegment(double[] p, double[] a, double[] b)
        {
            double k = Math.Cos(Rad(p[0]));
            double ax = (a[1] - p[1]) * k, ay = a[0] - p[0], bx = (b[1] - p[1]) * k, by = b[0] - p[0];
            double dx = bx - ax, dy = by - ay, len2 = dx * dx + dy * dy;
            double t = len2 == 0 ? 0 : Math.Clamp(-(ax * dx + ay * dy) / len2, 0, 1);
            return Math.Sqrt(Math.Pow(ax + t * dx, 2) + Math.Pow(ay + t * dy, 2)) * Rad(1) * R;
        }

        public static double ToLine(double[] p, IList<double[]> line) =>
            line.Count == 1 ? Meters(p, line[0]) : Enumerable.Range(1, line.Count - 1).Min(i => ToSegment(p, line[i - 1], line[i]));
    }
}
