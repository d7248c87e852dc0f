/*
 * Base model for a monitored traffic item: speed, travel-time and delay figures, an event kind,
 * and speed and delay histories kept out of data-contract serialization. Name, CheckTime and
 * RecurancyDay raise change notifications for bindings; the auto-properties do not. Delay in
 * seconds feeds DelayTime, which DelayUserFriendly turns into whole minutes rounded up.
 * HistoryItem pairs a timestamp with one integer sample.
 */
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.Serialization;

namespace Traffic_Assistant.Model
{
    public abstract class BaseItem : GalaSoft.MvvmLight.ObservableObject
    {
        public virtual int CurrentSpeed { get; set; }
        public virtual int CurrentTravelTime { get; set; }
        public virtual int FreeFlowSpeed { get; set; }
        public virtual int FreeTravelTime { get; set; }
        public virtual int Delay { get; set; }
        /// <summary>
        /// Converts Delay seconds to a TimeSpan; if the conversion throws, the zero default is
        /// returned.
        /// </summary>
        public TimeSpan DelayTime
        {
            get
            {
                TimeSpan delay = TimeSpan.FromSeconds(0);
                try
                {
                    delay = TimeSpan.FromSeconds(Delay);
                }
                catch
                {
                }
                return delay;
            }
        }
        /// <summary>
        /// Whole minutes of delay, with any leftover seconds rounded up to one more minute. For
        /// example, Delay 3725 s is 1 h 2 min 5 s, giving 60 + 2 + 1 = 63. Returns 0 if anything
        /// throws.
        /// </summary>
        public int DelayUserFriendly
        {
            get
            {
                int ret = 0;
                try
                {
                    ret = ret + (DelayTime.Hours * 60);
                    ret = ret + DelayTime.Minutes;
                    ret = ret + (DelayTime.Seconds > 0 ? 1 : 0);
                }
                catch
                {
                }
                return ret;
            }
        }
        public virtual int Count { get; set; }
        public virtual DateTime UpdateTime { get; set; }
        public virtual enumTrafficEvents TrafficEvent { get; set; }
        [IgnoreDataMember]
        public virtual List<HistoryItem> HistorySpeed { get; set; }
        [IgnoreDataMember]
        public virtual List<HistoryItem> HistoryDelay { get; set; }
        [IgnoreDataMember]
        private string name;
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                RaisePropertyChanged("Name");
            }
        }
        [IgnoreDataMember]
        private TimeSpan checkTime;
        public TimeSpan CheckTime
        {
            get
            {
                return checkTime;
            }
            set
            {
                checkTime = value;
                RaisePropertyChanged("CheckTime");
            }
        }
        [IgnoreDataMember]
        private bool[] recurancyDay;
        public bool[] RecurancyDay
        {
            get
            {
                return recurancyDay;
            }
            set
            {
                recurancyDay = value;
                RaisePropertyChanged("RecurancyDay");
            }
        }

        /// <summary>
        /// Starts with seven recurrence flags, all false.
        /// </summary>
        public BaseItem()
        {
            RecurancyDay = new bool[7];
        }
    }

    /// <summary>
    /// One history sample: when it was taken and its integer value.
    /// </summary>
    public class HistoryItem
    {
        public DateTime Timestamp { get; set; }
        public int Value { get; set; }
    }
}
