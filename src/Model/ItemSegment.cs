/*
 * Combines a set of flow sections into one segment. Delays, travel times and counts are summed
 * over the sections. Speeds are taken as the minimum or the average, depending on the stored
 * "speedType" setting. The update time is the earliest non-default section time. Speed and delay
 * histories from every section are merged into one list per rounded minute.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Traffic_Assistant.Model
{
    public class ItemSegment : BaseItem
    {
        /// <summary>
        /// The setter stores into this field and raises the notification, but the getter always
        /// recomputes from Items, so a value set here is not what is read back.
        /// </summary>
        private int currentSpeed;
        public override int Delay
        {
            get
            {
                if (Items.Count > 0)
                {
                    // Only valid sections add to the delay; if none is valid, the result is 0.
                    if (Items.Any(x => x.IsValid))
                        return Items.Where(x => x.IsValid).Sum(x => x.Delay);
                }
                return 0;
            }
        }


        public override int Count
        {
            get
            {
                if (Items == null)
                    return 0;
                return Items.Count;
            }
        }

        /// <summary>
        /// Returns the current speed of all flow sections, as minimum or average depending on the speed type setting.
        /// </summary>
        public override int CurrentSpeed
        {
            get
            {
                if (Items.Count > 0)
                {
                    if (Items.Any(x => x.CurrentSpeed > 0))
                    {
                        // A setting of "0" picks the slowest section and any other value averages.
                        // For example, speeds 40, 0 and 60 skip the 0, giving a minimum of 40 or
                        // an average of 50; the int cast truncates fractional averages.
                        if (Settings.LoadValueString("speedType") == "0")
                            return (int)Items.Where(x => x.CurrentSpeed > 0).Min(x => x.CurrentSpeed);
                        return (int)Items.Where(x => x.CurrentSpeed > 0).Average(x => x.CurrentSpeed);
                    }
                    return 0;
                }
                return 0;
            }
            set
            {
                currentSpeed = value;
                RaisePropertyChanged(nameof(CurrentSpeed));
            }
        }
        public override int FreeFlowSpeed
        {
            get
            {
                if (Items.Count > 0)
                {
                    // Unlike CurrentSpeed, sections are filtered by IsValid here rather than by a
                    // positive speed.
                    if (Items.Any(x => x.IsValid))
                    {
                        if (Settings.LoadValueString("speedType") == "0")
                            return (int)Items.Where(x => x.IsValid).Min(x => x.FreeFlowSpeed);
                        return (int)Items.Where(x => x.IsValid).Average(x => x.FreeFlowSpeed);
                    }
                }
                return 0;
            }
        }

        public override int FreeTravelTime
        {
            get
            {
                if (Items.Count <= 0)
                    return 0;
                // All sections count toward travel time, valid or not.
                return Items.Sum(x => x.FreeFlowTravelTime);
            }
        }

        public override int CurrentTravelTime
        {
            get
            {
                if (Items.Count <= 0)
                    return 0;
                return Items.Sum(x => x.CurrentTravelTime);
            }
        }
        
        public override enumTrafficEvents TrafficEvent
        {
            get
            {
                // A jam in any single section marks the whole segment as jammed; every other event
                // value collapses to NoEvent.
                if (Items.Any(x => x.TrafficEvent == enumTrafficEvents.TrafficJam))
                    return enumTrafficEvents.TrafficJam;
                return enumTrafficEvents.NoEvent;
            }
        }
        public override DateTime UpdateTime
        {
            get
            {
                // Sections with a default time are ignored, and taking the minimum reports the
                // segment as only as recent as its stalest section.
                if (Items.Where(x => x.UpdateTime != default(DateTime)).Count() <= 0)
                    return default(DateTime);
                return Items.Where(x => x.UpdateTime != default(DateTime)).Min(x => x.UpdateTime);
            }
        }

        private ObservableCollectionEx<SegmentFlowData> items;
        public ObservableCollectionEx<SegmentFlowData> Items
        {
            get { return items; }
            set
            {
                items = value;
                RaisePropertyChanged(nameof(Items));
            }
        }

        public override List<HistoryItem> HistorySpeed
        {
            get
            {
                var list = new List<HistoryItem>();

                foreach (var segment in Items)
                {
                    // Prepending reverses section order, which does not matter because the result
                    // is grouped and sorted by timestamp below.
                    list.InsertRange(0, segment.HistorySpeed);
                }

                // Entries from all sections whose timestamps round, via Settings.RoundUp, to the
                // same minute share one bucket. For example, values 30 and 50 in one bucket yield
                // 30 as the minimum or 40 as the average.
                if (Settings.LoadValueString("speedType") == "0")
                    return list
                       .GroupBy(x => Settings.RoundUp(x.Timestamp, TimeSpan.FromMinutes(1)))
                       .Select(g => new HistoryItem { Timestamp = g.Key, Value = g.Min(s => s.Value) })
                       .OrderBy(o => o.Timestamp).ToList();

                return list
                       .GroupBy(x => Settings.RoundUp(x.Timestamp, TimeSpan.FromMinutes(1)))
                       .Select(g => new HistoryItem { Timestamp = g.Key, Value = (int)g.Average(s => s.Value) })
                       .OrderBy(o => o.Timestamp).ToList();
            }
        }

        public override List<HistoryItem> HistoryDelay
        {
            get
            {
                var list = new List<HistoryItem>();
                foreach (var segment in Items)
                {
                    list.InsertRange(0, segment.HistoryDelay);
                }
                // Per-minute delays are summed across sections, consistent with the Delay
                // property.
                return list
                        .GroupBy(x => Settings.RoundUp(x.Timestamp, TimeSpan.FromMinutes(1)))
                        .Select(g => new HistoryItem { Timestamp = g.Key, Value = g.Sum(s => s.Value) })
                        .OrderBy(o => o.Timestamp).ToList();
            }
        }
        public ItemSegment()
        {
            // The getters read Items.Count or enumerate Items directly, so Items starts as an
            // empty collection.
            Items = new ObservableCollectionEx<SegmentFlowData>();
        }
    }
}
