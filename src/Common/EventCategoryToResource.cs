/*
 * Maps a traffic event category to the drawable resource id of its icon, so each kind of event can
 * be shown with a matching image.
 */
using Traffic_Assistant.Model;

namespace Traffic_Assistant
{
    public static class EventCategoryToResource
    {
        public static int GetResource(enumTrafficEvents myEvent)
        {
            switch (myEvent)
            {
                case enumTrafficEvents.TrafficJam:
                    return Resource.Drawable.ic_trafic_jam;
                case enumTrafficEvents.Accident:
                    return Resource.Drawable.ic_accident;
                case enumTrafficEvents.RoadClosure:
                    return Resource.Drawable.ic_road_closed;
                case enumTrafficEvents.RoadWork:
                    return Resource.Drawable.ic_road_work;
                case enumTrafficEvents.SlipperyRoad:
                    return Resource.Drawable.ic_road_slippery;
                // Aquaplaning reuses the slippery-road icon, so two categories share one drawable.
                case enumTrafficEvents.Aquaplaning:
                    return Resource.Drawable.ic_road_slippery;
                case enumTrafficEvents.NarrowLines:
                    return Resource.Drawable.ic_narrow_lines;
                case enumTrafficEvents.Precipitation:
                    return Resource.Drawable.ic_rain;
                // Any other enum value, including an integer cast to the enum type, gets the
                // generic alert icon, so the method never throws.
                default:
                    return Resource.Drawable.ic_alert_traffic;
            }
        }
    }
}
