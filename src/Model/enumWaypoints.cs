/*
 * Classifies route points by role: start, intermediate waypoint, or finish.
 */
namespace Traffic_Assistant.Model
{
    public enum enumWaypoints
    {
        StartPoint,
        Waypoint,
        FinishPoint
    }
}
