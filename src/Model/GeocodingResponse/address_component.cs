/*
 * Maps one address_component element: its long and short names and the list of type tags.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Traffic_Assistant.Model.GeocodingResponse
{
    public partial class address_component
    {
        [XmlElement("long_name")]
        public long_name long_name { get; set; }
        [XmlElement("short_name")]
        public short_name short_name { get; set; }
        /// <summary>
        /// Each repeated &lt;type&gt; child adds one entry.
        /// </summary>
        [XmlElement("type")]
        public List<address_componenttype> address_componenttype { get; set; }
    }
    public partial class address_componenttype
    {
        [XmlText]
        public string Value { get; set; }
    }
}
