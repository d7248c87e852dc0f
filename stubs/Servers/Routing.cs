// Stand-in for the TomTom and Google servers: the road graph and TomTom's calculateRoute answer computed over it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Servers
{
    /// <summary>Roads joined where they share a point; also split into pieces between junctions (the flow segments).</summary>
    public class RoadGraph
    {
        readonly List<double[]> nodes = new List<double[]>();
        readonly Dictionary<string, int> index = new Dictionary<string, int>();
        readonly List<List<(int To, Road Road, double Len)>> adj = new List<List<(int, Road, double)>>();
        public List<(Road Road, List<double[]> Points)> Pieces { get; } = new List<(Road, List<double[]>)>();

        public RoadGraph(Table table)
        {
            foreach (var road in table.Roads)
                for (int i = 0; i < road.Points.Length; i++)
                {
                    int n = Node(road.Points[i]);
                    if (i == 0) continue;
                    int m = Node(road.Points[i - 1]);
                    double len = Geo.Meters(nodes[m], nodes[n]);
                    adj[m].Add((n, road, len));
                    adj[n].Add((m, road, len));
                }
            var roadsAt = table.Roads.SelectMany(r => r.Points.Select(p => (Key(p), r))).Distinct().GroupBy(x => x.Item1).ToDictionary(g => g.Key, g => g.Count());
            foreach (var road in table.Roads)
            {
                var piece = new List<double[]> { road.Points[0] };
                foreach (var p in road.Points.Skip(1))
                {
                    piece.Add(p);
                    if (roadsAt[Key(p)] > 1 || p == road.Points[^1]) { Pieces.Add((road, piece)); piece = new List<double[]> { p }; }
                }
            }
        }

        static string Key(double[] p) => p[0].ToString("F5", CultureInfo.InvariantCulture) + "," + p[1].ToString("F5", CultureInfo.InvariantCulture);

        int Node(double[] p)
        {
            if (index.TryGetValue(Key(p), out int n)) return n;
            nodes.Add(p); adj.Add(new List<(int, Road, double)>());
            return index[Key(p)] = nodes.Count - 1;
        }

        public double[] Point(int n) => nodes[n];
        public Road RoadAt(int n) => adj[n].Select(e => e.Road).FirstOrDefault();
        public (Road Road, double Len) Edge(int a, int b) => adj[a].Where(e => e.To == b).OrderBy(e => e.Len).Select(e => (e.Road, e.Len)).First();

        public int Nearest(double[] p, out double meters)
        {
            int best = Enumerable.Range(0, nodes.Count).OrderBy(n => Geo.Meters(p, nodes[n])).First();
            meters = Geo.Meters(p, nodes[best]);
            return best;
        }

        /// <summary>Shortest path (by length, Dijkstra) from node a to node b, both included; null when unreachable.</summary>
        public List<int> Path(int a, int b)
        {
            var dist = new Dictionary<int, double> { [a] = 0 };
            var prev = new Dictionary<int, int>();
            var queue = new PriorityQueue<int, double>();
            queue.Enqueue(a, 0);
            while (queue.TryDequeue(out int n, out double d))
            {
                if (n == b) break;
                if (d > dist[n]) continue;
                foreach (var e in adj[n])
                    if (!dist.TryGetValue(e.To, out double old) || d + e.Len < old)
                    {
                        dist[e.To] = d + e.Len; prev[e.To] = n;
                        queue.Enqueue(e.To, d + e.Len);
                    }
            }
            if (!dist.ContainsKey(b)) return null;
            var path = new List<int> { b };
            while (path[^1] != a) path.Add(prev[path[^1]]);
            path.Reverse();
            return path;
        }
    }

    public static class Routing
    {
        public static readonly XNamespace Ns = "http://api.tomtom.com/routing";
        const double MaxSnapMeters = 1000;

        public static (int Status, XElement Xml) Error(string description) =>
            (400, new XElement(Ns + "calculateRouteResponse", new XAttribute("formatVersion", "0.0.12"), new XElement(Ns + "error", new XAttribute("description", description))));

        /// <summary>A route through the locations (one leg between each two); with supporting points and two locations,
        /// one leg that passes through the supporting points in order (how the app re-reads a saved route).</summary>
        public static (int Status, XElement Xml) Calculate(RoadGraph g, List<double[]> locations, List<double[]> supporting, bool traffic, DateTimeOffset departure)
        {
            if (locations.Count < 2)
                return Error("Invalid request: at least 2 locations (origin and destination) are needed, got " + locations.Count);
            var legStops = supporting.Count > 0 && locations.Count == 2
                ? new List<List<double[]>> { new[] { locations[0] }.Concat(supporting).Append(locations[1]).ToList() }
                : Enumerable.Range(0, locations.Count - 1).Select(i => new List<double[]> { locations[i], locations[i + 1] }).ToList();

            var legs = new List<List<int>>();
            foreach (var stops in legStops)
            {
                var leg = new List<int>();
                foreach (var stop in stops)
                {
                    int n = g.Nearest(stop, out double off);
                    if (off > MaxSnapMeters)
                        return Error($"Engine error while executing route request: MAP_MATCHING_FAILURE: location {F(stop[0])},{F(stop[1])} is {off:F0} m from the nearest road");
                    if (leg.Count == 0) { leg.Add(n); continue; }
                    // The path picked is the shortest by length, whatever the traffic. TomTom's
                    // calculateRoute picks the fastest route unless routeType asks otherwise.
                    var path = g.Path(leg[^1], n);
                    if (path == null) return Error("Engine error while executing route request: NO_ROUTE_FOUND");
                    leg.AddRange(path.Skip(1));
                }
                legs.Add(leg);
            }

            // All route points in order (a leg's last point repeats as the next leg's first), with the edge leaving each.
            var ids = legs.SelectMany(l => l).ToList();
            var pts = ids.Select(g.Point).ToList();
            var legEnds = legs.Select((l, i) => legs.Take(i + 1).Sum(x => x.Count) - 1).ToList();
            var edges = Enumerable.Range(0, ids.Count - 1).Select(i => legEnds.Contains(i) ? (Road: (Road)null, Len: 0.0) : g.Edge(ids[i], ids[i + 1])).ToList();
            double Free(int i) => edges[i].Road == null ? 0 : edges[i].Len / (edges[i].Road.FreeFlowKmh / 3.6);
            double Live(int i) => edges[i].Road == null ? 0 : edges[i].Len / (edges[i].Road.CurrentKmh / 3.6);
            double Travel(int i) => traffic ? Live(i) : Free(i);

            var route = new XElement(Ns + "route", Summary(0, edges.Count, Free, Live, Travel, traffic, departure, edges));
            var depart = departure;
            for (int l = 0, start = 0; l < legs.Count; start = legEnds[l] + 1, l++)
            {
                var legXml = Summary(start, legEnds[l], Free, Live, Travel, traffic, depart, edges);
                depart = depart.AddSeconds(Math.Round(Enumerable.Range(start, legEnds[l] - start).Sum(Travel)));
                route.Add(new XElement(Ns + "leg", legXml,
                    new XElement(Ns + "points", pts.Skip(start).Take(legEnds[l] - start + 1).Select(p => PointXml("point", p)))));
            }
            // Guidance goes into every answer here, while TomTom's calculateRoute returns it only
            // when the request sets instructionsType.
            route.Add(Sections(edges, Free, Live), Guidance(g, legs, pts, edges, Travel));
            return (200, new XElement(Ns + "calculateRouteResponse", new XAttribute("formatVersion", "0.0.12"),
                new XElement(Ns + "copyright", "Stand-in routing over roads.json"), new XElement(Ns + "privacy", "No data leaves 127.0.0.1"), route));
        }

        static string F(double v) => v.ToString("0.#####", CultureInfo.InvariantCulture);
        static int R(double v) => (int)Math.Round(v);

        public static XElement PointXml(string name, double[] p) =>
            new XElement(Ns + name, new XAttribute("latitude", F(p[0])), new XAttribute("longitude", F(p[1])));

        static XElement Summary(int start, int end, Func<int, double> free, Func<int, double> live, Func<int, double> travel, bool traffic, DateTimeOffset departure, List<(Road Road, double Len)> edges)
        {
            var range = Enumerable.Range(start, Math.Max(0, end - start)).ToList();
            double f = range.Sum(free), lv = range.Sum(live), t = range.Sum(travel);
            // historicTrafficTravelTimeInSeconds is the mean of the free-flow and live times here,
            // whereas TomTom derives it from its historic traffic data.
            return new XElement(Ns + "summary",
                new XElement(Ns + "lengthInMeters", R(range.Sum(i => edges[i].Len))),
                new XElement(Ns + "travelTimeInSeconds", R(t)),
                new XElement(Ns + "trafficDelayInSeconds", traffic ? R(lv) - R(f) : 0),
                new XElement(Ns + "departureTime", departure.ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture)),
                new XElement(Ns + "arrivalTime", departure.AddSeconds(R(t)).ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture)),
                new XElement(Ns + "noTrafficTravelTimeInSeconds", R(f)),
                new XElement(Ns + "historicTrafficTravelTimeInSeconds", R((f + lv) / 2)),
                new XElement(Ns + "liveTrafficIncidentsTravelTimeInSeconds", R(lv)));
        }

        /// <summary>A TRAFFIC section over each run of the route on a road with an incident in the table.</summary>
        static XElement Sections(List<(Road Road, double Len)> edges, Func<int, double> free, Func<int, double> live)
        {
            var runs = new List<(Road Road, int Start, int End, double Delay)>();
            for (int i = 0; i < edges.Count; i++)
            {
                var road = edges[i].Road;
                bool open = runs.Count > 0 && runs[^1].End == i;
                if (road == null && open) runs[^1] = (runs[^1].Road, runs[^1].Start, i + 1, runs[^1].Delay);
                else if (road?.Incident == null) continue;
                else if (open && runs[^1].Road == road) runs[^1] = (road, runs[^1].Start, i + 1, runs[^1].Delay + live(i) - free(i));
                else runs.Add((road, i, i + 1, live(i) - free(i)));
            }
            return new XElement(Ns + "sections", runs.Select(s =>
            {
                double ratio = s.Road.CurrentKmh / s.Road.FreeFlowKmh;
                var cause = new XElement(Ns + "cause", new XElement(Ns + "mainCauseCode", s.Road.MainCause));
                if (s.Road.SubCause > 0) cause.Add(new XElement(Ns + "subCauseCode", s.Road.SubCause));
                return new XElement(Ns + "section",
                    new XElement(Ns + "startPointIndex", s.Start), new XElement(Ns + "endPointIndex", s.End),
                    new XElement(Ns + "sectionType", "TRAFFIC"), new XElement(Ns + "simpleCategory", s.Road.Incident),
                    new XElement(Ns + "effectiveSpeedInKmh", R(s.Road.CurrentKmh)), new XElement(Ns + "delayInSeconds", R(s.Delay)),
                    new XElement(Ns + "magnitudeOfDelay", s.Road.Incident == "ROAD_CLOSURE" ? 4 : s.Delay < 60 ? 1 : s.Delay < 180 ? 2 : 3),
                    new XElement(Ns + "tec", new XElement(Ns + "effectCode", ratio < 0.25 ? 6 : ratio < 0.5 ? 5 : ratio < 0.75 ? 4 : 3),
                        new XElement(Ns + "causes", cause)));
            }));
        }

        /// <summary>Instructions: departure, a turn wherever the road changes, each waypoint reached, arrival.</summary>
        static XElement Guidance(RoadGraph g, List<List<int>> legs, List<double[]> pts, List<(Road Road, double Len)> edges, Func<int, double> travel)
        {
            var offset = new double[pts.Count];
            var time = new double[pts.Count];
            for (int i = 1; i < pts.Count; i++) { offset[i] = offset[i - 1] + edges[i - 1].Len; time[i] = time[i - 1] + travel(i - 1); }
            var list = new List<XElement>();
            void Add(int i, string type, Road road, string maneuver, string verb, double? angle = null)
            {
                // Here countryCode is always DEU, drivingSide is always RIGHT and
                // possibleCombineWithNext is always false. TomTom sets these for each instruction
                // from the road and the maneuver.
                var x = new XElement(Ns + "instruction",
                    new XElement(Ns + "routeOffsetInMeters", R(offset[i])), new XElement(Ns + "travelTimeInSeconds", R(time[i])),
                    new XElement(Ns + "instructionType", type), new XElement(Ns + "street", road.Name), new XElement(Ns + "countryCode", "DEU"));
                if (angle != null) x.Add(new XElement(Ns + "junctionType", "REGULAR"), new XElement(Ns + "turnAngleInDecimalDegrees", R(angle.Value)));
                x.Add(new XElement(Ns + "possibleCombineWithNext", "false"), new XElement(Ns + "drivingSide", "RIGHT"),
                    new XElement(Ns + "maneuver", maneuver), PointXml("point", pts[i]));
                if (!string.IsNullOrEmpty(road.Number)) x.Add(new XElement(Ns + "roadNumbers", new XElement(Ns + "roadNumber", road.Number)));
                var message = new XElement(Ns + "message", verb + " ");
                if (!string.IsNullOrEmpty(road.Number)) message.Add(new XElement(Ns + "roadNumber", road.Number), "/");
                message.Add(new XElement(Ns + "street", road.Name));
                x.Add(message);
                list.Add(x);
            }
            var first = edges.FirstOrDefault(e => e.Road != null).Road ?? g.RoadAt(legs[0][0]);
            Add(0, "LOCATION_DEPARTURE", first, "DEPART", "Leave from");
            int last = -1;   // the last edge driven on a road
            for (int i = 0; i < edges.Count; i++)
            {
                if (edges[i].Road == null) { Add(i, "LOCATION_WAYPOINT", last >= 0 ? edges[last].Road : first, "WAYPOINT_REACHED", "You have reached the waypoint on"); continue; }
                if (last >= 0 && edges[last].Road != edges[i].Road)
                {
                    double a = (Geo.Bearing(pts[i], pts[i + 1]) - Geo.Bearing(pts[last], pts[last + 1]) + 540) % 360 - 180;
                    string side = a > 0 ? "RIGHT" : "LEFT", m = Math.Abs(a) < 20 ? "STRAIGHT" : Math.Abs(a) < 45 ? "BEAR_" + side
                        : Math.Abs(a) < 135 ? "TURN_" + side : Math.Abs(a) < 170 ? "SHARP_" + side : "MAKE_UTURN";
                    string verb = m == "STRAIGHT" ? "Continue straight onto" : m == "MAKE_UTURN" ? "Make a U-turn onto"
                        : (m.Split('_')[0] == "TURN" ? "Turn" : m.Split('_')[0] == "BEAR" ? "Bear" : "Make a sharp") + " " + side.ToLowerInvariant() + " onto";
                    Add(i, "TURN", edges[i].Road, m, verb, a);
                }
                last = i;
            }
            Add(pts.Count - 1, "LOCATION_ARRIVAL", last >= 0 ? edges[last].Road : first, "ARRIVE", "You have arrived at");
            return new XElement(Ns + "guidance", new XElement(Ns + "instructions", list));
        }
    }
}
