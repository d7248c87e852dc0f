/*
 * Lists kinds of traffic event, from specific road conditions to the general Other and NoEvent
 * values.
 */
namespace Traffic_Assistant.Model
{
    public enum enumTrafficEvents
    {
        RoadClosure,
        TrafficJam,
        Accident,
        BrokenDownVehicles,
        SlipperyRoad,
        Precipitation,
        Aquaplaning,
        RoadWork,
        NarrowLines,
        Other,
        NoEvent,
        Jam
    }
}
