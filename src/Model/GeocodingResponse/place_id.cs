/*
 * Holds the text of a place_id element in Value.
 */
using System.Xml.Serialization;

namespace Traffic_Assistant.Model.GeocodingResponse
{
    public partial class place_id
    {
        [XmlText]
        public string Value { get; set; }
    }
}
