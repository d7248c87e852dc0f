/*
 * ItemRoute models one route: its waypoints, turn instructions, polyline points and traffic
 * segments (Items), with aggregate traffic figures derived from those segments. Delay,
 * TrafficEvent and CurrentSpeed are recomputed from Items on every read, while Distance,
 * CurrentTravelTime, FreeTravelTime and UpdateTime are stored values set from outside.
 * AddHistoryValue samples the derived speed and delay into in-memory lists kept for 14 days, and
 * HistorySpeed and HistoryDelay bucket those samples by minute. Waypoint roles are re-tagged on
 * every collection change, which UpdateStartPosition relies on when it puts the GPS position
 * first. FillInstructions should run only after Instructions, RoutePoints and Items are all
 * filled, because it links instructions to segment indices and writes segment offsets.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
using System.Collections.ObjectModel;
using Android.Locations;
using System.Runtime.Serialization;
using Microsoft.AppCenter.Crashes;

namespace Traffic_Assistant.Model
{
    public class ItemRoute : BaseItem
    {
        /// <summary>
        /// Every backing field is marked IgnoreDataMember, so a data-contract serializer skips the
        /// fields themselves.
        /// </summary>
        [IgnoreDataMember]
        private ObservableCollection<Waypoint> waypoints;

        [IgnoreDataMember]
        private bool startFromGPS;

        [IgnoreDataMember]
        private ObservableCollection<Instruction> instructions;

        [IgnoreDataMember]
        private int distance;

        [IgnoreDataMember]
        private int currentTravelTime;

        [IgnoreDataMember]
        private int currentSpeed;

        [IgnoreDataMember]
        private int freeTravelTime;

        [IgnoreDataMember]
        private DateTime updateTime;

        [IgnoreDataMember]
        private List<point_impl> routePoints;

        /// <summary>
        /// Traffic segments for the route; FillInstructions reads their StartPointIndex and
        /// EndPointIndex as indices into RoutePoints.
        /// </summary>
        [IgnoreDataMember]
        private ObservableCollectionEx<SegmentRoutingData> items;

        [IgnoreDataMember]
        private List<HistoryItem> historyDelayMem;

        [IgnoreDataMember]
        private List<HistoryItem> historySpeedMem;


        public ObservableCollection<Waypoint> Waypoints
        {
            get { return waypoints; }
            set
            {
                waypoints = value;
                RaisePropertyChanged("Waypoints");
            }
        }

        public bool StartFromGPS
        {
            get { return startFromGPS; }
            set
            {
                startFromGPS = value;
                RaisePropertyChanged("StartFromGPS");
            }
        }

        public ObservableCollection<Instruction> Instructions
        {
            get { return instructions; }
            set
            {
                instructions = value;
                RaisePropertyChanged("Instructions");
            }
        }

        public override int Delay
        {
            // Sums the segment delays. If that sum is 0, the code falls back to CurrentTravelTime
            // minus FreeTravelTime, but only when that gap exceeds 60 and some segment is a jam.
            // For example, with 900 and 780, no segment delays and one TrafficJam segment, the
            // result is 120.
            get { 
                int d=0;
                
                if (Items.Count>0)
                    d=Items.Sum(x => x.Delay);
                else
                    d=0;

                if (d == 0 && CurrentTravelTime - FreeTravelTime > 60 && Items?.Any(x=>x.TrafficEvent== enumTrafficEvents.TrafficJam)==true)
                    d = CurrentTravelTime - FreeTravelTime;
                
                return d;
            }
        }

        /// <summary>
        /// Returns 0 rather than throwing when Items has not been assigned.
        /// </summary>
        public override int Count
        {
            get
            {
                if (Items == null)
                    return 0;
                else
                    return Items.Count;
            }
        }

        public override enumTrafficEvents TrafficEvent
        {
            // Checks event types in a fixed priority order, so one jam segment outranks any number
            // of accidents. For example, segments with Accident and RoadWork give Accident, and no
            // segments give NoEvent.
            get
            {
                if (Items.Any(x => x.TrafficEvent == enumTrafficEvents.TrafficJam))
                    return enumTrafficEvents.TrafficJam;
                if (Items.Any(x => x.TrafficEvent == enumTrafficEvents.RoadClosure))
                    return enumTrafficEvents.RoadClosure;
                if (Items.Any(x => x.TrafficEvent == enumTrafficEvents.Accident))
                    return enumTrafficEvents.Accident;
                if (Items.Any(x => x.TrafficEvent == enumTrafficEvents.RoadWork))
                    return enumTrafficEvents.RoadWork;
                if (Items.Any(x => x.TrafficEvent == enumTrafficEvents.NarrowLines))
                    return enumTrafficEvents.NarrowLines;
                if (Items.Any(x => x.TrafficEvent == enumTrafficEvents.Other))
                    return enumTrafficEvents.Other;
                return enumTrafficEvents.NoEvent;
            }
        }

        public int Distance
        {
            get { return distance; }
            set
            {
                distance = value;
                RaisePropertyChanged("Distance");
            }
        }

        public override int CurrentTravelTime
        {
            get { return currentTravelTime; }
            set
            {
                currentTravelTime = value;
                RaisePropertyChanged("CurrentTravelTime");
            }
        }

        public override int CurrentSpeed
        {
            // Segments with speed 0 or below are ignored. The "speedType" setting picks the
            // result: "0" gives the slowest segment and any other value gives the truncated
            // average. For speeds 0, 40 and 55, that is 40 or 47. The result is 0 with no segments
            // or no positive speed.
            get
            {
                if (Items.Count > 0)
                {
                    if (Items.Any(x => x.CurrentSpeed > 0))
                    {
                        if (Settings.LoadValueString("speedType")!="0")
                            return (int)Items.Where(x => x.CurrentSpeed > 0).Average(x => x.CurrentSpeed);
                        else
                            return Items.Where(x => x.CurrentSpeed > 0).Min(x => x.CurrentSpeed);
                    }
                        
                    else
                        return 0;
                    
                }
                else
                    return 0;
            }
            set
            {
                currentSpeed = value;
                base.RaisePropertyChanged("CurrentSpeed");
            }
        }

        public override int FreeTravelTime
        {
            get { return freeTravelTime; }
            set
            {
                freeTravelTime = value;
                RaisePropertyChanged("FreeTravelTime");
            }
        }

        public override DateTime UpdateTime
        {
            get { return updateTime; }
            set
            {
                updateTime = value;
                base.RaisePropertyChanged("UpdateTime");
            }
        }

        public List<point_impl> RoutePoints
        {
            get { return routePoints; }
            set
            {

                routePoints = value;
                RaisePropertyChanged("RoutePoints");
            }
        }

        public ObservableCollectionEx<SegmentRoutingData> Items
        {
            get { return items; }
            set
            {
                items = value;
                RaisePropertyChanged("Items");
            }
        }
        public List<HistoryItem> HistoryDelayMem
        {
            get { return historyDelayMem; }
            set
            {
                historyDelayMem = value;
                RaisePropertyChanged("HistoryDelayMem");
            }
        }

        public List<HistoryItem> HistorySpeedMem
        {
            get { return historySpeedMem; }
            set
            {
                historySpeedMem = value;
                RaisePropertyChanged("HistorySpeedMem");
            }
        }

        /// <summary>
        /// Built fresh on each read from HistorySpeedMem. Samples are grouped by the one-minute key
        /// from Settings.RoundUp, each bucket keeps its highest value, and the buckets come back in
        /// key order. Two samples in the same minute with values 30 and 45 become one point with
        /// 45.
        /// </summary>
        public override List<HistoryItem> HistorySpeed
        {
            get
            {
                return (from x in historySpeedMem
                     group x by Settings.RoundUp(x.Timestamp, TimeSpan.FromMinutes(1)) into g
                     orderby g.Key
                     select new HistoryItem
                     {
                         Timestamp = g.Key,
                         Value = g.Max(s => s.Value) //максимальное
                     }).ToList(); ;
            }
        }
        /// <summary>
        /// Same minute bucketing and per-bucket maximum as HistorySpeed, applied to the raw delay
        /// samples.
        /// </summary>
        public override List<HistoryItem> HistoryDelay
        {
            get
            {
                return (from x in historyDelayMem
                     group x by Settings.RoundUp(x.Timestamp, TimeSpan.FromMinutes(1)) into g
                     orderby g.Key
                     select new HistoryItem
                     {
                         Timestamp = g.Key,
                         Value = g.Max(s => s.Value)
                     }).ToList(); ;
            }
        }

        /// <summary>
        /// Should be called after Items is refreshed, because the sampled speed and delay are
        /// computed from the segments at that moment.
        /// </summary>
        public void AddHistoryValue()
        {
            // Samples older than 14 days are found on a ToList copy and then removed from the real
            // list, so the list is not modified while it is being enumerated.
            historySpeedMem.ToList().Where(x => x.Timestamp < DateTime.Now.Subtract(TimeSpan.FromDays(14))).ToList().ForEach(o => historySpeedMem.Remove(o));
            historyDelayMem.ToList().Where(x => x.Timestamp < DateTime.Now.Subtract(TimeSpan.FromDays(14))).ToList().ForEach(o => historyDelayMem.Remove(o));

            // Both samples get their own DateTime.Now call, so their timestamps can differ
            // slightly, though normally they fall in the same minute bucket.
            historySpeedMem.Add(new HistoryItem { Timestamp = DateTime.Now, Value = this.CurrentSpeed });
            historyDelayMem.Add(new HistoryItem { Timestamp = DateTime.Now, Value = this.Delay });
            
        }

        public ItemRoute() : base() {
            Items = new ObservableCollectionEx<SegmentRoutingData>();
            Waypoints = new ObservableCollection<Waypoint>();
            Instructions = new ObservableCollection<Instruction>();
            RoutePoints = new List<point_impl>();
            HistorySpeed = new List<HistoryItem>();
            HistorySpeedMem = new List<HistoryItem>();
            HistoryDelay = new List<HistoryItem>();
            HistoryDelayMem = new List<HistoryItem>();
            // The handler is attached to this collection instance only; a collection assigned
            // later through the Waypoints setter is not subscribed.
            Waypoints.CollectionChanged += Waypoints_CollectionChanged;

        }

        /// <summary>
        /// Re-tags every waypoint on any change. The first becomes StartPoint, the last becomes
        /// FinishPoint when there are at least two, and the rest become Waypoint. Three waypoints
        /// give Start, Waypoint, Finish, and a single one stays StartPoint.
        /// </summary>
        private void Waypoints_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            foreach (var waypoint in Waypoints)
            {
                waypoint.PointType = enumWaypoints.Waypoint;
                if (Waypoints.IndexOf(waypoint) == 0)
                    waypoint.PointType = enumWaypoints.StartPoint;

                if (Waypoints.Count > 1 && Waypoints.IndexOf(waypoint) == Waypoints.Count - 1)
                    waypoint.PointType = enumWaypoints.FinishPoint;

            }
        }

        /// <summary>
        /// Does nothing unless StartFromGPS is set and a location is given. Latitude and longitude
        /// are narrowed from double to float.
        /// </summary>
        public void UpdateStartPosition(Location myLocation, bool recreatePoint = false)
        {
            if (!StartFromGPS || myLocation == null)
                return;

            // Looks up the current start by its tag, which relies on the re-tagging handler
            // keeping the first waypoint marked StartPoint.
            Waypoint wp = Waypoints.FirstOrDefault(x => x.PointType == enumWaypoints.StartPoint);
            if (recreatePoint)
            {

                if (wp != null)
                    Waypoints.Remove(wp);

                // Removing and inserting at index 0 both raise CollectionChanged, so the roles are
                // re-tagged and the old first waypoint loses its StartPoint tag.
                Waypoints.Insert(0, new Waypoint { PointType = enumWaypoints.StartPoint, Point = new point_impl() { latitude = (float)myLocation?.Latitude, longitude = (float)myLocation?.Longitude } });
            }
            else
            {
                // Moving the existing start in place changes only its Point, so no collection
                // change and no re-tagging occur.
                if (wp != null)
                    wp.Point = new point_impl() { latitude = (float)myLocation?.Latitude, longitude = (float)myLocation?.Longitude };
                else
                    Waypoints.Insert(0, new Waypoint { PointType = enumWaypoints.StartPoint, Point = new point_impl() { latitude = (float)myLocation?.Latitude, longitude = (float)myLocation?.Longitude } });
            }
        }
        
        public void FillInstructions()
        {
            try
            {
                for (int i = 0; i < Instructions.Count; i++)
                {
                    // Tries an exact float match of the instruction's point against the route
                    // polyline.
                    var instructionPointIndex = RoutePoints.FindIndex(o => o.latitude == Instructions[i].point.latitude && o.longitude == Instructions[i].point.longitude);

                    // Without an exact match, the route point with the smallest haversine distance
                    // is used instead. An empty RoutePoints makes First throw, and that is caught
                    // below.
                    if (instructionPointIndex == -1) //close enough
                    {
                        var nearest = RoutePoints.Select(y => new point_impl() {  latitude= y.latitude, longitude= y.longitude
                                                                            }).OrderBy(y=>Math.Abs( HaversineFormula.CalculateDistance(false,                                                                                      
                                                                                    Instructions[i].point.latitude, Instructions[i].point.longitude,
                                                                                    y.latitude, y.longitude ))).First();

                        instructionPointIndex = RoutePoints.FindIndex(o => o.latitude == nearest.latitude && o.longitude == nearest.longitude);
                    }

                    IEnumerable<int> tmp;
                    if (i < Instructions.Count - 1)
                    {
                        // The next instruction's route index sets the end of the half-open range
                        // of segments owned by this instruction.
                        var instructionNextPointIndex = RoutePoints.FindIndex(o => o.latitude == Instructions[i+1].point.latitude && o.longitude == Instructions[i + 1].point.longitude);

                        if (instructionNextPointIndex == -1)
                        {
                            var nearest = RoutePoints.Select(y => new point_impl()
                            {
                                latitude = y.latitude,
                                longitude = y.longitude
                            }).OrderBy(y => Math.Abs(HaversineFormula.CalculateDistance(false,
                                                                                      Instructions[i+1].point.latitude, Instructions[i + 1].point.longitude,
                                                                                    y.latitude, y.longitude))).First();

                            instructionNextPointIndex = RoutePoints.FindIndex(o => o.latitude == nearest.latitude && o.longitude == nearest.longitude);
                        }

                        // Keeps segments whose start index lies in [this, next) and drops any
                        // segment nested in another segment of the same event type. For example,
                        // with Jam segments 12–30 and 15–25 and the range 10–50, only 12–30 is
                        // kept. Two identical segments both stay, because neither strictly
                        // contains the other. The last instruction takes every segment starting at
                        // or after it, with no nesting filter.
                        tmp = from y in Items.Select((o, index) => new { Index = index, segment = o })
                                                              .Where(y => y.segment.StartPointIndex >= instructionPointIndex && y.segment.StartPointIndex < instructionNextPointIndex
                                                                                                                        && !Items.Any(z => z.TrafficEvent == y.segment.TrafficEvent && (z.StartPointIndex <= y.segment.StartPointIndex && z.EndPointIndex > y.segment.EndPointIndex
                                                                                                                                                            || z.StartPointIndex < y.segment.StartPointIndex && z.EndPointIndex >= y.segment.EndPointIndex )))
                              select y.Index;
                    }
                    else
                        tmp = from y in Items.Select((o, index) => new { Index = index, segment = o })
                                                              .Where(y => y.segment.StartPointIndex >= instructionPointIndex)
                              select y.Index;

                    // Copies the lazy query into a list, while the loop below enumerates the query
                    // again.
                    Instructions[i].Events = new List<int>(tmp);

                    // Offsets are written only for segments matched to instructions other than the
                    // last.
                    if (i < Instructions.Count - 1)
                    foreach (int z in tmp)
                    {
                        // Adds to the instruction's route offset the straight-line haversine
                        // distance to the segment's first coordinate. That distance is rounded to
                        // a whole number by Convert.ToInt16 before being multiplied by 1000. With
                        // an offset of 2000 and a distance of 1.4, the result is 3000. A result
                        // beyond Int16 range throws OverflowException.
                        Items[z].OffsetFromStart = Instructions[i].routeOffsetInMeters + Convert.ToInt16(HaversineFormula.CalculateDistance(false,
                        Instructions[i].point.latitude, Instructions[i].point.longitude,
                        Items[z].Coordinates[0].latitude, Items[z].Coordinates[0].longitude)) * 1000;

                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is reported to App Center and swallowed. Instructions processed
                // before the failure keep their new Events and offsets, and the later ones are
                // left unchanged.
                Crashes.TrackError(ex);
            }
           
        }
    }
}
