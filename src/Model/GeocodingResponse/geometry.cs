/*
 * Maps a geometry element: a point location as decimal lat and lng, the location_type text, and
 * the viewport and bounds boxes defined elsewhere in this namespace.
 */
using System.Xml.Serialization;

namespace Traffic_Assistant.Model.GeocodingResponse
{
    public partial class geometry
    {
        [XmlElement("location")]
        public location location { get; set; }
        [XmlElement("location_type")]
        public location_type location_type { get; set; }
        [XmlElement("viewport")]
        public viewport viewport { get; set; }
        /// <summary>
        /// Stays null when the geometry carries no bounds element.
        /// </summary>
        [XmlElement("bounds")]
        public bounds bounds { get; set; }
    }
    public partial class location
    {
        [XmlElement("lng")]
        public locationlng locationlng { get; set; }
        [XmlElement("lat")]
        public locationlat locationlat { get; set; }
    }
    public partial class locationlat
    {
        /// <summary>
        /// Text is parsed as a decimal, as for locationlng.
        /// </summary>
        [XmlText]
        public decimal Value { get; set; }
    }
    public partial class locationlng
    {
        [XmlText]
        public decimal Value { get; set; }
    }
    public partial class location_type
    {
        [XmlText]
        public string Value { get; set; }
    }
}
