/*
 * Observable summary of one route segment: delay, current speed, offset from the start and the
 * routing events on it. Events is a plain List, so only assigning a new list raises a change
 * notice; adding or removing items in place does not.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight;

namespace Traffic_Assistant
{
    public class SegmentDetailData: ObservableObject
    {
        private int delay;
        private int currentSpeed;
        private int offsetFromStart;
        private List<SegmentRoutingData> events;

        public int Delay
        {
            get { return delay; }
            set { delay = value; RaisePropertyChanged(nameof(Delay)); }
        }
        public int CurrentSpeed
        {
            get { return currentSpeed; }
            set { currentSpeed = value; RaisePropertyChanged(nameof(CurrentSpeed)); }
        }
        public int OffsetFromStart
        {
            get { return offsetFromStart; }
            set
            {
                offsetFromStart = value; RaisePropertyChanged(nameof(OffsetFromStart));
            }
        }

        public List<SegmentRoutingData> Events
        {
            get { return events; }
            set
            {
                events = value;
                RaisePropertyChanged(nameof(Events));
            }
        }

    }
}
