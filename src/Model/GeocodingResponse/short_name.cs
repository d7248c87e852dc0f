/*
 * Holds the text of a short_name element in Value.
 */
using System.Xml.Serialization;

namespace Traffic_Assistant.Model.GeocodingResponse
{
    public partial class short_name
    {
        [XmlText]
        public string Value { get; set; }
    }
}
