/*
 * Observable road-segment models that raise change notices for data binding, including for values
 * derived from other properties. The base class holds current speed and travel time, the
 * coordinate path with its computed length, an address, and a validity flag that turns on once a
 * positive travel time arrives. The flow subclass compares current against free-flow values to
 * derive delay and a jam flag, and keeps a rolling fourteen-day history of speed and delay. The
 * routing subclass stores delay and event type as given, maps event plus sub-cause code to a
 * localized description, and defines equality by event and path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using Traffic_Assistant.Model;

namespace Traffic_Assistant
{
    /// <summary>
    /// Common base for flow and routing segments; Delay and TrafficEvent are virtual so each
    /// subclass chooses whether they are computed or stored.
    /// </summary>
    public abstract class BaseSegmentData: ObservableObject
    {
        private int currentSpeed;
        private int currentTravelTime;

        public int CurrentSpeed
        {
            get { return currentSpeed; }
            set { currentSpeed = value; RaisePropertyChanged(nameof(CurrentSpeed)); }
        }
        public int CurrentTravelTime
        {
            get { return currentTravelTime; }
            // Setting travel time also announces Delay, since the flow subclass derives Delay from
            // it. IsValid only ever switches on here: a later value of 0 or less leaves it true.
            set
            {
                currentTravelTime = value; RaisePropertyChanged(nameof(CurrentTravelTime));
                RaisePropertyChanged(nameof(Delay));
                if (currentTravelTime > 0)
                {
                    IsValid = true;
                }
            }
        }
		
		
		point_impl[] coordinates;
        public point_impl[] Coordinates
        {
            get { return this.coordinates; }
            // Distance is derived from the path, so assigning a new array announces Distance too;
            // editing points inside the existing array does not.
            set { this.coordinates = value; RaisePropertyChanged(nameof(Coordinates)); RaisePropertyChanged(nameof(Distance)); }
        }

        public double Distance
        {
            get 
            { 
                // Sums the haversine result for each consecutive pair of points: three points give
                // two legs, and fewer than two points give 0.
                double distance = 0;
                if (this.coordinates != null && this.coordinates.Count() > 1)
                {
                    for (var i = 0; i < this.coordinates.Count() - 1; i++)
                    {
                        distance = distance + HaversineFormula.CalculateDistance(false, coordinates[i].latitude, coordinates[i].longitude, coordinates[i + 1].latitude, coordinates[i + 1].longitude);
                    }
                }
                return distance;
            }
        }

        /// <summary>
        /// Plain stored value in the base; both subclasses override it.
        /// </summary>
        public virtual int Delay {get;set;}

        public virtual enumTrafficEvents TrafficEvent { get; set; } 

        /// <summary>
        /// Returns the point at index Length / 2, which for an even count is the later of the two
        /// central points, e.g. index 2 of 4. With no array it returns a new point with default
        /// coordinates.
        /// </summary>
        public  point_impl MiddlePoint
        {
            get 
            {
                if(coordinates != null)
                {
                   
                    return coordinates[coordinates.Length / 2];
                }
                return new point_impl() { };
            }
        }

        DateTime updateTime;
        public DateTime UpdateTime
        {
            get { return updateTime; }
            set { updateTime = value; RaisePropertyChanged(nameof(UpdateTime)); }
        }
        bool isValid;
        public bool IsValid
        {
            get { return isValid; }
            set { isValid = value; RaisePropertyChanged(nameof(IsValid)); }
        }
        SegmentAddress address;
        public SegmentAddress Address
        {
            get { return address; }
            set { address = value; RaisePropertyChanged(nameof(Address)); }
        }

        /// <summary>
        /// Creates an empty address so Address is non-null until a caller replaces it.
        /// </summary>
        public BaseSegmentData()
        {
            Address = new SegmentAddress();
        }
    }

    /// <summary>
    /// Flow segment measured against free-flow conditions; its delay and jam flag are computed, and
    /// its two history lists start empty from the constructor.
    /// </summary>
    public class SegmentFlowData : BaseSegmentData
    {
        private int freeFlowSpeed;
        private int freeFlowTravelTime;
        private point_impl originPoint;
        private double originZoom;
        private System.Collections.ObjectModel.ObservableCollection<HistoryItem> historySpeed;

        public int FreeFlowSpeed
        {
            get { return freeFlowSpeed; }
            set { freeFlowSpeed = value; RaisePropertyChanged(nameof(FreeFlowSpeed)); }
        }
        public int FreeFlowTravelTime
        {
            get { return freeFlowTravelTime; }
            // Free-flow travel time feeds the Delay getter, so its change is announced as well.
            set { freeFlowTravelTime = value; RaisePropertyChanged(nameof(FreeFlowTravelTime)); RaisePropertyChanged(nameof(Delay)); }
        }
        public point_impl OriginPoint
        {
            get { return originPoint; }
            set { originPoint = value; RaisePropertyChanged(nameof(OriginPoint)); }
        }
        public double OriginZoom
        {
            get { return originZoom; }
            set { originZoom = value; RaisePropertyChanged(nameof(OriginZoom)); }
        }
        public System.Collections.ObjectModel.ObservableCollection<HistoryItem> HistorySpeed
        {
            get { return historySpeed; }
            set { historySpeed = value; RaisePropertyChanged(nameof(HistorySpeed)); }
        }

        /// <summary>
        /// Delay is current minus free-flow travel time, floored at 0: 300 and 240 give 60, while
        /// 200 and 240 give 0 instead of -40.
        /// </summary>
        int delay; public override int Delay
        {
            get
            {
                if(CurrentTravelTime - FreeFlowTravelTime >=0)
                {
                    return CurrentTravelTime - FreeFlowTravelTime;
                }
                return 0;
            }
            set { delay = value; RaisePropertyChanged(nameof(Delay)); }
        }
        private System.Collections.ObjectModel.ObservableCollection<HistoryItem> historyDelay;
        public System.Collections.ObjectModel.ObservableCollection<HistoryItem> HistoryDelay
        {
            get { return historyDelay; }
            set { historyDelay = value; RaisePropertyChanged(nameof(HistoryDelay)); }
        }

        public override enumTrafficEvents TrafficEvent
        {
            get
            {
                // A jam is reported when free-flow speed is more than 2.5 times current speed: 100
                // against 30 gives about 3.33, a jam, while 100 against 40 gives exactly 2.5, no
                // event. With current speed 0 the float division yields infinity, so any positive
                // free-flow speed counts as a jam; a free-flow speed of 0 or less never does.
                if(freeFlowSpeed > 0 && ((float)freeFlowSpeed/(float)CurrentSpeed > 2.5))
                {
                    return enumTrafficEvents.TrafficJam;
                }
                return enumTrafficEvents.NoEvent;
            }
        }

        /// <summary>
        /// Appends one timestamped sample of current speed and delay to the two histories, first
        /// dropping samples older than 14 days; nothing happens while the segment is not valid.
        /// </summary>
        public void AddHistoryValue()
        {
            if(!IsValid)
            {
                return;
            }
            // ToList takes a snapshot before removal, because removing from an
            // ObservableCollection while enumerating it would throw.
            HistorySpeed.ToList().Where(x => x.Timestamp < DateTime.Now.Subtract(TimeSpan.FromDays(14))).ToList().ForEach(o => HistorySpeed.Remove(o));
            HistoryDelay.ToList().Where(x => x.Timestamp < DateTime.Now.Subtract(TimeSpan.FromDays(14))).ToList().ForEach(o => HistoryDelay.Remove(o));
            HistorySpeed.Add(new HistoryItem() { Timestamp = DateTime.Now, Value = CurrentSpeed });
            HistoryDelay.Add(new HistoryItem() { Timestamp = DateTime.Now, Value = Delay });
        }

        public SegmentFlowData()
        {
            HistoryDelay = new System.Collections.ObjectModel.ObservableCollection<HistoryItem>();
            HistorySpeed = new System.Collections.ObjectModel.ObservableCollection<HistoryItem>();
        }
    }

    /// <summary>
    /// Routing segment whose delay, event type, sub-cause code and point index range are set from
    /// outside rather than computed.
    /// </summary>
    public class SegmentRoutingData : BaseSegmentData
    {
        /// <summary>
        /// Stores Delay directly, unlike the flow subclass which derives it from travel times.
        /// </summary>
        private int delay; public override int Delay
        {
            get { return delay; }
            set { delay = value; RaisePropertyChanged(nameof(Delay)); }
        }
        private int offsetFromStart;
        public int OffsetFromStart
        {
            get { return offsetFromStart; }
            set { offsetFromStart = value; RaisePropertyChanged(nameof(OffsetFromStart)); }
        }
        private enumTrafficEvents trafficEvent; public override enumTrafficEvents TrafficEvent
        {
            get { return trafficEvent; }
            set { trafficEvent = value; RaisePropertyChanged(nameof(TrafficEvent)); }
        }

        private int subCauseCode;
        public int SubCauseCode
        {
            get { return subCauseCode; }
            set { subCauseCode = value; RaisePropertyChanged(nameof(SubCauseCode)); }
        }



        int startPointIndex;
        public int StartPointIndex { 
            get { return startPointIndex; } 
            set { startPointIndex = value;RaisePropertyChanged(nameof(StartPointIndex)); } 
        }
        int endPointIndex;
        public int EndPointIndex { 
            get { return endPointIndex; } 
            set { endPointIndex = value; RaisePropertyChanged(nameof(EndPointIndex)); } 
        }
        /// <summary>
        /// Localized text chosen first by event type and then by sub-cause code; unlisted codes
        /// fall back to the event's general string, and unlisted event types to the generic traffic
        /// string. It reads strings through the application context, so it needs a running Android
        /// app. Example: Accident with code 3 gives the left_right_accident string, with code 9 the
        /// plain accident string.
        /// </summary>
        public string EventDescription
        {
            get
            {
                // For a jam only code 1 gives the jam text; every other code, including 0, reads
                // as slow traffic.
                if (TrafficEvent == enumTrafficEvents.TrafficJam)
                {
                    if (SubCauseCode == 1)
                    {
                        return Android.App.Application.Context.GetString(Resource.String.TrafficJam);
                    }
                    return Android.App.Application.Context.GetString(Resource.String.slow_traffic);
                }
                // NoEvent maps to the invalid string rather than to an empty one.
                if (TrafficEvent == enumTrafficEvents.NoEvent)
                {
                    return Android.App.Application.Context.GetString(Resource.String.invalid);
                }
                if (TrafficEvent == enumTrafficEvents.Accident)
                {
                    if (SubCauseCode == 1)
                        return Android.App.Application.Context.GetString(Resource.String.lane_accident);
                    if (SubCauseCode == 2)
                        return Android.App.Application.Context.GetString(Resource.String.left_accident);
                    if (SubCauseCode == 3)
                        return Android.App.Application.Context.GetString(Resource.String.left_right_accident);
                    if (SubCauseCode == 4)
                        return Android.App.Application.Context.GetString(Resource.String.middle_lane_accident);
                    if (SubCauseCode == 5)
                        return Android.App.Application.Context.GetString(Resource.String.middle_right_accident);
                    if (SubCauseCode == 6)
                        return Android.App.Application.Context.GetString(Resource.String.multi_vehicle_crash);
                    if (SubCauseCode == 7)
                        return Android.App.Application.Context.GetString(Resource.String.right_accident);
                    else
                        return Android.App.Application.Context.GetString(Resource.String.accident);
                }
                if (TrafficEvent == enumTrafficEvents.BrokenDownVehicles)
                {
                    if (SubCauseCode == 1)
                        return Android.App.Application.Context.GetString(Resource.String.BrokenDownVehicles);
                    if (SubCauseCode == 2)
                        return Android.App.Application.Context.GetString(Resource.String.flat_tires);
                    return Android.App.Application.Context.GetString(Resource.String.broken_down);
                }
                if (TrafficEvent == enumTrafficEvents.RoadWork)
                {
                    if (SubCauseCode == 1)
                        return Android.App.Application.Context.GetString(Resource.String.long_term_construction);
                    if (SubCauseCode == 2)
                        return Android.App.Application.Context.GetString(Resource.String.roadworks_mobile);
                    if (SubCauseCode == 3)
                        return Android.App.Application.Context.GetString(Resource.String.snow_removal);
                    return Android.App.Application.Context.GetString(Resource.String.RoadWork);
                }
                if (TrafficEvent == enumTrafficEvents.NarrowLines)
                {
                    if (SubCauseCode == 1)
                        return Android.App.Application.Context.GetString(Resource.String.lane_narrow);
                    if (SubCauseCode == 2)
                        return Android.App.Application.Context.GetString(Resource.String.temp_change);
                    if (SubCauseCode == 3)
                        return Android.App.Application.Context.GetString(Resource.String.reduced_number_of_lanes);
                    if (SubCauseCode == 4)
                        return Android.App.Application.Context.GetString(Resource.String.temp_change);
                    return Android.App.Application.Context.GetString(Resource.String.NarrowLines);
                }
                if (TrafficEvent == enumTrafficEvents.SlipperyRoad)
                {
                    if (SubCauseCode == 1)
                        return Android.App.Application.Context.GetString(Resource.String.black_ice);
                    if (SubCauseCode == 2)
                        return Android.App.Application.Context.GetString(Resource.String.road_frost_won_road);
                    if (SubCauseCode == 3)
                        return Android.App.Application.Context.GetString(Resource.String.road_frost);
                    if (SubCauseCode == 4)
                        return Android.App.Application.Context.GetString(Resource.String.dirt);
                    if (SubCauseCode == 5)
                        return Android.App.Application.Context.GetString(Resource.String.ground_water);
                    if (SubCauseCode == 6)
                        return Android.App.Application.Context.GetString(Resource.String.mist_dripping);
                    if (SubCauseCode == 7)
                        return Android.App.Application.Context.GetString(Resource.String.snow_in_a_row);
                    if (SubCauseCode == 8)
                        return Android.App.Application.Context.GetString(Resource.String.snow);
                    if (SubCauseCode == 9)
                        return Android.App.Application.Context.GetString(Resource.String.loose_material_on_road);
                    if (SubCauseCode == 10)
                        return Android.App.Application.Context.GetString(Resource.String.standing_water);
                    return Android.App.Application.Context.GetString(Resource.String.SlipperyRoad);
                }
                if (TrafficEvent == enumTrafficEvents.Aquaplaning)
                {
                    return Android.App.Application.Context.GetString(Resource.String.aquaplaning);
                }
                if (TrafficEvent == enumTrafficEvents.Precipitation)
                {
                    if (SubCauseCode == 1)
                        return Android.App.Application.Context.GetString(Resource.String.heavy_rain);
                    if (SubCauseCode == 2)
                        return Android.App.Application.Context.GetString(Resource.String.heavy_snow);
                    if (SubCauseCode == 3)
                        return Android.App.Application.Context.GetString(Resource.String.hail);
                    return Android.App.Application.Context.GetString(Resource.String.precipitation);
                }


                return Android.App.Application.Context.GetString(Resource.String.traffic);
            }
        }


        /// <summary>
        /// Two routing segments are equal when their event types match and both have non-null paths
        /// whose points compare equal in order under SequenceEqual's default comparer; a null path
        /// on either side makes them unequal, even to itself.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is SegmentRoutingData)
            {
                if ((obj as SegmentRoutingData).TrafficEvent == this.TrafficEvent && 
                    (obj as SegmentRoutingData).Coordinates != null && this.Coordinates != null && 
                    (obj as SegmentRoutingData).Coordinates.SequenceEqual(this.Coordinates))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Hashes only the event type, which equal objects always share, so it stays consistent
        /// with Equals; segments differing only in path get the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            return TrafficEvent.GetHashCode();
        }
    }
}
