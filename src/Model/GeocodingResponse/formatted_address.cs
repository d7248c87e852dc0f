/*
 * Holds the text of a formatted_address element in Value.
 */
using System.Xml.Serialization;

namespace Traffic_Assistant.Model.GeocodingResponse
{
    public partial class formatted_address
    {
        [XmlText]
        public string Value { get; set; }
    }
}
