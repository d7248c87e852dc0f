/*
 * Maps a bounds element to its southwest and northeast corners, each holding lat and lng as
 * decimal values read from element text.
 */
using System.Xml.Serialization;

namespace Traffic_Assistant.Model.GeocodingResponse
{
    public partial class bounds
    {
        [XmlElement("southwest")]
        public boundssouthwest boundssouthwest { get; set; }
        [XmlElement("northeast")]
        public boundsnortheast boundsnortheast { get; set; }
    }
    public partial class boundsnortheast
    {
        /// <summary>
        /// Lat and lng are separate elements, each mapped to its own single-value wrapper.
        /// </summary>
        [XmlElement("lat")]
        public boundsnortheastlat boundsnortheastlat { get; set; }
        [XmlElement("lng")]
        public boundsnortheastlng boundsnortheastlng { get; set; }
    }
    public partial class boundsnortheastlat
    {
        /// <summary>
        /// XmlSerializer parses the text as an xs:decimal; text that is not a number makes
        /// deserialization fail.
        /// </summary>
        [XmlText]
        public decimal Value { get; set; }
    }
    public partial class boundsnortheastlng
    {
        [XmlText]
        public decimal Value { get; set; }
    }

    public partial class boundssouthwest
    {
        /// <summary>
        /// Same layout as the northeast corner, with its own wrapper types.
        /// </summary>
        [XmlElement("lat")]
        public boundssouthwestlat boundssouthwestlat { get; set; }
        [XmlElement("lng")]
        public boundssouthwestlng boundssouthwestlng { get; set; }
    }
    public partial class boundssouthwestlat
    {
        [XmlText]
        public decimal Value { get; set; }
    }
    public partial class boundssouthwestlng
    {
        [XmlText]
        public decimal Value { get; set; }
    }
}
