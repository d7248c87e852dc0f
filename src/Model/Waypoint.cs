/*
 * A route waypoint combining its kind, coordinates and address, with checks for unset coordinates
 * and for edit-box text that differs from the resolved address.
 */
namespace Traffic_Assistant.Model
{
    public class Waypoint : GalaSoft.MvvmLight.ObservableObject
    {
        public enumWaypoints PointType { get; set; }
        public point_impl Point { get; set; }
        public SegmentAddress WaypointAddress { get; set; }
        /// <summary>
        /// Coordinates of exactly 0,0 count as unset.
        /// </summary>
        public bool IsValid
        {
            get { return !(Point.latitude == 0 && Point.longitude == 0); }
        }

        /// <summary>
        /// True only when EditBoxAddress is non-empty and not equal to AddressString.
        /// </summary>
        public bool Changed
        {
            get
            {
                return !(WaypointAddress?.AddressString == WaypointAddress?.EditBoxAddress) && !string.IsNullOrEmpty(WaypointAddress.EditBoxAddress);
            }
        }

        public Waypoint()
        {
            Point = new point_impl();
            WaypointAddress = new SegmentAddress();
        }
    }
}
