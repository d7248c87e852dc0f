/*
 * Maps a viewport element to its southwest and northeast corners, each with lat and lng parsed as
 * decimals from element text; the classes mirror those of bounds.
 */
using System.Xml.Serialization;

namespace Traffic_Assistant.Model.GeocodingResponse
{
    public partial class viewport
    {
        /// <summary>
        /// Each corner stays null if its element is absent.
        /// </summary>
        [XmlElement("southwest")]
        public viewportsouthwest viewportsouthwest { get; set; }
        [XmlElement("northeast")]
        public viewportnortheast viewportnortheast { get; set; }
    }
    public partial class viewportnortheast
    {
        [XmlElement("lat")]
        public viewportnortheastlat viewportnortheastlat { get; set; }
        [XmlElement("lng")]
        public viewportnortheastlng viewportnortheastlng { get; set; }
    }
    public partial class viewportnortheastlat
    {
        /// <summary>
        /// Text that is not a valid decimal makes deserialization fail.
        /// </summary>
        [XmlText]
        public decimal Value { get; set; }
    }
    public partial class viewportnortheastlng
    {
        [XmlText]
        public decimal Value { get; set; }
    }
    public partial class viewportsouthwest
    {
        /// <summary>
        /// Same shape as the northeast corner, with separate wrapper types.
        /// </summary>
        [XmlElement("lat")]
        public viewportsouthwestlat viewportsouthwestlat { get; set; }
        [XmlElement("lng")]
        public viewportsouthwestlng viewportsouthwestlng { get; set; }
    }
    public partial class viewportsouthwestlat
    {
        [XmlText]
        public decimal Value { get; set; }
    }
    public partial class viewportsouthwestlng
    {
        [XmlText]
        public decimal Value { get; set; }
    }
}
