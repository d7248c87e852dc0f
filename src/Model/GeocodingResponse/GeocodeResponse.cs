/*
 * XmlSerializer classes for the root of a geocoding response: a status, the list of results and a
 * plus code, each leaf wrapping its element text in Value.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Traffic_Assistant.Model.GeocodingResponse
{
    public partial class GeocodeResponse
    {
        [XmlElement("status")]
        public status status { get; set; }
        /// <summary>
        /// There is no wrapper element: each &lt;result&gt; directly under the root becomes one
        /// list entry, in the order read.
        /// </summary>
        [XmlElement("result")]
        public List<result> result { get; set; }
        /// <summary>
        /// Stays null when the response has no plus_code element.
        /// </summary>
        [XmlElement("plus_code")]
        public GeocodeResponseplus_code GeocodeResponseplus_code { get; set; }
    }
    public partial class GeocodeResponseplus_code
    {
        [XmlElement("global_code")]
        public GeocodeResponseplus_codeglobal_code GeocodeResponseplus_codeglobal_code { get; set; }
        [XmlElement("compound_code")]
        public GeocodeResponseplus_codecompound_code GeocodeResponseplus_codecompound_code { get; set; }
    }
    public partial class GeocodeResponseplus_codecompound_code
    {
        [XmlText]
        public string Value { get; set; }
    }
    public partial class GeocodeResponseplus_codeglobal_code
    {
        [XmlText]
        public string Value { get; set; }
    }
}
