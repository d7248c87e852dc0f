/*
 * Maps one result element: its type tags, formatted address, address components, geometry, place
 * id and plus code, each leaf keeping element text in Value.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Traffic_Assistant.Model.GeocodingResponse
{
    public partial class result
    {
        /// <summary>
        /// Each repeated &lt;type&gt; child becomes one entry; there is no wrapper element.
        /// </summary>
        [XmlElement("type")]
        public List<resulttype> resulttype { get; set; }
        [XmlElement("formatted_address")]
        public formatted_address formatted_address { get; set; }
        /// <summary>
        /// Every address_component child is collected here in the order read.
        /// </summary>
        [XmlElement("address_component")]
        public List<address_component> address_component { get; set; }
        [XmlElement("geometry")]
        public geometry geometry { get; set; }
        [XmlElement("place_id")]
        public place_id place_id { get; set; }
        /// <summary>
        /// Per-result plus code, mapped with its own classes rather than the ones on the response
        /// root.
        /// </summary>
        [XmlElement("plus_code")]
        public resultplus_code resultplus_code { get; set; }
    }
    public partial class resultplus_code
    {
        [XmlElement("global_code")]
        public resultplus_codeglobal_code resultplus_codeglobal_code { get; set; }
        [XmlElement("compound_code")]
        public resultplus_codecompound_code resultplus_codecompound_code { get; set; }
    }
    public partial class resultplus_codecompound_code
    {
        [XmlText]
        public string Value { get; set; }
    }
    public partial class resultplus_codeglobal_code
    {
        [XmlText]
        public string Value { get; set; }
    }
    public partial class resulttype
    {
        [XmlText]
        public string Value { get; set; }
    }
}
