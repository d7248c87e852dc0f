// Stand-in for the TomTom and Google servers: HTTP on 127.0.0.1 for traffic flow, routing and reverse geocoding.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace Servers
{
    /// <summary>
    /// Answers HTTP requests on the loopback address with XML built from a Table and a RoadGraph
    /// made from it. Start binds a port and runs a loop that hands each request to its own task.
    /// Answer picks the traffic-flow, routing or reverse-geocoding reply by method and path, and
    /// gives 404 for anything else.
    /// </summary>
    public class TrafficServer
    {
        readonly HttpListener listener = new HttpListener();
        public Table Table { get; }
        public RoadGraph Graph { get; }
        public string BaseAddress { get; private set; }
        /// <summary>Gets one line per request answered (method, path, status), when set.</summary>
        public Action<string> Log { get; set; }

        TrafficServer(Table table) { Table = table; Graph = new RoadGraph(table); }

        /// <summary>Serves on http://127.0.0.1:port (0 = a free port) until Stop.</summary>
        public static TrafficServer Start(int port = 0, Table table = null)
        {
            var server = new TrafficServer(table ?? Table.Load());
            for (int attempt = 0; ; attempt++)
            {
                int p = port;
                if (p == 0) { var probe = new TcpListener(IPAddress.Loopback, 0); probe.Start(); p = ((IPEndPoint)probe.LocalEndpoint).Port; probe.Stop(); }
                server.listener.Prefixes.Clear();
                server.listener.Prefixes.Add($"http://127.0.0.1:{p}/");
                try { server.listener.Start(); server.BaseAddress = $"http://127.0.0.1:{p}"; break; }
                catch (HttpListenerException) when (port == 0 && attempt < 10) { }
            }
            _ = Task.Run(server.Loop);
            return server;
        }

        public void Stop() { if (listener.IsListening) listener.Close(); }

        async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); } catch (Exception) { return; }
                _ = Task.Run(() => Serve(ctx));
            }
        }

        void Serve(HttpListenerContext ctx)
        {
            int status; XElement xml;
            try
            {
                string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                (status, xml) = Answer(ctx.Request.HttpMethod, ctx.Request.Url.AbsolutePath, ctx.Request.QueryString, body);
            }
            catch (Exception ex) { (status, xml) = (500, new XElement("error", new XAttribute("description", ex.Message))); }
            Log?.Invoke($"{ctx.Request.HttpMethod} {ctx.Request.Url.PathAndQuery} -> {status}");
            var bytes = Bytes(xml);
            try
            {
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "text/xml; charset=utf-8";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
            catch (Exception) { }   // the client went away
        }

        static byte[] Bytes(XElement xml)
        {
            var ms = new MemoryStream();
            using (var w = XmlWriter.Create(ms, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true }))
                xml.Save(w);
            return ms.ToArray();
        }

        static readonly Regex FlowPath = new Regex(@"/traffic/services/\d+/flowSegmentData/(absolute|relative|relative-delay)/(\d+)/xml$");
        static readonly Regex RoutePath = new Regex(@"/routing/1/calculateRoute/([^/]+)/xml$");
        static readonly Regex GeocodePath = new Regex(@"/maps/api/geocode/xml$");

        /// <summary>The answer to one request: HTTP status and XML body.</summary>
        public (int Status, XElement Xml) Answer(string method, string path, NameValueCollection query, string body = "")
        {
            // No key parameter is checked for any service, so requests without one succeed here,
            // unlike the TomTom and Google services, which refuse them.
            path = Uri.UnescapeDataString(path);
            Match m;
            // The style segment of the flow path is matched but ignored, so relative styles also
            // get absolute km/h or mph speeds, unlike TomTom, which then gives speeds relative to
            // free flow.
            if (method == "GET" && (m = FlowPath.Match(path)).Success) return Flow(int.Parse(m.Groups[2].Value), query);
            if ((method == "GET" || method == "POST") && (m = RoutePath.Match(path)).Success) return Route(m.Groups[1].Value, query, body);
            if (method == "GET" && GeocodePath.IsMatch(path)) return Geocode(query["latlng"]);
            return (404, new XElement("error", new XAttribute("description", $"No such service: {method} {path}")));
        }

        static double[] LatLon(string s)
        {
            var parts = (s ?? "").Split(',');
            return parts.Length == 2 && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double lat)
                && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double lon)
                && Math.Abs(lat) <= 90 && Math.Abs(lon) <= 180 ? new[] { lat, lon } : null;
        }

        static string F(double v) => v.ToString("0.#####", CultureInfo.InvariantCulture);

        // ---- TomTom traffic flow: the road piece (between junctions) nearest the point ----
        (int, XElement) Flow(int zoom, NameValueCollection query)
        {
            static (int, XElement) Error(string d) => (400, new XElement("errorResponse", new XAttribute("version", "traffic-service 4.0.011"), new XAttribute("description", d)));
            var p = LatLon(query["point"]);
            string unit = (query["unit"] ?? "KMPH").ToUpperInvariant();
            if (p == null) return Error("Invalid point parameter: " + query["point"]);
            if (unit != "KMPH" && unit != "MPH") return Error("Invalid unit parameter: " + query["unit"]);
            if (zoom < 0 || zoom > 22) return Error("Invalid zoom level: " + zoom);
            var (road, points) = Graph.Pieces.OrderBy(x => Geo.ToLine(p, x.Points)).First();
            if (Geo.ToLine(p, points) > 300) return Error("Point too far from nearest existing segment.");
            double len = Geo.Length(points), perUnit = unit == "MPH" ? 1.609344 : 1;
            return (200, new XElement("flowSegmentData", new XAttribute("version", "traffic-service 4.0.011"),
                new XElement("frc", road.Frc),
                new XElement("currentSpeed", (int)Math.Round(road.CurrentKmh / perUnit)),
                new XElement("freeFlowSpeed", (int)Math.Round(road.FreeFlowKmh / perUnit)),
                new XElement("currentTravelTime", (int)Math.Round(len / (road.CurrentKmh / 3.6))),
                new XElement("freeFlowTravelTime", (int)Math.Round(len / (road.FreeFlowKmh / 3.6))),
                new XElement("confidence", F(road.Confidence)),
                new XElement("coordinates", points.Select(c => new XElement("coordinate", new XElement("latitude", F(c[0])), new XElement("longitude", F(c[1])))))));
        }

        // ---- TomTom routing: locations in the path, supporting points in a POST body ----
        (int, XElement) Route(string locations, NameValueCollection query, string body)
        {
            var locs = locations.Split(':', StringSplitOptions.RemoveEmptyEntries).Select(LatLon).ToList();
            if (locs.Any(l => l == null)) return Routing.Error("Invalid request: cannot parse locations " + locations);
            var supporting = new List<double[]>();
            if (!string.IsNullOrWhiteSpace(body))
            {
                try
                {
                    supporting = XDocument.Parse(body).Descendants().Where(e => e.Name.LocalName == "supportingPoint")
                        .Select(e => LatLon(e.Attribute("latitude")?.Value + "," + e.Attribute("longitude")?.Value)).ToList();
                }
                catch (XmlException ex) { return Routing.Error("Invalid request body: " + ex.Message); }
                if (supporting.Any(s => s == null)) return Routing.Error("Invalid request body: a supportingPoint lacks latitude or longitude");
            }
            bool traffic = !string.Equals(query["traffic"], "false", StringComparison.OrdinalIgnoreCase);
            return Routing.Calculate(Graph, locs, supporting, traffic, DateTimeOffset.Now);
        }

        // ---- Google reverse geocoding: the nearest place of the table ----
        (int, XElement) Geocode(string latlng)
        {
            var p = LatLon(latlng);
            if (p == null)
                return (400, new XElement("GeocodeResponse", new XElement("status", "INVALID_REQUEST")));
            // Only the single nearest place is returned, with no distance limit, unlike Google,
            // which can return several results for one point.
            var place = Table.Places.OrderBy(x => Geo.Meters(p, x.Point)).First();
            string number = Table.Roads.FirstOrDefault(r => r.Name == place.Street)?.Number;
            XElement Component(string longName, string shortName, params string[] types) =>
                new XElement("address_component", new XElement("long_name", longName), new XElement("short_name", shortName), types.Select(t => new XElement("type", t)));
            XElement LatLng(string name, double lat, double lng) => new XElement(name, new XElement("lat", F(lat)), new XElement("lng", F(lng)));
            var result = new XElement("result",
                new XElement("type", string.IsNullOrEmpty(place.Number) ? "route" : "street_address"),
                new XElement("formatted_address", $"{place.Street}{(string.IsNullOrEmpty(place.Number) ? "" : " " + place.Number)}, {place.PostalCode} {place.Locality}, {place.Country}"),
                Component(place.Street, string.IsNullOrEmpty(number) ? place.Street : number, "route"));
            if (!string.IsNullOrEmpty(place.Number)) result.Add(Component(place.Number, place.Number, "street_number"));
            result.Add(Component(place.Sublocality, place.Sublocality, "political", "sublocality", "sublocality_level_1"),
                Component(place.Locality, place.Locality, "locality", "political"),
                Component(place.PostalCode, place.PostalCode, "postal_code"),
                Component(place.Country, place.CountryCode, "country", "political"),
                new XElement("geometry", LatLng("location", place.Point[0], place.Point[1]),
                    new XElement("location_type", string.IsNullOrEmpty(place.Number) ? "GEOMETRIC_CENTER" : "ROOFTOP"),
                    new XElement("viewport", LatLng("southwest", place.Point[0] - 0.00135, place.Point[1] - 0.00135), LatLng("northeast", place.Point[0] + 0.00135, place.Point[1] + 0.00135))),
                new XElement("place_id", "ChIJ" + Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(Encoding.UTF8.GetBytes(place.Street + " " + place.Number + ", " + place.PostalCode)))[..23]));
            return (200, new XElement("GeocodeResponse", new XElement("status", "OK"), result));
        }
    }
}
