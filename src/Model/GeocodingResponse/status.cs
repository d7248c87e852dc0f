/*
 * Holds the text of the response's status element in Value.
 */
using System.Xml.Serialization;

namespace Traffic_Assistant.Model.GeocodingResponse
{
    public partial class status
    {
        [XmlText]
        public string Value { get; set; }
    }
}
